using Core;
using UnityEngine;

namespace Kitty
{
    /// <summary>Layer helpers for the game's hierarchies.</summary>
    public static class TransformLayerExtensions
    {
        /// <summary>Puts everything below the transform (not the transform itself) on the layer.</summary>
        public static void SetChildLayer(this Transform transform, int layer)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayerRecursive(layer);
            }
        }
    }
}
