using UnityEngine;

namespace Kitty.Utils
{
    /// <summary>Helpers for NGUI widgets' geometry.</summary>
    public static class WidgetUtils
    {
        /// <summary>
        /// The widget's world corners (bottom-left, top-left, top-right, bottom-right) moved toward its world
        /// center so that the rectangle they span is scale times the widget's size.
        /// </summary>
        public static Vector3[] ScaledWorldCorners(UIWidget widget, float scale)
        {
            Vector3[] corners = widget.worldCorners;
            Vector3 center = widget.worldCenter;
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = center + (corners[i] - center) * scale;
            }
            return corners;
        }
    }
}
