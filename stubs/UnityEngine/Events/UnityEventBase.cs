// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    // Only listeners added from code exist here; they are not serialized, so a copy made by
    // Instantiate starts without them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Listeners;

        internal List<Delegate> Listeners
        {
            get
            {
                if (m_Listeners == null)
                {
                    m_Listeners = new List<Delegate>();
                }
                return m_Listeners;
            }
        }

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                Listeners.Add(call);
            }
        }

        // A throwing listener is logged and the others still run.
        internal void InvokeAll(object[] args)
        {
            foreach (Delegate listener in Listeners.ToArray())
            {
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
