using UnityEngine;

namespace Core
{
	/// <summary>
	/// Moves a scroll view at once so that an item is centered along the view's movement axes.
	/// </summary>
	public static class UIScrollViewUtils
	{
		public static void CenterScrollViewOnItem(UIScrollView scrollView, Transform item)
		{
			if (scrollView == null || item == null)
			{
				return;
			}
			bool horizontal = scrollView.movement != UIScrollView.Movement.Vertical;
			bool vertical = scrollView.movement != UIScrollView.Movement.Horizontal;
			Vector3 offset = NGUIUtilities.CenterOffset(scrollView, item, horizontal, vertical, scrollView.restrictWithinPanel);
			scrollView.MoveRelative(-offset);
		}
	}
}
