/*
 * Records whether an AnimatedColor component is enabled, along with its colour, and restores both
 * onto the same component. Apply expects the component to exist, and UIStateDataMembers checks for
 * it first.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataAnimatedColor : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private Color color;

		public override Type ComponentType { get { return typeof(AnimatedColor); } }

		public override void StoreStateData(GameObject targetObject)
		{
			var animatedColor = targetObject.GetComponent<AnimatedColor>();
			enabled = animatedColor.enabled;
			color = animatedColor.color;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			var animatedColor = targetObject.GetComponent<AnimatedColor>();
			animatedColor.enabled = enabled;
			animatedColor.color = color;
		}
	}
}
