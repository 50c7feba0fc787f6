/*
 * Keeps a TextMeshPro label's enabled flag, text, color, font size and alignment for one UI state,
 * so switching states can change both what a label says and how it looks.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataTMP : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private string text;
		[SerializeField] private Color color;
		[SerializeField] private float fontSize;
		[SerializeField] private TMPro.TextAlignmentOptions alignment;

		public override Type ComponentType { get { return typeof(TMPro.TextMeshPro); } }

		public override void StoreStateData(GameObject targetObject)
		{
			TMPro.TextMeshPro label = targetObject.GetComponent<TMPro.TextMeshPro>();
			enabled = label.enabled;
			text = label.text;
			color = label.color;
			fontSize = label.fontSize;
			alignment = label.alignment;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			TMPro.TextMeshPro label = targetObject.GetComponent<TMPro.TextMeshPro>();
			label.enabled = enabled;
			// The stored text replaces whatever code set at run time, so applying a state after
			// the label was filled overwrites that text.
			label.text = text;
			label.color = color;
			label.fontSize = fontSize;
			label.alignment = alignment;
		}
	}
}
