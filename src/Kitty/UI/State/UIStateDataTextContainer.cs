/*
 * Keeps the width and height of a TextMeshPro TextContainer for one UI state, so a state can
 * resize the area its text is laid out in; both values are copied in when stored and set back when
 * shown.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>The size of the rectangle a TextMeshPro text is laid out in.</summary>
	[Serializable]
	public class UIStateDataTextContainer : UIStateData
	{
		[SerializeField] private float width;
		[SerializeField] private float height;

		public override Type ComponentType { get { return typeof(TMPro.TextContainer); } }

		public override void StoreStateData(GameObject targetObject)
		{
			TMPro.TextContainer container = targetObject.GetComponent<TMPro.TextContainer>();
			width = container.width;
			height = container.height;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			TMPro.TextContainer container = targetObject.GetComponent<TMPro.TextContainer>();
			container.width = width;
			container.height = height;
		}
	}
}
