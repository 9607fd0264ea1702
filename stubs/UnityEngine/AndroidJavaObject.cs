// Stand-in for UnityEngine.AndroidJavaObject (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    // There is no Java here: every call answers default(T).
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args) => default;

        public T CallStatic<T>(string methodName, params object[] args) => default;

        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }
}
