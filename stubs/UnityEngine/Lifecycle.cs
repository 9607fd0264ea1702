// Part of the Unity engine stand-in: calls the script messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, ...) and destroys objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal static MagicMethods MethodsOf(MonoBehaviour behaviour)
        {
            if (behaviour.magic == null)
            {
                behaviour.magic = MagicMethods.For(behaviour.GetType());
            }
            return behaviour.magic;
        }

        // An exception from a script message is logged and the loop goes on, as in Unity.
        internal static object Call(object target, MethodInfo method, params object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // Brings a script in line with its object's state: Awake the first time the object is
        // active, then OnEnable or OnDisable as the script becomes live or stops being so.
        internal static void Sync(MonoBehaviour behaviour)
        {
            if (behaviour.isDestroyed || behaviour.m_GameObject == null || behaviour.m_GameObject.isDestroyed || behaviour.m_GameObject.destroying)
            {
                return;
            }
            MagicMethods methods = MethodsOf(behaviour);
            bool active = behaviour.m_GameObject.activeInHierarchy;
            if (active && !behaviour.awakeCalled)
            {
                behaviour.awakeCalled = true;
                Call(behaviour, methods.Awake);
                if (behaviour.isDestroyed)
                {
                    return;
                }
                active = behaviour.m_GameObject.activeInHierarchy;
            }
            if (!active)
            {
                CoroutineScheduler.StopAll(behaviour);
            }
            bool live = active && behaviour.enabled && behaviour.awakeCalled;
            if (live && !behaviour.enableCalled)
            {
                behaviour.enableCalled = true;
                if (!behaviour.startCalled && !behaviour.startQueued)
                {
                    behaviour.startQueued = true;
                    SceneGraph.pendingStart.Add(behaviour);
                }
                Call(behaviour, methods.OnEnable);
            }
            else if (!live && behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Call(behaviour, methods.OnDisable);
            }
        }

        internal static void SyncHierarchy(GameObject root)
        {
            if (root == null)
            {
                return;
            }
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            CollectBehaviours(root.transform, behaviours);
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Sync(behaviour);
            }
        }

        internal static void CollectBehaviours(Transform transform, List<MonoBehaviour> result)
        {
            foreach (Component component in transform.m_GameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.isDestroyed)
                {
                    result.Add(behaviour);
                }
            }
            foreach (Transform child in transform.m_Children.ToArray())
            {
                CollectBehaviours(child, result);
            }
        }

        internal static void RunPendingStarts()
        {
            foreach (MonoBehaviour behaviour in SceneGraph.pendingStart.ToArray())
            {
                if (behaviour.isDestroyed || behaviour.startCalled)
                {
                    SceneGraph.pendingStart.Remove(behaviour);
                    continue;
                }
                if (!behaviour.enableCalled)
                {
                    continue;
                }
                SceneGraph.pendingStart.Remove(behaviour);
                behaviour.startCalled = true;
                object result = Call(behaviour, MethodsOf(behaviour).Start);
                if (result is IEnumerator routine && behaviour.enableCalled)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
        }

        internal static void RunUpdate(bool late)
        {
            foreach (MonoBehaviour behaviour in SceneGraph.behaviours.ToArray())
            {
                if (behaviour.isDestroyed || !behaviour.startCalled || !behaviour.enableCalled)
                {
                    continue;
                }
                MagicMethods methods = MethodsOf(behaviour);
                Call(behaviour, late ? methods.LateUpdate : methods.Update);
            }
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in SceneGraph.behaviours.ToArray())
            {
                if (behaviour.isDestroyed || !behaviour.awakeCalled || !behaviour.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                MagicMethods methods = MethodsOf(behaviour);
                switch (message)
                {
                    case "OnApplicationPause":
                        Call(behaviour, methods.OnApplicationPause, args);
                        break;
                    case "OnApplicationFocus":
                        Call(behaviour, methods.OnApplicationFocus, args);
                        break;
                    case "OnApplicationQuit":
                        Call(behaviour, methods.OnApplicationQuit);
                        break;
                }
            }
        }

        internal static void StartScriptableObject(ScriptableObject instance)
        {
            SceneGraph.scriptableObjects.Add(instance);
            MagicMethods methods = MagicMethods.For(instance.GetType());
            Call(instance, methods.Awake);
            if (!instance.isDestroyed)
            {
                instance.enableCalled = true;
                Call(instance, methods.OnEnable);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                DestroyGameObject(gameObject);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
            }
            else if (target is ScriptableObject scriptableObject)
            {
                MagicMethods methods = MagicMethods.For(scriptableObject.GetType());
                if (scriptableObject.enableCalled)
                {
                    scriptableObject.enableCalled = false;
                    Call(scriptableObject, methods.OnDisable);
                }
                Call(scriptableObject, methods.OnDestroy);
                scriptableObject.isDestroyed = true;
                SceneGraph.scriptableObjects.Remove(scriptableObject);
            }
            else
            {
                target.isDestroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject gameObject)
        {
            if (gameObject.destroying)
            {
                return;
            }
            List<GameObject> subtree = new List<GameObject>();
            CollectGameObjects(gameObject.transform, subtree);
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject member in subtree)
            {
                member.destroying = true;
                foreach (Component component in member.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour.isDestroyed)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                CoroutineScheduler.StopAll(behaviour);
                if (behaviour.enableCalled)
                {
                    behaviour.enableCalled = false;
                    Call(behaviour, MethodsOf(behaviour).OnDisable);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.awakeCalled && !behaviour.isDestroyed)
                {
                    Call(behaviour, MethodsOf(behaviour).OnDestroy);
                }
                CoroutineScheduler.StopAll(behaviour);
            }
            gameObject.transform.Detach();
            foreach (GameObject member in subtree)
            {
                foreach (Component component in member.components)
                {
                    component.isDestroyed = true;
                }
                member.isDestroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                CoroutineScheduler.StopAll(behaviour);
                if (behaviour.enableCalled)
                {
                    behaviour.enableCalled = false;
                    Call(behaviour, MethodsOf(behaviour).OnDisable);
                }
                if (behaviour.awakeCalled && !behaviour.isDestroyed)
                {
                    Call(behaviour, MethodsOf(behaviour).OnDestroy);
                }
                CoroutineScheduler.StopAll(behaviour);
            }
            if (component.m_GameObject != null)
            {
                component.m_GameObject.components.Remove(component);
            }
            component.isDestroyed = true;
        }

        private static void CollectGameObjects(Transform transform, List<GameObject> result)
        {
            result.Add(transform.m_GameObject);
            foreach (Transform child in transform.m_Children.ToArray())
            {
                CollectGameObjects(child, result);
            }
        }
    }
}
