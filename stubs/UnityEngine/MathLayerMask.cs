// Stand-in for the Unity engine's maths types: LayerMask (layer names to layer numbers).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the project's own layers (its settings are not here) take the free user
        // slots 8..31 in the order they are first asked for. -1 once all slots are taken, as for an unknown name.
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        private static int _nextUserLayer = 8;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Layers)
            {
                if (Layers.TryGetValue(layerName, out int layer)) return layer;
                if (_nextUserLayer > 31) return -1;
                Layers[layerName] = _nextUserLayer;
                return _nextUserLayer++;
            }
        }
    }
}
