// Part of the Unity engine stand-in: the live objects of the running player (game objects, scripts, scriptable objects) and the destroy queue.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SceneGraph
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();

        private struct PendingDestroy
        {
            public Object Target;
            public float DueTime;
        }

        internal static void AddGameObject(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
        }

        internal static void AddRoot(Transform transform)
        {
            transform.m_Parent = null;
            roots.Add(transform);
        }

        internal static void AddBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (!gameObject.isDestroyed)
                {
                    yield return gameObject;
                }
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroyQueue.Add(new PendingDestroy { Target = target, DueTime = Time.time + Math.Max(0f, delay) });
        }

        // Runs at the end of a frame: everything whose time has come is destroyed, including what
        // the OnDestroy messages of those objects destroy in turn.
        internal static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                List<Object> due = new List<Object>();
                float now = Time.time;
                for (int i = 0; i < destroyQueue.Count; i++)
                {
                    if (destroyQueue[i].DueTime <= now)
                    {
                        due.Add(destroyQueue[i].Target);
                        destroyQueue.RemoveAt(i);
                        i--;
                    }
                }
                if (due.Count == 0)
                {
                    break;
                }
                foreach (Object target in due)
                {
                    Lifecycle.DestroyNow(target);
                }
            }
            Compact();
        }

        internal static void Compact()
        {
            gameObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            pendingStart.RemoveAll(b => b.isDestroyed);
        }

        internal static Object FindFirst(Type type)
        {
            Object[] all = FindAll(type, true);
            return all.Length == 0 ? null : all[0];
        }

        internal static Object[] FindAll(Type type)
        {
            return FindAll(type, false);
        }

        // Active objects only, as FindObjectsOfType does.
        private static Object[] FindAll(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (GameObject gameObject in LiveGameObjects())
                {
                    if (gameObject.activeInHierarchy)
                    {
                        result.Add(gameObject);
                        if (firstOnly)
                        {
                            return result.ToArray();
                        }
                    }
                }
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)))
            {
                foreach (GameObject gameObject in LiveGameObjects())
                {
                    if (!gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component component in gameObject.components.ToArray())
                    {
                        if (!component.isDestroyed && type.IsInstanceOfType(component))
                        {
                            result.Add(component);
                            if (firstOnly)
                            {
                                return result.ToArray();
                            }
                        }
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
            {
                foreach (ScriptableObject scriptableObject in scriptableObjects.ToArray())
                {
                    if (!scriptableObject.isDestroyed && type.IsInstanceOfType(scriptableObject))
                    {
                        result.Add(scriptableObject);
                        if (firstOnly)
                        {
                            return result.ToArray();
                        }
                    }
                }
            }
            return result.ToArray();
        }

        // A plain name matches any active object; a path ("A/B", "/A/B") is followed from the roots.
        internal static GameObject FindGameObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? string.Empty : path.Substring(slash + 1);
                foreach (Transform root in roots.ToArray())
                {
                    if (root.isDestroyed || root.name != rootName)
                    {
                        continue;
                    }
                    Transform found = rest.Length == 0 ? root : root.Find(rest);
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject gameObject in LiveGameObjects())
            {
                if (gameObject.activeInHierarchy && gameObject.name == name)
                {
                    return gameObject;
                }
            }
            return null;
        }

        // Destroys every root object not kept with DontDestroyOnLoad (a Single scene load).
        internal static void DestroySceneObjects()
        {
            foreach (Transform root in roots.ToArray())
            {
                if (!root.isDestroyed && !root.m_GameObject.dontDestroyOnLoad)
                {
                    Lifecycle.DestroyNow(root.m_GameObject);
                }
            }
            Compact();
        }

        internal static void DestroyEverything()
        {
            destroyQueue.Clear();
            foreach (Transform root in roots.ToArray())
            {
                if (!root.isDestroyed)
                {
                    Lifecycle.DestroyNow(root.m_GameObject);
                }
            }
            foreach (ScriptableObject scriptableObject in scriptableObjects.ToArray())
            {
                Lifecycle.DestroyNow(scriptableObject);
            }
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                foreach (Component component in gameObject.components)
                {
                    component.isDestroyed = true;
                }
                gameObject.isDestroyed = true;
            }
            roots.Clear();
            gameObjects.Clear();
            behaviours.Clear();
            scriptableObjects.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
        }
    }
}
