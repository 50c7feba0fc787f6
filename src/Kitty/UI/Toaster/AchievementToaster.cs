/*
 * Fills an achievement toaster from its property container and runs a caller-supplied action when
 * a touch on it is released. When a key is missing, Init leaves that icon or text as it was.
 */
using System;
using UnityEngine;

namespace Kitty.UI.Toaster
{
	/// <summary>An achievement notice: its icon ("icon_asset_id") and text ("body_loc_id", already localized); a tap runs "on_tap_callback".</summary>
	public class AchievementToaster : BaseToaster
	{
		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private TMPro.TextMeshPro bodyLabel;

		public override string ToasterType
		{
			get { return ToasterTypes.ACHIEVEMENT; }
		}

		public override void Init(Core.PropertyContainer data)
		{
			base.Init(data);
			string iconId;
			if (iconTexture != null && data.TryGet<string>("icon_asset_id", out iconId))
			{
				iconTexture.SetTextureAssetId(iconId);
			}
			string body;
			if (bodyLabel != null && data.TryGet<string>("body_loc_id", out body))
			{
				bodyLabel.text = body;
			}
		}

		protected override void OnPress(bool isPressed)
		{
			// Acts only on release (isPressed false) and only when the data holds the callback;
			// the base OnPress still runs afterwards in every case.
			if (!isPressed && Data != null && Data.ContainsKey("on_tap_callback"))
			{
				Action onTap = Data.Get<Action>("on_tap_callback");
				if (onTap != null)
				{
					onTap();
				}
			}
			base.OnPress(isPressed);
		}
	}
}
