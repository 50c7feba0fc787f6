/*
 * Records whether an AnimatedAlpha component is enabled, along with its alpha value, and restores
 * both onto the same component. Apply expects the component to exist, and UIStateDataMembers
 * checks for it first.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataAnimatedAlpha : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private float alpha;

		public override Type ComponentType { get { return typeof(AnimatedAlpha); } }

		public override void StoreStateData(GameObject targetObject)
		{
			var animatedAlpha = targetObject.GetComponent<AnimatedAlpha>();
			enabled = animatedAlpha.enabled;
			alpha = animatedAlpha.alpha;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			var animatedAlpha = targetObject.GetComponent<AnimatedAlpha>();
			animatedAlpha.enabled = enabled;
			animatedAlpha.alpha = alpha;
		}
	}
}
