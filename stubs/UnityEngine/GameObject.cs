// Stand-in for UnityEngine.GameObject (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform m_Transform;
        private bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";
        private int m_Layer;
        internal bool dontDestroyOnLoad;
        internal bool destroying;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(typeof(Transform), name)
        {
            SceneGraph.AddRoot(m_Transform);
        }

        // Made without a place in the hierarchy: Instantiate puts the copy where it belongs.
        internal GameObject(Type transformType, string name)
        {
            SetName(name);
            m_Transform = (Transform)Activator.CreateInstance(transformType, true);
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
            SceneGraph.AddGameObject(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return parent == null || parent.m_GameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any non-empty tag is kept here and null or empty gives Untagged, while Unity rejects
            // a tag not defined in its tag manager with an error.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public void SetActive(bool active)
        {
            if (m_ActiveSelf == active || isDestroyed)
            {
                return;
            }
            m_ActiveSelf = active;
            Lifecycle.SyncHierarchy(this);
        }

        /// <summary>
        /// A tag that is not defined just gives false here, where Unity also logs an error.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError(string.Format("AddComponent asking for invalid type '{0}'", componentType));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform))
                {
                    return m_Transform;
                }
                ReplaceTransform(componentType);
                return m_Transform;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError(string.Format("Can't add component '{0}' to {1} because such a component is already added to the game object!", componentType.Name, name));
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(require.m_Type0);
                AddRequired(require.m_Type1);
                AddRequired(require.m_Type2);
            }
            Component component = AttachNew(componentType);
            if (component is MonoBehaviour behaviour)
            {
                Lifecycle.Sync(behaviour);
            }
            return component;
        }

        private void AddRequired(Type required)
        {
            // Unity ignores a required type that is not a component.
            if (required == null || !typeof(Component).IsAssignableFrom(required) || GetComponent(required) != null)
            {
                return;
            }
            if (required.IsAbstract)
            {
                return;
            }
            AddComponent(required);
        }

        // Creates and attaches a component without running any of its messages.
        internal Component AttachNew(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                SceneGraph.AddBehaviour(behaviour);
            }
            return component;
        }

        // A UI component needs a RectTransform: the plain Transform is swapped for one, keeping
        // its place, values and children.
        private void ReplaceTransform(Type transformType)
        {
            Transform old = m_Transform;
            Transform replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.m_GameObject = this;
            replacement.TakePlaceOf(old);
            m_Transform = replacement;
            components[0] = replacement;
            old.isDestroyed = true;
        }

        public T GetComponent<T>()
        {
            Component found = GetComponent(typeof(T));
            return found == null ? default : (T)(object)found;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (!component.isDestroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(this, typeof(T), result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component found = GetComponentInChildren(typeof(T), includeInactive);
            return found == null ? default : (T)(object)found;
        }

        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(this, type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, typeof(T), includeInactive, result);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component found = GetComponentInParent(typeof(T), includeInactive);
            return found == null ? default : (T)(object)found;
        }

        internal Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform current = m_Transform; current != null; current = current.m_Parent)
            {
                GameObject gameObject = current.m_GameObject;
                if (!includeInactive && !gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component found = gameObject.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            return SceneGraph.FindGameObject(name);
        }

        private static void CollectComponents<T>(GameObject gameObject, Type type, List<T> result)
        {
            foreach (Component component in gameObject.components)
            {
                if (!component.isDestroyed && type.IsInstanceOfType(component))
                {
                    result.Add((T)(object)component);
                }
            }
        }

        private static Component FindInChildren(GameObject gameObject, Type type, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return null;
            }
            Component found = gameObject.GetComponent(type);
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in gameObject.m_Transform.m_Children)
            {
                found = FindInChildren(child.m_GameObject, type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void CollectInChildren<T>(GameObject gameObject, Type type, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            CollectComponents(gameObject, type, result);
            foreach (Transform child in gameObject.m_Transform.m_Children)
            {
                CollectInChildren(child.m_GameObject, type, includeInactive, result);
            }
        }

        internal void SetActiveRaw(bool active)
        {
            m_ActiveSelf = active;
        }
    }
}
