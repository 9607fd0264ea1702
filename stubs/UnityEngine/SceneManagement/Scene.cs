// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine), written from the game's calls.
using System;

namespace UnityEngine.SceneManagement
{
    // There are no scene files: a scene is a registered name, its build index and a handle.
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;
        private readonly string m_Name;
        private readonly int m_BuildIndex;

        internal Scene(int handle, string name, int buildIndex)
        {
            m_Handle = handle;
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public int handle => m_Handle;
        public string name => m_Name ?? string.Empty;
        public int buildIndex => m_Handle == 0 ? -1 : m_BuildIndex;

        public bool IsValid() => m_Handle != 0;

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }
}
