/*
 * Keeps a UILayout's enabled flag, direction and padding for one UI state.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>A layout's settings; applying them lays the children out again.</summary>
	[Serializable]
	public class UIStateDataUILayout : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private UILayout.Direction direction;
		[SerializeField] private float padding;

		public override Type ComponentType { get { return typeof(UILayout); } }

		public override void StoreStateData(GameObject targetObject)
		{
			UILayout layout = targetObject.GetComponent<UILayout>();
			enabled = layout.enabled;
			direction = layout.direction;
			padding = layout.padding;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			UILayout layout = targetObject.GetComponent<UILayout>();
			layout.enabled = enabled;
			layout.direction = direction;
			layout.padding = padding;
			// Reposition is called at once instead of setting repositionNow, so the children move
			// to the new direction and padding in the same frame; it runs even when the stored
			// state has the layout disabled.
			layout.Reposition();
		}
	}
}
