// Part of the Unity engine stand-in: finds the message methods (Awake, Update, ...) a script declares, as Unity does by name.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MagicMethods
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly ConcurrentDictionary<Type, MagicMethods> cache = new ConcurrentDictionary<Type, MagicMethods>();

        public MethodInfo Awake;
        public MethodInfo OnEnable;
        public MethodInfo Start;
        public MethodInfo Update;
        public MethodInfo LateUpdate;
        public MethodInfo OnDisable;
        public MethodInfo OnDestroy;
        public MethodInfo OnApplicationPause;
        public MethodInfo OnApplicationFocus;
        public MethodInfo OnApplicationQuit;

        public static MagicMethods For(Type type)
        {
            return cache.GetOrAdd(type, Build);
        }

        private static MagicMethods Build(Type type)
        {
            Type stopAt = typeof(ScriptableObject).IsAssignableFrom(type) ? typeof(ScriptableObject) : typeof(MonoBehaviour);
            Type[] none = Type.EmptyTypes;
            Type[] oneBool = new[] { typeof(bool) };
            return new MagicMethods
            {
                Awake = Find(type, stopAt, "Awake", none),
                OnEnable = Find(type, stopAt, "OnEnable", none),
                Start = Find(type, stopAt, "Start", none),
                Update = Find(type, stopAt, "Update", none),
                LateUpdate = Find(type, stopAt, "LateUpdate", none),
                OnDisable = Find(type, stopAt, "OnDisable", none),
                OnDestroy = Find(type, stopAt, "OnDestroy", none),
                OnApplicationPause = Find(type, stopAt, "OnApplicationPause", oneBool),
                OnApplicationFocus = Find(type, stopAt, "OnApplicationFocus", oneBool),
                OnApplicationQuit = Find(type, stopAt, "OnApplicationQuit", none)
            };
        }

        // The most derived declaration wins; private methods of base classes count too.
        private static MethodInfo Find(Type type, Type stopAt, string name, Type[] parameters)
        {
            for (Type current = type; current != null && current != stopAt && current != typeof(object); current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(Flags))
                {
                    if (method.Name != name || method.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] actual = method.GetParameters();
                    if (actual.Length != parameters.Length)
                    {
                        continue;
                    }
                    bool match = true;
                    for (int i = 0; i < actual.Length; i++)
                    {
                        if (actual[i].ParameterType != parameters[i])
                        {
                            match = false;
                        }
                    }
                    if (match)
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }
}
