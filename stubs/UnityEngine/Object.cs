// Stand-in for UnityEngine.Object (Unity engine), written from the game's calls.
using System;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;

        private int instanceId;
        private string objectName = string.Empty;
        internal bool isDestroyed;

        public Object()
        {
            // IDs count up from 1 for every object, including ones created at runtime, which Unity
            // gives negative IDs.
            instanceId = Interlocked.Increment(ref lastInstanceId);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value)
        {
            objectName = value ?? string.Empty;
        }

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, otherObject);
        }

        public override string ToString()
        {
            if (isDestroyed)
            {
                return "null";
            }
            return string.Format("{0} ({1})", name, GetType().FullName);
        }

        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);

        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        // A destroyed object compares equal to null, as in Unity.
        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null || lhs.isDestroyed;
            bool rhsNull = (object)rhs == null || rhs.isDestroyed;
            if (lhsNull || rhsNull)
            {
                return lhsNull && rhsNull;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static Object Instantiate(Object original)
        {
            return Instantiation.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiation.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiation.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiation.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiation.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiation.Clone(original, parent, true, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        // The object goes at the end of the frame (or once t seconds of game time have passed).
        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            SceneGraph.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            if (gameObject == null && target is Component component && component != null)
            {
                gameObject = component.gameObject;
            }
            if (gameObject == null)
            {
                return;
            }
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)SceneGraph.FindFirst(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = SceneGraph.FindAll(typeof(T));
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = Interlocked.Increment(ref lastInstanceId);
            copy.isDestroyed = false;
            return copy;
        }
    }
}
