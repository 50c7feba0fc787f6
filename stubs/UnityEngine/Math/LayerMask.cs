// Stand-in for Unity's UnityEngine.LayerMask: layer bit masks and layer names (built-in layers, others numbered from 8 on first use).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private const int FirstUserLayer = 8;
        private const int LayerCount = 32;

        // The project's layer settings are not part of the source: the built-in layers are fixed, and any other
        // name the game asks for gets the next free user layer, always the same one for the same name.
        private static readonly string[] layerNames = CreateBuiltInLayers();
        private static readonly object sync = new object();

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer's index, or -1 for an empty name or when all 32 layers are taken.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (sync)
            {
                for (int i = 0; i < LayerCount; i++)
                {
                    if (layerNames[i] == layerName)
                    {
                        return i;
                    }
                }
                for (int i = FirstUserLayer; i < LayerCount; i++)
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

        /// <summary>The layer's name, or "" when the layer has none.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerCount)
            {
                return "";
            }
            lock (sync)
            {
                return layerNames[layer] ?? "";
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] CreateBuiltInLayers()
        {
            string[] names = new string[LayerCount];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
