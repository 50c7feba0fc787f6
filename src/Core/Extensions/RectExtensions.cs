using UnityEngine;

namespace Core.Extensions
{
	/// <summary>
	/// Rect tests as extension methods: the edges count as inside, and a rect of negative width or height (the world
	/// grids' rects run towards -z) is taken as the rect it spans.
	/// </summary>
	public static class RectExtensions
	{
		public static bool ContainsInclusive(this Rect rect, Vector2 point)
		{
			return RectTransformUtils.ContainsInclusive(rect, point, true);
		}

		public static bool ContainsInclusive(this Rect outer, Rect inner)
		{
			return RectTransformUtils.ContainsInclusive(outer, inner, true);
		}
	}
}
