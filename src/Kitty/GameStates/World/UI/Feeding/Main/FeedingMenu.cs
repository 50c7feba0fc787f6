/*
 * Feeds fish to the cat of one building with bonuses and shows its progress towards the next bonus
 * level. Setting BonusVO swaps the fish view over to that building and refreshes the labels. Feed
 * spends one fish, adds its feeding value to the building's stored bonus amount and turns that
 * amount into levels, with one popup per level gained. SelectNeighbour walks the active bonus
 * buildings in a loop, and Refresh redraws the name, level, progress and next bonus from the
 * building's model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Fishing;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.UI.Feeding.LevelUp;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Feeding.Main
{
	/// <summary>
	/// The feeding menu: a building whose cat is fed (BonusVO), the fish the player owns that it eats (its own fish
	/// and the wildcard fish), and the progress towards the building's next bonus ("mastery") level. Feeding a fish
	/// spends it and adds its feeding value; reaching the next level's requirement raises the building's bonus level
	/// and shows the level up popup. The arrows go to the other buildings with bonuses; the fishing button raises
	/// FishingOpened; closing the menu raises Completed.
	/// </summary>
	public class FeedingMenu : BaseMenu
	{
		public const string ASSET_ID = "FeedingMenu";

		[Header("UI Variables")]
		[SerializeField] private FeedingMenuFishView fishView;
		[SerializeField] private NextBuildingBonusWidget nextBonusWidget;
		[SerializeField] private TMPro.TextMeshPro buildingNameLabel;
		[SerializeField] private TMPro.TextMeshPro levelLabel;
		[SerializeField] private TMPro.TextMeshPro progressLabel;
		[SerializeField] private UIProgressBar progressBar;

		private FeedingMenuScene scene;
		private BuildingBonusVO bonusVO;

		public event EventHandler Completed = delegate { };
		public event EventHandler FishingOpened = delegate { };

		public FeedingMenuScene Scene
		{
			get { return scene; }
		}

		public BuildingBonusVO BonusVO
		{
			get { return bonusVO; }
			set
			{
				bonusVO = value;
				if (fishView != null && bonusVO != null)
				{
					fishView.TransitionViewIn(bonusVO);
				}
				Refresh();
			}
		}

		public void Init(FeedingMenuScene scene)
		{
			// Closing through the base menu raises Completed; the event starts with an empty
			// handler, so raising it needs no null check.
			base.Init(() => Completed(this, EventArgs.Empty));
			this.scene = scene;
			if (scene != null)
			{
				scene.Init();
			}
			if (fishView != null)
			{
				fishView.Init(this);
			}
		}

		public override void Dispose()
		{
			if (fishView != null)
			{
				fishView.Dispose();
			}
			if (scene != null)
			{
				scene.Dispose();
			}
			bonusVO = null;
			base.Dispose();
		}

		/// <summary>Feeds one fish to the current building; false when it cannot be fed (none owned, building at its top level).</summary>
		public bool Feed(FishItemDef fish)
		{
			BaseBuilding building = bonusVO != null ? bonusVO.Building : null;
			if (building == null || fish == null || !InventoryManager.HasAtleast(fish.Id, 1))
			{
				return false;
			}
			// No next requirement means the building is at its top level, so no fish is spent.
			BuildingBonusReqVO requirement = BuildingBonusManager.FindNextBuildingBonusReqVO(building);
			if (requirement == null)
			{
				return false;
			}

			InventoryManager.RemoveFeedingInventoryItem(fish.Id, 1, building.Id);
			building.Model.BuildingBonusAmount = building.Model.BuildingBonusAmount + fish.FeedingValue;
			AudioManager.PlayAudio("sfx_feeding_throw");

			// One fish can pass several levels, and the surplus carries over. Example: amount 8,
			// feeding value 5 and requirement 10 give 13, so the amount becomes 3 and the level
			// rises by one; the loop then stops if 3 is below the next requirement. Each level
			// gained shows its own popup, with Refresh as its callback.
			while (requirement != null && building.Model.BuildingBonusAmount >= requirement.ItemAmount)
			{
				building.Model.BuildingBonusAmount = building.Model.BuildingBonusAmount - requirement.ItemAmount;
				int level = building.Model.BuildingBonusLevel + 1;
				BuildingBonusManager.SetBuildingBonusLevel(building, level);
				requirement = BuildingBonusManager.FindNextBuildingBonusReqVO(building);

				BuildingBonusCurveEntryDef production = BuildingBonusManager.GetActiveBonusOfType(building, "production");
				FeedingLevelUpPopup.Display(level, requirement == null, production == null ? 0 : (int)production.BonusValue,
					BuildingManager.GetBuildingDef(building.Model.BuildingDefId).DisplayNameId, Refresh);
			}
			// At the top level the leftover amount is dropped, so the stored amount stays 0.
			if (requirement == null)
			{
				building.Model.BuildingBonusAmount = 0;
			}

			if (fishView != null)
			{
				fishView.UpdateView();
			}
			Refresh();
			return true;
		}

		public void OnNextBuildingClicked()
		{
			SelectNeighbour(1);
		}

		public void OnPreviousBuildingClicked()
		{
			SelectNeighbour(-1);
		}

		public void OnFishingButtonClicked()
		{
			FishingOpened(this, EventArgs.Empty);
		}

		private void SelectNeighbour(int step)
		{
			List<BuildingBonusVO> buildings = BuildingBonusManager.GetActiveBuildingVOsWithBonuses().ToList();
			if (buildings.Count == 0)
			{
				return;
			}
			// The modulo wraps both ways, and adding Count keeps the result non-negative. Example
			// with 3 buildings: index 0 and step -1 give (-1 % 3 + 3) % 3 = 2, the last building;
			// a building not in the list (index -1) with step 1 gives 0.
			int index = bonusVO != null ? buildings.FindIndex(vo => vo.BuildingId == bonusVO.BuildingId) : -1;
			index = ((index + step) % buildings.Count + buildings.Count) % buildings.Count;
			if (fishView != null)
			{
				// The fish view transitions out here, and the BonusVO setter then transitions it
				// in for the new building.
				fishView.TransitionViewOut();
			}
			BonusVO = buildings[index];
		}

		private void Refresh()
		{
			BaseBuilding building = bonusVO != null ? bonusVO.Building : null;
			if (building == null)
			{
				return;
			}
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(building.Model.BuildingDefId);
			BuildingBonusReqVO requirement = BuildingBonusManager.FindNextBuildingBonusReqVO(building);
			if (buildingNameLabel != null)
			{
				buildingNameLabel.text = LocalizationUtils.Get(buildingDef.DisplayNameId);
			}
			if (levelLabel != null)
			{
				levelLabel.text = building.Model.BuildingBonusLevel.ToString();
			}
			// A target of 0 marks the top level: the label reads the localized max and the bar is
			// full. Otherwise the bar shows the amount over the target, e.g. 3/10 gives 0.3,
			// clamped to 0..1.
			int target = requirement != null ? requirement.ItemAmount : 0;
			if (progressLabel != null)
			{
				progressLabel.text = requirement != null ? string.Format("{0}/{1}", building.Model.BuildingBonusAmount, target) : LocalizationUtils.Get("max");
			}
			if (progressBar != null)
			{
				progressBar.value = target > 0 ? Mathf.Clamp01((float)building.Model.BuildingBonusAmount / target) : 1f;
			}
			if (nextBonusWidget != null)
			{
				nextBonusWidget.Refresh(buildingDef, BuildingBonusManager.FindNextBuildingBonusDef(building), requirement == null);
			}
		}
	}
}
