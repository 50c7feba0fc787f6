using Core;
using Kitty.GameStates.World.Buildings;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions {

	/// <summary>
	/// Action for moving, rotating, storing or confirming one placeable. A non-null shopItemDef
	/// marks a shop placement, which is paid for on confirm unless hasPlaceableInStorage is set.
	/// </summary>
	public class EditPlaceableAction : BaseAction {

		private Placeable placeable;

		private bool movingPlaceable = false;

		//For placeables from the shop, we need to do some things on confirm that we don't do for edit-placeables
		private DataModel.ShopItemDef shopItemDef = null;
		private bool hasPlaceableInStorage = false;

		private bool handleClick = true;
		private DataModel.Buildings.BuildingDef buildingDef;

		public bool HandleClick {
			get { return handleClick; }
			set { handleClick = value; }
		}

		public EditPlaceableAction() { }

		public override void OnEnter() {
			base.OnEnter();

			// Takes over world drag and zoom, and keeps building and cell selection off while
			// editing.
			handlesWorldDrag = true;
			handlesWorldZoom = true;
			handlesBuildingSelection = false;
			handlesCellSelection = false;

			placeable = (Placeable) stateData.Get<Placeable>("placeable");

			placeable.BeginEditing();

			//Enable the different options in the edit placeable menu (only allow storing constructing buildings).
			bool enableStorageButton = false;
			if (placeable.Building != null && placeable.Building.Model.BuildingState != DataModel.Buildings.BaseBuildingModel.BuildingStates.Constructed) {
				// For shop placements this is set again from the shop item below, and that value
				// wins.
				buildingDef = Managers.ItemManager.GetItemDef<DataModel.Buildings.BuildingDef>(placeable.Building.Model.BuildingDefId);

				if (buildingDef != null && buildingDef.CanBeRemoved) { enableStorageButton = true; }
			}

			Owner.Container.EditPlaceableMenu.EnablePlaceableStorage(enableStorageButton);
			Owner.Container.EditPlaceableMenu.EnablePlaceableRotation(true);

			//Optionally update the positon of the placeable, primarily used for the tutorial.
			PropertyContainer.Property positionProperty;
			if (stateData.TryGetProperty("startPosition", out positionProperty)) {
				if (positionProperty.Value is Vector3) {
					Vector3 startPosition = (Vector3) positionProperty.Value;
					// Only x and z come from the start position. The placeable keeps its current
					// height and validation is skipped.
					Vector3 correctedPosition = new Vector3(startPosition.x, placeable.transform.position.y, startPosition.z);
					placeable.MoveTo(correctedPosition, ignoreValidation: true);
				}
			}

			if (stateData.ContainsKey("placeableShopItemDefId")) {
				string placeableShopItemDefId = stateData.Get<string>("placeableShopItemDefId");

				//Undying placeables also have a shop item def, but we don't want to trigger (take the owner of resources) here.
				shopItemDef = Managers.ShopManager.GetShopItemDef(placeableShopItemDefId);

				//We may be representing a building here that can't be removed, so we must grab the buildingDef not via the shopItemDef, but via the buildingDef
				buildingDef = Managers.BuildingManager.GetBuildingDef(shopItemDef.BuildingId);

				if (stateData.ContainsKey("hasPlaceableInStorage")) {
					hasPlaceableInStorage = (bool) stateData["hasPlaceableInStorage"];
				}

				//Temp disabler for placeable animation state.
				placeable.SetAnimatorPlaceableAction("Up");
			}
			else {
				//Don't remove this block.
				placeable.SetAnimatorPlaceableAction("PickUp");
				Managers.AudioManager.PlayAudio("sfx_building_pickup");

			}

			Owner.Container.HideButtons();
			Owner.Container.HideQuestLog();

			movingPlaceable = true; //set here to allow us to receive an initial position in the drag event
		}

		public override void OnExit() {
			Managers.AudioManager.PlayAudio("sfx_building_placement", 0.25f);
			Owner.Container.HideEditPlaceablePanel();

			if (placeable.Editing) {
				CancelPlaceableEdit();
			}

			base.OnExit();
		}

		public override void Update(float elapsed) {
			base.Update(elapsed);

			//Continue to drag the placeable using the last position, helps when world touch doesn't move, because the world gets zoomed.
			if (movingPlaceable && WorldCamera.ActiveInstance.Bump(InputManager.Instance.LastPosition)) {
				DragPlacable((Vector3) InputManager.Instance.LastPosition, false);
			}
		}

		//Passing it on to Base action means only use the following events if moving placeable is false
		public override void OnInputEvent(Core.InputEvents inputEvent, Core.InputManager.InputEventInfo inputEventInfo) {
			switch (inputEvent) {
				case Core.InputEvents.DragBegin:
					Owner.Container.HideEditPlaceablePanel();

					//if we are touching the placeable that we want to move
					Placeable rayCastedPlacable = Utils.RaycastUtils.RaycastMovingPlaceable(inputEventInfo.Position);
					if (rayCastedPlacable == placeable) {
						movingPlaceable = true;
					}

					break;
				case Core.InputEvents.DragEnd:

					DragPlacable((Vector3) inputEventInfo.Position, true);

					movingPlaceable = false;

					// Drag end confirms automatically only for a valid shop placement. Every other
					// drag end reopens the panel instead.
					if (placeable.IsValid && shopItemDef != null) {
						TryConfirmPlaceableEdit();
					}
					else {
						GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_INVALID_LOCATION", placeable.Id);
						Owner.Container.ShowEditPlaceablePanel(placeable.transform, placeable.IsValid);
					}

					break;
				case Core.InputEvents.TouchEnd:

					movingPlaceable = false;

					//Don't show menu for shop placeable-placement
					if (shopItemDef == null) {
						Owner.Container.ShowEditPlaceablePanel(placeable.transform, placeable.IsValid);
					}
					break;

				case Core.InputEvents.DragUpdate:
					if (movingPlaceable && !WorldCamera.ActiveInstance.Bump(inputEventInfo.Position)) {
						DragPlacable((Vector3) inputEventInfo.Position, false);
					}
					break;

				case Core.InputEvents.Clicked:
					if (handleClick) {
						if (placeable.IsValid) {
							TryConfirmPlaceableEdit();
						}
						else {
							CancelPlaceableEditAndExitState();
						}
					}
					break;

			}

			// Base input handling is skipped while dragging, so the world does not pan along with
			// the placeable.
			if (!movingPlaceable) {
				base.OnInputEvent(inputEvent, inputEventInfo);
			}
		}

		public override bool HandleBackButton() {
			// Back is consumed only while this action handles input. Returning false leaves it to
			// others.
			if (handlesInput) {
				CancelPlaceableEditAndExitState();
				return true;
			}
			else {
				return false;
			}
		}

		private void DragPlacable(Vector3 screenPosition, bool dragEnd) {
			// get placeable on ground
			Vector3 positionOnGround = Managers.CameraManager.ActiveCamera.Raycast(screenPosition, Vector3.zero, -1f);
			// keep the height that the placeable started at
			positionOnGround.y = placeable.transform.position.y;

			placeable.MoveTo(positionOnGround, dragEnd);
		}

		public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer) {
			base.OnStateMachineEvent(e, propertyContainer);

			switch (e) {
				case "rotate_placeable_event":
					RotatePlaceable();
					break;

				case "store_placeable_event":
					StorePlaceable();
					break;

				case "cancel_placeable_edit_event":
					CancelPlaceableEdit();
					// Reverts the edit and leaves the action.
					Complete();
					break;

				case "confirm_placeable_edit_event":
					TryConfirmPlaceableEdit();
					break;
			}
		}

		private void RotatePlaceable() {
			placeable.Rotate();
		}

		private void StorePlaceable() {
			int rushCost = 0;

			//Special check for constructing buildings
			if (placeable.Building != null && placeable.Building.Model.BuildingState == DataModel.Buildings.BaseBuildingModel.BuildingStates.Constructing) {
				// A positive rush cost shows a popup and stops here, and storing continues from
				// the popup callback. A cost of 0 stores directly.
				rushCost = GetRushConstructingCost(placeable.Building);
				if (rushCost > 0) {
					string dialogHeaderKey = (placeable.Building.Model.BuildingState == DataModel.Buildings.BaseBuildingModel.BuildingStates.Constructing) ? "dialog-finish-constructing-building-storage" : "dialog-finish-upgrading-building-storage";
					UIUtil.ShowRushToContinuePopup(rushCost,
													LocalizationUtils.Get("building-is-busy"),
													LocalizationUtils.Get(dialogHeaderKey),
													"finish-now-value-icon",
													OnSpendToRushConstructionForStorage
												);
					return;
				}
			}

			//Also special check for producing buildings
			if (placeable.Building is ProductionBuilding) {
				ProductionBuilding productionBuilding = placeable.Building as ProductionBuilding;
				if (productionBuilding.Timer != null && Managers.BuildingManager.IsBuildingProducingGoods(productionBuilding)) {
					rushCost = GetRushProductionCost(productionBuilding);
					if (rushCost > 0) {
						UIUtil.ShowRushToContinuePopup(rushCost,
													LocalizationUtils.Get("building-is-busy"),
													LocalizationUtils.Get("dialog-finish-producing-items-storage"),
													"finish-now-value-icon",
													OnSpendToRushProductionForStorage
												);
						return;
					}
				}
			}

			//If the building wasn't constructing or producing, of we don't have enough PC to rush, we can simply continue.
			ConfirmStorePlaceable();
		}

		private void ConfirmStorePlaceable(Placeable overridePlaceable = null) {
			// overridePlaceable is passed after a rushed construction, which yields the placeable
			// to store.
			Placeable placeableToUse = overridePlaceable == null ? placeable : overridePlaceable;
			if (placeableToUse == null) { return; }

			Managers.ShopManager.TrackAShopItemStoredThisSession(Managers.ShopManager.GetShopItemDefByBuildingDefId(placeableToUse.PlaceableModel.BuildingId));
			Managers.AnalyticsManager.TrackEvent(new Analytics.InventoryItemAddTracking(placeableToUse.Building.Model.BuildingDef.Id, 1, "Building Storage", "Store in building storage", string.Empty));

			//stop editing so we avoid any side effect
			placeableToUse.Editing = false;
			//destroy placeable
			Grid parentGrid = placeableToUse.ParentGrid;
			Bounds bounds = placeableToUse.MeshBounds;
			Rect cellBounds = placeableToUse.CellBounds;
            Managers.PlaceableManager.DestroyPlaceable(placeableToUse.Id);
			// re/calculate Grid Graph walkability, shops will always be made non walkable
			parentGrid.GridGraphController.UpdateGridGraphWalkability(cellBounds, bounds);

			Complete();
		}

		private int GetRushProductionCost(BaseBuilding building) {
			if (building is ProductionBuilding) {
				return (building as ProductionBuilding).GetRushProductionCost();
			}

			return 0;
		}

		private int GetRushConstructingCost(BaseBuilding building) {
			// No timer means no cost, so storage proceeds without a prompt.
			if (building.Timer == null) { return 0; }
			return Managers.EconomyManager.GetRushCost("building-construction", building.Timer);
		}

		public void OnSpendToRushProductionForStorage(Kitty.UI.Popup.BasePopup popup) {
			if (UIUtil.PremiumCurrencyAvailable(GetRushProductionCost(placeable.Building))) {
				if ((placeable.Building as ProductionBuilding).TryRushAllGoodsProduction()) {
					//We will sell as well as store, since we can
					(placeable.Building as ProductionBuilding).CollectGoods();
					ConfirmStorePlaceable();
				}
			}
		}

		public void OnSpendToRushConstructionForStorage(Kitty.UI.Popup.BasePopup popup) {
			if (UIUtil.PremiumCurrencyAvailable(GetRushConstructingCost(placeable.Building))) {
				if (Managers.BuildingManager.TryCompleteBuildingConstruction(placeable.Building)) {
					Placeable completedConstructionPlaceable = placeable.Building.FinishConstruction(Complete); //necessary to check if exists

					// A null result makes ConfirmStorePlaceable return without storing.
					ConfirmStorePlaceable(completedConstructionPlaceable);
				}
			}
		}

		private void CancelPlaceableEdit() {
			placeable.CancelEdit();

			if (placeable.Building != null) { placeable.Building.Placed(); }
			if (shopItemDef != null) { GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", shopItemDef.BuildingId); }

			if (placeable.IsNewlyCreated()) {
				// Newly created placeables queue another AddPlaceableAction centred on the same
				// shop item.
				Owner.QueueAction(new AddPlaceableAction(), new PropertyContainer("centerOnShopItemDefId", shopItemDef.Id), false, false);
			}
		}

		private void TryConfirmPlaceableEdit() {
			if (!placeable.IsValid) { return; }

			//Maybe display the purchase dialog
			if (shopItemDef == null || hasPlaceableInStorage) {
				ConfirmPlaceableEdit();
			}
			else {
				int modifiedCoinCost = Managers.ShopManager.GetModifiedCost(shopItemDef.CoinCost, shopItemDef);
				int modifiedPremiumCurrencyCost = Managers.ShopManager.GetModifiedCost(shopItemDef.PremiumCurrencyCost, shopItemDef);

				// Coin cost takes precedence over premium. If TrySpendResources returns false, its
				// callbacks later retry this method or cancel the edit.
				if (modifiedCoinCost > 0) {
					if (!UIUtil.TrySpendResources(modifiedCoinCost, modifiedPremiumCurrencyCost, null,
						UIUtil.MissingResourceIntention.BUY_MISSING, shopItemDef.Category, "Purchase",
						buildingDef.Id, null,
						() => { TryConfirmPlaceableEdit(); }, () => { CancelPlaceableEditAndExitState(); })) { return; }
				}
				else if (modifiedPremiumCurrencyCost > 0) {
					// Premium currency is only checked here. It is consumed in
					// ConfirmPlaceableEdit.
					if (!UIUtil.PremiumCurrencyAvailable(modifiedPremiumCurrencyCost)) {
						CancelPlaceableEditAndExitState();
						return;
					}
					else {
						//We ignore PC spending since they have enough
					}
				}

				ConfirmPlaceableEdit();
			}
		}

		private void ConfirmPlaceableEdit() {
			// if we couldn't apply the data to the placeable, we don't continue
			if (!placeable.ConfirmEdit(stateData)) {
				return;
			}

			// Charging happens only after ConfirmEdit succeeded, so a failed apply costs nothing.
			// At most one currency is consumed, coin first.
			if (shopItemDef != null && !hasPlaceableInStorage) {
				// take resources
				if (shopItemDef != null) {
					Analytics.PurchaseShopItemTracking analyticEvent;

					int modifiedCoinCost = Managers.ShopManager.GetModifiedCost(shopItemDef.CoinCost, shopItemDef);
					int modifiedPremiumCurrencyCost = Managers.ShopManager.GetModifiedCost(shopItemDef.PremiumCurrencyCost, shopItemDef);

					//We can't have both coin and premium
					if (modifiedCoinCost > 0) {
						//Take resource and analytics
						analyticEvent = new Analytics.PurchaseShopItemTracking(placeable.Building.Model.BuildingDef.Id, 1, 
							DataModel.CurrencyType.AnalyticsConsts["soft"], modifiedCoinCost, shopItemDef.Category);
						DataModel.PlayerModel.Instance.CurrencyConsume("soft", modifiedCoinCost, analyticEvent).Apply();
					}
					else if (modifiedPremiumCurrencyCost > 0) {
						analyticEvent = new Analytics.PurchaseShopItemTracking(placeable.Building.Model.BuildingDef.Id, 1,
							DataModel.CurrencyType.AnalyticsConsts["premium"], modifiedPremiumCurrencyCost, shopItemDef.Category);
						DataModel.PlayerModel.Instance.CurrencyConsume("premium", modifiedPremiumCurrencyCost, analyticEvent).Apply();
					}

				}

				//take item from inventory
				Managers.InventoryManager.AddBuildingStorageInventoryItem(placeable.Building.Model.BuildingDef.Id).Apply();
			}


			if (placeable.Building != null) {
				if (hasPlaceableInStorage) {
					// A placeable from storage goes straight to Idling before Placed runs.
					placeable.Building.Model.BuildingState = DataModel.Buildings.BaseBuildingModel.BuildingStates.Idling;
				}
				placeable.Building.Placed();
				if (shopItemDef != null && placeable.Building != null) {
					// A purchase with build time hands over to ManageConstructingBuildingAction
					// and returns without Complete. Otherwise another placement of the same shop
					// item is queued.
					if (!hasPlaceableInStorage && placeable.Building.Model.BuildingDef.BuildTimeRequirement > 0) {
						// beginning the construction starts the associated construction quests by calling Placed above
						stateMachine.ChangeState(new ManageConstructingBuildingAction(), new PropertyContainer("building", placeable.Building));
                        GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_WORLD", placeable.Building.Model.Id);
                        return;
					}
					else {
						if (shopItemDef != null) {
							Owner.QueueAction(new AddPlaceableAction(), new PropertyContainer("centerOnShopItemDefId", shopItemDef.Id), false, false);
						}
					}

					GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_WORLD", placeable.Building.Model.Id);
				}
			}

			Complete();
		}

		private void CancelPlaceableEditAndExitState() {
			if (shopItemDef != null) { GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", shopItemDef.BuildingId); }

			// Routed through the container so OnStateMachineEvent reverts the edit and calls
			// Complete.
			Owner.Container.DispatchEvent("cancel_placeable_edit_event");
		}

		/// <summary>
		/// Same as CancelPlaceableEditAndExitState, with a signature usable as a popup callback.
		/// </summary>
		private void CancelPlaceableEditAndExitStateFromPopup(Kitty.UI.Popup.BasePopup popup = null) {
			if (shopItemDef != null) { GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", shopItemDef.BuildingId); }

			Owner.Container.DispatchEvent("cancel_placeable_edit_event");
		}

	}

}
