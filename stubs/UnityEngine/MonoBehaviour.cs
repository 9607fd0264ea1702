// Stand-in for UnityEngine.MonoBehaviour (Unity engine), written from the game's calls.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal MagicMethods magic;
        internal bool awakeCalled;
        internal bool enableCalled;
        internal bool startCalled;
        internal bool startQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (isDestroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", name));
                return null;
            }
            return CoroutineScheduler.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                CoroutineScheduler.Stop(this, routine);
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                CoroutineScheduler.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }
    }
}
