/*
 * Records an AnimatedWidget's enabled flag and its width and height as floats, and writes the
 * three values back in Apply. UIStateDataMembers applies it only when the target still has an
 * AnimatedWidget.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataAnimatedWidget : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private float width;
		[SerializeField] private float height;

		public override Type ComponentType { get { return typeof(AnimatedWidget); } }

		public override void StoreStateData(GameObject targetObject)
		{
			var animatedWidget = targetObject.GetComponent<AnimatedWidget>();
			enabled = animatedWidget.enabled;
			width = animatedWidget.width;
			height = animatedWidget.height;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			var animatedWidget = targetObject.GetComponent<AnimatedWidget>();
			animatedWidget.enabled = enabled;
			animatedWidget.width = width;
			animatedWidget.height = height;
		}
	}
}
