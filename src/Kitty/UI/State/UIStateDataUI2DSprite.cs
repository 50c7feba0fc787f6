/*
 * Adds the sprite a UI2DSprite draws to the basic-sprite state data: the base class stores or
 * applies its own values first, then this class handles sprite2D.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataUI2DSprite : UIStateDataUIBasicSprite
	{
		[SerializeField] private Sprite sprite2D;

		public override Type ComponentType { get { return typeof(UI2DSprite); } }

		public override void StoreStateData(GameObject targetObject)
		{
			base.StoreStateData(targetObject);

			UI2DSprite sprite = targetObject.GetComponent<UI2DSprite>();
			sprite2D = sprite.sprite2D;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			base.ApplyStateData(targetObject);

			UI2DSprite sprite = targetObject.GetComponent<UI2DSprite>();
			sprite.sprite2D = sprite2D;
		}
	}
}
