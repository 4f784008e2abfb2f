// Stands in for UnityEngine.LayerMask (layer bit masks and the layer-name table).
// There is no project settings file here, so layer names come from a table: Unity's built-in layers
// 0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI; any other name the game asks for gets the
// next free index from 8 upward on first use (deterministic for a given call order).
// The start program can fix the table beforehand with LayerMask.SetLayerName(index, name).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        static readonly string[] s_names = new string[32];
        static readonly Dictionary<string, int> s_indices = new Dictionary<string, int>();
        static LayerMask()
        {
            SetLayerName(0, "Default"); SetLayerName(1, "TransparentFX"); SetLayerName(2, "Ignore Raycast");
            SetLayerName(4, "Water"); SetLayerName(5, "UI");
        }

        // Names layer `layer` (0..31); an earlier name of that layer, or this name's earlier layer, is dropped.
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            if (s_names[layer] != null) s_indices.Remove(s_names[layer]);
            if (!string.IsNullOrEmpty(layerName) && s_indices.TryGetValue(layerName, out int old)) s_names[old] = null;
            s_names[layer] = string.IsNullOrEmpty(layerName) ? null : layerName;
            if (s_names[layer] != null) s_indices[layerName] = layer;
        }
        // Unknown names are given the next free layer from 8 up; -1 only when the name is empty or all 32 are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            if (s_indices.TryGetValue(layerName, out int i)) return i;
            // Unity returns -1 for any name not set in the project settings. Here an unknown name
            // takes the next free layer instead, so a misspelt name silently gets a layer of its
            // own rather than -1.
            for (int l = 8; l < 32; l++)
                if (s_names[l] == null) { SetLayerName(l, layerName); return l; }
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            // Every unknown name adds a bit here, where Unity leaves it out: on a fresh table
            // GetMask("Foo") assigns layer 8 and gives 1 << 8 = 256.
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
            return mask;
        }
    }
}
