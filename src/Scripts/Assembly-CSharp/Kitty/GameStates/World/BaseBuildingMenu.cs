/*
 * Base behaviour for a building's pop-up menu. EnableMenu binds the menu to a building, shows the
 * localized name label and the selection circle, and starts the transition in. DisableMenu hides
 * them either at once or after the transition out. A four-value MenuState records progress, is
 * advanced by the transition callbacks, and is exposed through MenuDisabling and MenuDisabled.
 * Init attaches a MenuTransition component if one is not already present.
 */
using System;
using Kitty.UI;
using Kitty.Managers;
using Kitty.Utils;
using Core;
using TMPro;
using UnityEngine;
using Kitty.GameStates.World.Buildings;
using Kitty.DataModel.Buildings;

namespace Kitty.GameStates.World
{
	public class BaseBuildingMenu : MonoBehaviour
	{
		public enum MenuState
		{
			Enabling,
			Enabled,
			Disabling,
			Disabled
		}
		protected const string CRAFT_BACKGROUND_SPRITE_NAME = "icon_prod_slot";
		protected const string CRAFT_BACKGROUND_SPRITE_NAME_LOCKED = "icon_prod_slot_locked";
		protected BaseBuilding building;
		[SerializeField]
		[HeaderAttribute("UI Variables for Base Building")]
		private MenuTransition menuTransition;
		[SerializeField]
		protected TextMeshPro buildingNameAndTierLabel;
		[SerializeField]
		protected Transform tooltipTransform;
		[SerializeField]
		protected UILabel tooltipLabel;
		[SerializeField]
		protected SelectedBuildingCircle selectedBuildingCircle;
		/// <summary>
		/// Starts at Enabling, the enum's zero value, so MenuDisabled stays false until a disable
		/// has finished.
		/// </summary>
		private BaseBuildingMenu.MenuState menuState;

		public BaseBuilding BaseBuilding
		{
			get
			{
				return this.building;
			}
		}

		public virtual void Init()
		{
			this.menuTransition = base.gameObject.AddMissingComponent<MenuTransition>();
		}

		public virtual void Dispose()
		{
		}

		public virtual void EnableMenu(BaseBuilding building, Transform placeableTransform)
		{
			if (this.menuTransition != null)
			{
				this.menuTransition.TransitionIn(new Action(this.OnMenuEnabled));
			}
			// A menu that is already fully enabled stays Enabled when re-enabled for another
			// building; otherwise it waits in Enabling until the transition callback runs
			// OnMenuEnabled.
			if (this.menuState != BaseBuildingMenu.MenuState.Enabled)
			{
				this.menuState = BaseBuildingMenu.MenuState.Enabling;
			}
			this.building = building;
			if (this.buildingNameAndTierLabel != null)
			{
				this.buildingNameAndTierLabel.gameObject.SetActive(true);
				// The label shows the display name from the building's definition, looked up by
				// the model's BuildingDefId and then localized.
				BuildingDef buildingDef = BuildingManager.GetBuildingDef(building.Model.BuildingDefId);
				this.buildingNameAndTierLabel.text = LocalizationUtils.Get(buildingDef.DisplayNameId);
			}
			if (this.selectedBuildingCircle != null)
			{
				this.selectedBuildingCircle.Building = building;
			}
			GlobalEventDispatcher.DispatchEvent("BUILDING_MENU_ENABLED", this);
		}

		protected virtual void OnMenuEnabled()
		{
			this.menuState = BaseBuildingMenu.MenuState.Enabled;
		}

		public virtual void DisableMenu(bool immediate = false)
		{
			// When immediate is set or there is no transition, teardown runs now and the state
			// goes straight to Disabled; otherwise it stays in Disabling until the transition out
			// calls back.
			if (immediate || this.menuTransition == null)
			{
				this.OnMenuDisabled();
			}
			else
			{
				this.menuState = BaseBuildingMenu.MenuState.Disabling;
				this.menuTransition.TransitionOut(new Action(this.OnMenuDisabled));
			}
		}

		protected virtual void OnMenuDisabled()
		{
			if (this.tooltipTransform != null)
			{
				this.tooltipTransform.gameObject.SetActive(false);
			}
			if (this.buildingNameAndTierLabel != null)
			{
				this.buildingNameAndTierLabel.gameObject.SetActive(false);
			}
			if (this.selectedBuildingCircle != null)
			{
				this.selectedBuildingCircle.Building = null;
			}
			this.menuState = BaseBuildingMenu.MenuState.Disabled;
		}

		public bool MenuDisabling
		{
			get
			{
				return this.menuState == BaseBuildingMenu.MenuState.Disabling;
			}
		}

		public bool MenuDisabled
		{
			get
			{
				return this.menuState == BaseBuildingMenu.MenuState.Disabled;
			}
		}
	}
}
