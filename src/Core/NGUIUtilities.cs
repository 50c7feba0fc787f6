using UnityEngine;

namespace Core
{
	/// <summary>
	/// Scrolling an NGUI scroll view so that one of its items is in the middle of its clip region.
	/// </summary>
	public static class NGUIUtilities
	{
		/// <summary>
		/// Springs the scroll view (at springStrength) until target is centered along the axes asked for; with
		/// restrictWithinBounds the content stops short rather than leave a gap at its ends. onFinished is called when
		/// the spring comes to rest.
		/// </summary>
		public static void CenterOnChild(UIScrollView scrollView, Transform target, bool horizontal, bool vertical, float springStrength, SpringPanel.OnFinished onFinished, bool restrictWithinBounds)
		{
			if (scrollView == null || target == null)
			{
				return;
			}
			Vector3 offset = CenterOffset(scrollView, target, horizontal, vertical, restrictWithinBounds);
			SpringPanel spring = SpringPanel.Begin(scrollView.gameObject, scrollView.transform.localPosition - offset, springStrength);
			spring.onFinished = onFinished;
		}

		/// <summary>
		/// How far (in the scroll view's space) the clip region must move to be centered on target; moving the scroll
		/// view by minus this scrolls its content.
		/// </summary>
		internal static Vector3 CenterOffset(UIScrollView scrollView, Transform target, bool horizontal, bool vertical, bool restrictWithinBounds)
		{
			Transform viewTransform = scrollView.transform;
			Vector4 clip = scrollView.panel.finalClipRegion;
			Vector3 targetPosition = viewTransform.InverseTransformPoint(target.position);
			Vector3 offset = new Vector3(horizontal ? targetPosition.x - clip.x : 0f, vertical ? targetPosition.y - clip.y : 0f, 0f);
			if (restrictWithinBounds)
			{
				Bounds content = scrollView.bounds;
				if (horizontal)
				{
					offset.x = Keep(offset.x, content.min.x, content.max.x, clip.x, clip.z);
				}
				if (vertical)
				{
					offset.y = Keep(offset.y, content.min.y, content.max.y, clip.y, clip.w);
				}
			}
			return offset;
		}

		// The offset, reduced so that the region [center - size/2, center + size/2] moved by it stays within the content
		// [min, max]; a region larger than the content keeps the content's start at the region's start.
		private static float Keep(float offset, float min, float max, float center, float size)
		{
			float half = size * 0.5f;
			if (max - min <= size)
			{
				return min - (center - half);
			}
			float lowest = min - (center - half);
			float highest = max - (center + half);
			return Mathf.Clamp(offset, lowest, highest);
		}
	}
}
