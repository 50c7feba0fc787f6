using UnityEngine;

namespace Core
{
	/// <summary>
	/// Containment tests on rects that count the edges as inside (Rect.Contains leaves out the max edges).
	/// With allowInverse, a rect of negative width or height is taken as the rect it spans.
	/// </summary>
	public static class RectTransformUtils
	{
		public static bool ContainsInclusive(Rect rect, Vector2 point, bool allowInverse = false)
		{
			if (allowInverse)
			{
				rect = Normalized(rect);
			}
			return point.x >= rect.xMin && point.x <= rect.xMax && point.y >= rect.yMin && point.y <= rect.yMax;
		}

		/// <summary>
		/// Whether inner lies wholly inside outer.
		/// </summary>
		public static bool ContainsInclusive(Rect outer, Rect inner, bool allowInverse = false)
		{
			if (allowInverse)
			{
				outer = Normalized(outer);
				inner = Normalized(inner);
			}
			return inner.xMin >= outer.xMin && inner.xMax <= outer.xMax && inner.yMin >= outer.yMin && inner.yMax <= outer.yMax;
		}

		private static Rect Normalized(Rect rect)
		{
			return Rect.MinMaxRect(
				Mathf.Min(rect.xMin, rect.xMax), Mathf.Min(rect.yMin, rect.yMax),
				Mathf.Max(rect.xMin, rect.xMax), Mathf.Max(rect.yMin, rect.yMax));
		}
	}
}
