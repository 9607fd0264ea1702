// Part of the Unity engine stand-in: the copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Instantiation
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            if (sourceObject == null && original is Component component)
            {
                sourceObject = component.gameObject;
            }
            if (sourceObject != null)
            {
                return CloneHierarchy(original, sourceObject, parent, worldSpace, position, rotation);
            }
            if (original is ScriptableObject scriptableObject)
            {
                ScriptableObject copy = (ScriptableObject)SerializationRules.CreateInstance(scriptableObject.GetType());
                CopySerializedFields(scriptableObject, copy, null, 0);
                copy.name = scriptableObject.name + "(Clone)";
                Lifecycle.StartScriptableObject(copy);
                return copy;
            }
            Object shallow = original.ShallowCopy();
            shallow.name = original.name + "(Clone)";
            return shallow;
        }

        // Copies the objects, their components and the components' serialized fields; references
        // to objects inside the copied hierarchy are pointed at their copies.
        private static Object CloneHierarchy(Object original, GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CopyObject(source, null, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopySerializedFields(pair.Key, pair.Value, map, 0);
                if (!(pair.Key is MonoBehaviour) && pair.Key.GetType().Assembly == typeof(Object).Assembly)
                {
                    CopyEngineState(pair.Key, pair.Value, map);
                }
            }

            Transform cloneTransform = clone.transform;
            Transform sourceTransform = source.transform;
            if (position.HasValue)
            {
                cloneTransform.Attach(parent);
                cloneTransform.position = position.Value;
                cloneTransform.rotation = rotation ?? Quaternion.identity;
            }
            else
            {
                cloneTransform.Attach(parent);
                if (parent == null || worldSpace)
                {
                    cloneTransform.position = sourceTransform.position;
                    cloneTransform.rotation = sourceTransform.rotation;
                    Vector3 scale = sourceTransform.lossyScale;
                    Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                    cloneTransform.localScale = new Vector3(
                        parentScale.x == 0f ? 0f : scale.x / parentScale.x,
                        parentScale.y == 0f ? 0f : scale.y / parentScale.y,
                        parentScale.z == 0f ? 0f : scale.z / parentScale.z);
                }
            }

            Lifecycle.SyncHierarchy(clone);
            return map[original];
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.transform.GetType(), source.name);
            copy.SetActiveRaw(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            copy.transform.CopyStateFrom(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.Attach(parent);
            }
            foreach (Component component in source.components)
            {
                if (component is Transform || component.isDestroyed)
                {
                    continue;
                }
                Component componentCopy = copy.AttachNew(component.GetType());
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)componentCopy).SetEnabledRaw(behaviour.enabled);
                }
                map[component] = componentCopy;
                pairs.Add(new KeyValuePair<Component, Component>(component, componentCopy));
            }
            foreach (Transform child in source.transform.m_Children)
            {
                CopyObject(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }

        // An engine component (collider, renderer, camera...) keeps its whole state in a copy,
        // as Unity's native components do.
        private static void CopyEngineState(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Component) && type != typeof(Behaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsLiteral)
                    {
                        continue;
                    }
                    object value = field.GetValue(source);
                    if (value is Array array)
                    {
                        value = array.Clone();
                    }
                    else if (value is Object unityObject && map.TryGetValue(unityObject, out Object mapped))
                    {
                        value = mapped;
                    }
                    field.SetValue(target, value);
                }
            }
        }

        internal static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in SerializationRules.SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy here. Unity's Instantiate copies through its
            // serializer, which keeps no null for a string, array, list or serializable class
            // field, so the copy gets an empty string, an empty collection or a new default
            // instance.
            if (value == null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                return map != null && map.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList listCopy = (IList)Activator.CreateInstance(type, list.Count);
                foreach (object item in list)
                {
                    listCopy.Add(CopyValue(item, map, depth + 1));
                }
                return listCopy;
            }
            if (type.IsValueType)
            {
                object boxed = value;
                foreach (FieldInfo field in SerializationRules.SerializedFields(type))
                {
                    field.SetValue(boxed, CopyValue(field.GetValue(boxed), map, depth + 1));
                }
                return boxed;
            }
            object copy = SerializationRules.CreateInstance(type);
            CopySerializedFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
