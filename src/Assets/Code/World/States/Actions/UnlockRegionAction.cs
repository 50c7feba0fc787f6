/*
 * Decides what happens when the player taps a locked region. Checks run in order: account level,
 * then the region's unlock dependency, then whether unlocks are allowed at all. A failed check
 * shows floating text at the region's sign and completes. Passing all checks opens the unlock
 * menu, which completes the action when closed. If unlocks are not allowed, the action completes
 * silently.
 */
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI.Tooltips;
using System.Collections.Generic;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	public class UnlockRegionAction : BaseAction
	{
		public const string REGION_ID_KEY = "regionid";

		private const string BARK_TECH_REGION_DEPENDENCY_LOCKED_LOC_ID = "bark-tech-region-locked-{0}";

		private RegionDef regionDef;

		public UnlockRegionAction() : base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// This is the same key as REGION_ID_KEY. The def is kept until OnExit clears it.
			string regionId = this.stateData.Get<string>("regionid");
			this.regionDef = RegionManager.GetRegionDef(regionId);

			if (PlayerModel.Instance.Level < this.regionDef.AccountLevelRequirement)
			{
				string noLevelMessage = LocalizationUtils.Get("region-must-be-level", 
					new Dictionary<string, string> {
						{ "{LEVEL_REQ}", regionDef.AccountLevelRequirement.ToString() }
					});

				this.ShowRegionInvalidAction(regionId, noLevelMessage);
			}
			else if (!RegionManager.IsRegionUnlockDependencyMet(regionId))
			{
				// The localization id is built per region, so each region needs its own dependency
				// message entry.
				string bonusGatedLocId = string.Format(BARK_TECH_REGION_DEPENDENCY_LOCKED_LOC_ID, regionId);
				this.ShowRegionInvalidAction(regionId, LocalizationUtils.Get(bonusGatedLocId));
			}
			else if (RegionManager.UnlocksAllowed)
			{
				// Bring up the modal
				WorldUI.Instance.ShowRegionUnlockMenu(regionId, this.CloseMenu);
			}
			else
			{
				this.Complete();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			this.regionDef = null;
		}

		private void ShowRegionInvalidAction(string regionId, string message)
		{
			InvalidActionParams actionParams = new InvalidActionParams
			{
				Type = InvalidActionType.RegionLocked,
				WorldAnchor = RegionManager.GetSignPosition(regionId),
				FloatingText = message
			};
			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(actionParams);
			this.Complete();			
		}

		private void CloseMenu()
		{
			WorldUI.Instance.HideRegionUnlockMenu();
			Complete();
		}
	}
}
