// Stand-in for UnityEngine.ScriptableObject (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool enableCalled;

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError(string.Format("Instance of {0} couldn't be created because it is not a ScriptableObject type or is abstract.", type));
                return null;
            }
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.StartScriptableObject(instance);
            return instance;
        }
    }
}
