/*
 * Shows one lockbox as an icon with a tooltip. Init looks up the lockbox def by id, sets the icon
 * from it, applies the requested look and hooks the tooltip; Dispose releases the tooltip receiver
 * and drops the def. An unknown id leaves the def null, so the icon gets no asset id and pressing
 * it shows nothing.
 */
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A lockbox reward shown in a menu: the lockbox's icon in a given state (e.g. "UNCOLLECTABLE"); pressing it shows
	/// the lockbox's name and description in a tooltip on TooltipShowSide.
	/// </summary>
	public class LockboxWidget : MonoBehaviour
	{
		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private UIStateController stateController;
		[SerializeField] private TooltipReceiver tooltipReceiver;

		private LockboxDef lockboxDef;

		public TooltipManager.TooltipShowSide TooltipShowSide { get; set; }

		public LockboxDef LockboxDef
		{
			get { return lockboxDef; }
		}

		public void Init(string lockboxId, string state)
		{
			lockboxDef = LockboxManager.GetLockboxDef(lockboxId);
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(lockboxDef != null ? ItemManager.GetIconAssetKey(lockboxDef.Id) : null);
			}
			// A state name the controller does not have is ignored, leaving the current look as it
			// is.
			if (stateController != null && !string.IsNullOrEmpty(state) && stateController.HasState(state))
			{
				stateController.ChangeState(state);
			}
			if (tooltipReceiver != null)
			{
				tooltipReceiver.Init();
				tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
			}
		}

		public void Dispose()
		{
			if (tooltipReceiver != null)
			{
				tooltipReceiver.Dispose();
			}
			lockboxDef = null;
		}

		private void OnShowTooltip(GameObject target)
		{
			if (lockboxDef == null)
			{
				return;
			}
			// Anchored at this widget; both strings are localized each time the tooltip opens.
			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipShowSide, transform,
				new PropertyContainer(
					"header", LocalizationUtils.Get(lockboxDef.DisplayNameId),
					"body", LocalizationUtils.Get(lockboxDef.DescriptionStringId)));
		}
	}
}
