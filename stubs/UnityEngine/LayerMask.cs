// Stand-in for UnityEngine.LayerMask (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] layerNames = new string[32];
        private static readonly object namesLock = new object();

        [SerializeField] private int m_Mask;

        static LayerMask()
        {
            layerNames[0] = "Default";
            layerNames[1] = "TransparentFX";
            layerNames[2] = "Ignore Raycast";
            layerNames[4] = "Water";
            layerNames[5] = "UI";
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = default;
            mask.m_Mask = intVal;
            return mask;
        }

        // There is no project tag manager here: a user layer name gets the next free
        // user layer (8 and up) the first time it is asked for, and keeps it.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (namesLock)
            {
                for (int i = 0; i < layerNames.Length; i++)
                {
                    if (layerNames[i] == layerName)
                    {
                        return i;
                    }
                }
                for (int i = 8; i < layerNames.Length; i++)
                {
                    if (layerNames[i] == null)
                    {
                        layerNames[i] = layerName;
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                // An unknown name is given a new user layer by NameToLayer, so it adds a bit to
                // the mask. Unity leaves such a name out.
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
