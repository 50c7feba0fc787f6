/*
 * OnEnter hides the world buttons and quest log, shows the shop and subscribes to its selection
 * and closing. A selection creates the placeable, closes the shop and replaces this action with an
 * edit action, passing the placeable, the shop item's id and whether a copy is stored but not
 * placed. Closing the shop brings the buttons and quest log back and completes the action.
 * Unsubscribe runs on every way out, so neither handler fires once the action has left.
 */
using System;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// The shop flow: the placeable shop opens; choosing an item makes the item's placeable in the middle of the
	/// screen and hands over to its edit action (the repeatable edit for roads and fences), with the shop item so that
	/// confirming the placement pays for it. Closing the shop ends the action.
	/// </summary>
	public class AddPlaceableAction : BaseAction
	{
		public const string PLACEABLE_KEY = "placeable";
		public const string SHOP_ITEM_DEF_ID_KEY = "placeableShopItemDefId";
		public const string HAS_PLACEABLE_IN_STORAGE_KEY = "hasPlaceableInStorage";

		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<AddPlaceableAction>();

		private PlaceableShop shop;

		public AddPlaceableAction()
		{
			// While the shop is open, this action takes no world drag or zoom.
			handlesWorldDrag = false;
			handlesWorldZoom = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.HideButtons();
			Owner.Container.HideQuestLog();

			WorldUI.Instance.ShowPlaceableShop(stateData);
			shop = WorldUI.Instance.PlaceableShop;
			// Without a shop there is nothing to wait for, so the action ends at once.
			if (shop == null)
			{
				logger.Error("The placeable shop could not be shown.");
				Complete();
				return;
			}

			shop.ShopItemSelected += OnShopItemSelected;
			shop.Closed += OnShopClosed;
		}

		public override void OnExit()
		{
			Unsubscribe();
			base.OnExit();
		}

		public override bool HandleBackButton()
		{
			if (!handlesInput)
			{
				return false;
			}

			WorldUI.Instance.ClosePlaceableShop(false);
			return true;
		}

		private void OnShopClosed()
		{
			Unsubscribe();
			Owner.Container.ShowButtons();
			Owner.Container.ShowQuestLog();
			Complete();
		}

		private void OnShopItemSelected(ShopItemDef shopItemDef)
		{
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);
			if (placeableDef == null)
			{
				logger.Error("No placeable for shop item '{0}'.", shopItemDef.Id);
				// The shop stays open and subscribed, so another item can be chosen.
				return;
			}

			Placeable placeable;
			PlaceableModel placeableModel;
			PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);
			if (placeable == null)
			{
				logger.Error("Placeable '{0}' could not be created.", placeableDef.Id);
				return;
			}

			// The model gets the shop item's building id before Init, so the view is set up for
			// that building.
			placeableModel.BuildingId = shopItemDef.BuildingId;
			placeable.Init(placeableModel);
			placeable.MoveTo(GetStartPosition(placeable));

			// Unsubscribing before the shop closes means a Closed event raised by that close does
			// not reach OnShopClosed and complete the action while the edit action takes over.
			Unsubscribe();
			WorldUI.Instance.ClosePlaceableShop(true);

			// Example: an item with two copies in storage and none placed gives
			// TotalStoredNotPlaced 2, so inStorage is true.
			bool inStorage = new ShopItemVO(shopItemDef).TotalStoredNotPlaced > 0;
			PropertyContainer editData = new PropertyContainer(
				PLACEABLE_KEY, placeable,
				SHOP_ITEM_DEF_ID_KEY, shopItemDef.Id,
				HAS_PLACEABLE_IN_STORAGE_KEY, inStorage);

			BaseAction editAction = IsRepeatable(shopItemDef.BuildingId) ? (BaseAction)new EditRepeatablePlaceableAction() : new EditPlaceableAction();
			stateMachine.ChangeState(editAction, editData, false);
		}

		private void Unsubscribe()
		{
			if (shop != null)
			{
				shop.ShopItemSelected -= OnShopItemSelected;
				shop.Closed -= OnShopClosed;
				shop = null;
			}
		}

		private static Vector3 GetStartPosition(Placeable placeable)
		{
			WorldCamera worldCamera = WorldCamera.ActiveInstance;
			Vector3 position = worldCamera != null ? worldCamera.LookAtPosition : Vector3.zero;

			// The position moves only when the camera looks at a point outside every grid; it then
			// goes to the origin of the closest grid, and stays put if the world has no grids.
			if (WorldManager.CurrentWorld != null && WorldManager.CurrentWorld.GetGridContainingPosition(position) == null)
			{
				Grid grid = WorldManager.CurrentWorld.GetAllGridsSortedClosestToPosition(position).Count > 0
					? WorldManager.CurrentWorld.GetAllGridsSortedClosestToPosition(position)[0]
					: null;
				if (grid != null)
				{
					position = grid.transform.position;
				}
			}

			return position;
		}

		/// <summary>
		/// Whether the building is a repeatable one (a road, a fence), placed tile by tile.
		/// </summary>
		public static bool IsRepeatable(string buildingDefId)
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(buildingDefId);
			Type viewType = null;
			// False for an unknown id, a building type with no view mapping, or a view that is not
			// a BaseRepeatableBuilding; every such item is edited with EditPlaceableAction.
			return buildingDef != null &&
				BuildingManager.PlaceableBuildingsMap.TryGetValue(buildingDef.BuildingType, out viewType) &&
				viewType != null && typeof(BaseRepeatableBuilding).IsAssignableFrom(viewType);
		}
	}
}
