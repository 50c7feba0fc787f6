/*
 * Snapshot records for NGUI widgets. UIStateDataUIWidget captures a widget's size, pivot, depth,
 * colour, alpha and all four anchors. The sprite, label and texture records extend it, each
 * calling the base store and apply first and then handling their own fields. Because Store matches
 * exact component types, each object gets only its most specific record, which carries the shared
 * widget fields through inheritance.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataUIWidget : UIStateData
	{
		[SerializeField] private float alpha;
		[SerializeField] private UIWidget.Pivot pivot;
		[SerializeField] private int width;
		[SerializeField] private int height;
		[SerializeField] private int depth;
		[SerializeField] private Color color;
		
		[SerializeField] private Transform leftAnchor;
		[SerializeField] private float leftRelative;
		[SerializeField] private int leftAbsolute;
		
		[SerializeField] private Transform rightAnchor;
		[SerializeField] private float rightRelative;
		[SerializeField] private int rightAbsolute;
		
		[SerializeField] private Transform bottomAnchor;
		[SerializeField] private float bottomRelative;
		[SerializeField] private int bottomAbsolute;
		
		[SerializeField] private Transform topAnchor;
		[SerializeField] private float topRelative;
		[SerializeField] private int topAbsolute;
		
		public override Type ComponentType { get { return typeof(UIWidget); } }
		
		public override void StoreStateData(GameObject targetObject)
		{
			UIWidget widget = targetObject.GetComponent<UIWidget>();
			alpha = widget.alpha;
			pivot = widget.pivot;
			width = widget.width;
			height = widget.height;
			depth = widget.depth;
			color = widget.color;
			leftAnchor = widget.leftAnchor.target;
			rightAnchor = widget.rightAnchor.target;
			bottomAnchor = widget.bottomAnchor.target;
			topAnchor = widget.topAnchor.target;
			leftRelative = widget.leftAnchor.relative;
			leftAbsolute = widget.leftAnchor.absolute;
			rightRelative = widget.rightAnchor.relative;
			rightAbsolute = widget.rightAnchor.absolute;
			bottomRelative = widget.bottomAnchor.relative;
			bottomAbsolute = widget.bottomAnchor.absolute;
			topRelative = widget.topAnchor.relative;
			topAbsolute = widget.topAnchor.absolute;
		}
		
		public override void ApplyStateData(GameObject targetObject)
		{
			UIWidget widget = targetObject.GetComponent<UIWidget>();
			// Anchor targets and pivot are restored before any size, so the null checks below see
			// the restored targets.
			widget.leftAnchor.target = leftAnchor;
			widget.rightAnchor.target = rightAnchor;
			widget.bottomAnchor.target = bottomAnchor;
			widget.topAnchor.target = topAnchor;
			widget.pivot = pivot;
			
			// On each axis, size comes from the stored width or height unless anchors drive it;
			// with neither side anchored, the stored value is used directly.
			bool noXAnchors = (widget.leftAnchor.target == null) && (widget.rightAnchor.target == null);
			bool noYAnchors = (widget.bottomAnchor.target == null) && (widget.topAnchor.target == null);
			if(noXAnchors)
			{
				widget.width = width;
			}
			else
			{
				// Offsets are written to both sides even if one target is null, and then
				// UpdateAnchors lays the widget out from them.
				ApplyXAnchors(widget);
				widget.UpdateAnchors();
				
				// With only one side anchored, the anchor positions one edge but does not fix the
				// size, so the stored width is set after the layout; with both sides anchored, the
				// width comes from the anchors. Example: left anchored and right null gives
				// noXAnchors false, so the anchors are applied and then the width is set to the
				// stored value.
				if((widget.leftAnchor.target == null) || (widget.rightAnchor.target == null))
				{
					widget.width = width;
				}
			}
			
			if(noYAnchors)
			{
				widget.height = height;
			}
			else
			{
				ApplyYAnchors(widget);
				widget.UpdateAnchors();
				
				// Same rule as the horizontal axis, applied to height.
				if((widget.bottomAnchor.target == null) || (widget.topAnchor.target == null))
				{
					widget.height = height;
				}
			}
			
			// Alpha, depth and colour do not depend on anchors and are applied last.
			widget.alpha = alpha;
			widget.depth = depth;
			widget.color = color;
		}
		
		private void ApplyXAnchors(UIWidget widget)
		{
			widget.leftAnchor.relative = leftRelative;
			widget.leftAnchor.absolute = leftAbsolute;
			
			widget.rightAnchor.relative = rightRelative;
			widget.rightAnchor.absolute = rightAbsolute;
		}
		
		private void ApplyYAnchors(UIWidget widget)
		{
			widget.bottomAnchor.relative = bottomRelative;
			widget.bottomAnchor.absolute = bottomAbsolute;
			
			widget.topAnchor.relative = topRelative;
			widget.topAnchor.absolute = topAbsolute;
		}
	}
	
	/// <summary>
	/// Sprite record: the widget fields from the base, plus atlas, sprite name and sprite type.
	/// </summary>
	[Serializable]
	public class UIStateDataUISprite : UIStateDataUIBasicSprite
	{
		[SerializeField] private UIAtlas atlas;
		[SerializeField] private string spriteName;
		[SerializeField] private UIBasicSprite.Type type;
		
		public override Type ComponentType { get { return typeof(UISprite); } }
		
		public override void StoreStateData(GameObject targetObject)
		{
			base.StoreStateData(targetObject);
			
			UISprite sprite = targetObject.GetComponent<UISprite>();
			atlas = sprite.atlas;
			spriteName = sprite.spriteName;
			type = sprite.type;
		}
		
		public override void ApplyStateData(GameObject targetObject)
		{
			base.ApplyStateData(targetObject);
			
			UISprite sprite = targetObject.GetComponent<UISprite>();
			sprite.atlas = atlas;
			sprite.spriteName = spriteName;
			sprite.type = type;
			// Called after atlas, name and type change, so the anchors are re-evaluated for the
			// new sprite.
			sprite.ResetAndUpdateAnchors();
		}
	}
	
	/// <summary>
	/// Label record: the text properties are written after the base has restored size and anchors.
	/// </summary>
	[Serializable]
	public class UIStateDataUILabel : UIStateDataUIWidget
	{
		[SerializeField] private int fontSize;
		[SerializeField] private string text;
		[SerializeField] private UILabel.Overflow overflowMethod;
		[SerializeField] private NGUIText.Alignment alignment;
		[SerializeField] private bool applyGradient;
		[SerializeField] private Color gradientTop;
		[SerializeField] private Color gradientBottom;
		
		public override Type ComponentType { get { return typeof(UILabel); } }
		
		public override void StoreStateData(GameObject targetObject)
		{
			base.StoreStateData(targetObject);
			
			UILabel label = targetObject.GetComponent<UILabel>();
			fontSize = label.fontSize;
			text = label.text;
			overflowMethod = label.overflowMethod;
			alignment = label.alignment;
			applyGradient = label.applyGradient;
			gradientTop = label.gradientTop;
			gradientBottom = label.gradientBottom;
		}
		
		public override void ApplyStateData(GameObject targetObject)
		{
			base.ApplyStateData(targetObject);
			
			UILabel label = targetObject.GetComponent<UILabel>();
			label.fontSize = fontSize;
			label.text = text;
			label.overflowMethod = overflowMethod;
			label.alignment = alignment;
			label.applyGradient = applyGradient;
			label.gradientTop = gradientTop;
			label.gradientBottom = gradientBottom;
		}
	}
	
	// Base class for UITexture and UI2DSprite
	[Serializable]
	public class UIStateDataUIBasicSprite : UIStateDataUIWidget
	{
		// Nothing to store
	}

	/// <summary>
	/// Texture record: stores only the main texture reference on top of the widget fields, since
	/// the intermediate basic-sprite base adds nothing.
	/// </summary>
	[Serializable]
	public class UIStateDataUITexture : UIStateDataUIBasicSprite
	{
		[SerializeField] private Texture mainTexture;
		
		public override Type ComponentType { get { return typeof(UITexture); } }
		
		public override void StoreStateData(GameObject targetObject)
		{
			base.StoreStateData(targetObject);
			
			UITexture texture = targetObject.GetComponent<UITexture>();
			mainTexture = texture.mainTexture;
		}
		
		public override void ApplyStateData(GameObject targetObject)
		{
			base.ApplyStateData(targetObject);
			
			UITexture texture = targetObject.GetComponent<UITexture>();
			texture.mainTexture = mainTexture;
		}
	}
	
	/// <summary>
	/// Reuses the texture record's store and apply unchanged and differs only in component type, so
	/// the exact-type match in Store picks this record for UIAsyncTexture objects.
	/// </summary>
	[Serializable]
	public class UIStateDataUIAsyncTexture : UIStateDataUITexture
	{
		public override Type ComponentType { get { return typeof(UIAsyncTexture); } }
	}
}
