// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (Unity engine), written from the game's calls.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        private readonly string m_oldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            m_oldName = oldName;
        }

        public string oldName => m_oldName;
    }
}
