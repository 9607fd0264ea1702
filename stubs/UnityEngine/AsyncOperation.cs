// Stand-in for UnityEngine.AsyncOperation (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private bool m_IsDone;
        private float m_Progress;

        public bool isDone => m_IsDone;

        public float progress => m_Progress;

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        // A handler added after the operation is done is called at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                {
                    InvokeHandler(value);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal void SetProgress(float value)
        {
            m_Progress = value;
        }

        internal void SetDone()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
                {
                    InvokeHandler(handler);
                }
            }
        }

        private void InvokeHandler(Action<AsyncOperation> handler)
        {
            try
            {
                handler?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
