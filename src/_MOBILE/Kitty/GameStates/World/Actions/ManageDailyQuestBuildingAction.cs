/*
 * On entry, opens the daily quest menu, hides the HUD and reports the building tap, but only when
 * the daily quest system is enabled and its required region is unlocked. Otherwise it shows a
 * floating invalid-action message at the building's position. On exit, the same condition is
 * checked again to decide whether to hide the menu and restore the HUD before the base exit runs.
 */
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;
using Kitty.Utils;

namespace Kitty.GameStates.World.Actions
{
	public class ManageDailyQuestBuildingAction : ManageBuildingAction
	{
		private const string SYSTEM_DISABLED_LOC_ID = "dailyquest_disabledwarning";

		private DailyQuestBuildingMenu menuInstance;


		public ManageDailyQuestBuildingAction()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Both conditions must hold, and OnExit repeats this exact check, so the menu is
			// hidden under the same test that showed it.
			if (DailyQuestManager.dailyQuestsConfigDef.Enabled && RegionManager.IsRegionUnlocked(DailyQuestManager.dailyQuestsConfigDef.SystemRequiredRegionId))
			{
				menuInstance = Owner.Container.ShowDailyQuestMenu(WorldUI.Instance.DestroyDailyQuestMenu);
				WorldUI.Instance.HideHud(false, true, true);

				DailyQuestManager.DailyQuestBuildingTapped();
			}
			else
			{
				InvalidActionParams p = new InvalidActionParams()
				{
					WorldAnchor = Building.Placeable.transform.position,
					FloatingText = LocalizationUtils.Get(SYSTEM_DISABLED_LOC_ID)
				};

				//play the invalid action state
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(p);
			}
		}

		public override void OnExit()
		{
			if (DailyQuestManager.dailyQuestsConfigDef.Enabled && RegionManager.IsRegionUnlocked(DailyQuestManager.dailyQuestsConfigDef.SystemRequiredRegionId))
			{
				menuInstance.Hide(false);
				WorldUI.Instance.ShowHud();
			}

			base.OnExit();
		}

		private DailyQuestBuilding Building { get { return building as DailyQuestBuilding; } }
	}
}
