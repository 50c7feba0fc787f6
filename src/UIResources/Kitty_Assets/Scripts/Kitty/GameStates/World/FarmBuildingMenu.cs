/*
 * Drives the farm building's pop-up menu in one of three modes chosen by Init: planting shows a
 * ribbon of draggable goods, harvesting shows a draggable harvest tool, and rushing hides the farm
 * container. Init must run before the other members, because it stores the building and finds the
 * panel that holds the goods grid. Drag starts are forwarded to HarvestableItemDraggedEvent or
 * HarvestToolDraggedEvent, and a goods drag also opens a tooltip. Hide and Dispose unhook the
 * tool, destroy the current dragged clone and release the building circle and the bonus button.
 */
using Core;
using gs;
using Kitty;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.NGUI;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.GameStates.World {
	public class FarmBuildingMenu : MonoBehaviour {

		public const string ASSET_ID = "FarmBuildingUI";

		public const string STATE_PLANTING = "Planting";
		public const string STATE_HARVESTING = "Harvesting";
		public const string STATE_RUSHING = "Rushing";

		/// <summary>
		/// Banner sizes are indexed by goods count minus one, so three or more goods share the last
		/// state.
		/// </summary>
		public static readonly string[] BANNER_UI_STATES = new string[] { "OneItem", "TwoItems", "ThreePlus" };

		#region UI Variables
		[Header("UI Variables")]

		[SerializeField]
		private UIGrid harvestableItemsGrid;
		[SerializeField]
		private UIStateController uiStateController;
		[SerializeField]
		private GameObject farmContainerGO;
		[SerializeField]
		private SGNUIDragDropItem harvestTool;
		#endregion

		#region Private Variables
		private UIPanel harvestableItemsPanel;

		private FarmBuilding building;

		/// <summary>
		/// Filled by InitHarvestableGoods from the grid's children in order; it stays null outside
		/// planting mode, which GetMenuGoodItem checks for.
		/// </summary>
		private FarmBuildingMenuGoodItem[] harvestableGoodsItems;

		/// <summary>
		/// Clone made by the latest goods drag; Dispose destroys it.
		/// </summary>
		private GameObject currentHarvestableDragGO;
		#endregion

		/// <summary>
		/// Raised when a drag starts, before the menu renames the clone and shows its tooltip.
		/// </summary>
		public System.Action<FarmBuildingMenuGoodItem> HarvestableItemDraggedEvent;
		public System.Action<SGNUIDragDropItem> HarvestToolDraggedEvent;

		[SerializeField]
		private MenuTransition menuTransition;

		[SerializeField]
		protected SelectedBuildingCircle selectedBuildingCircle;

		[SerializeField]
		private UIContentSizeFitter contentSizeFitter;

		[SerializeField]
		[Tooltip("The state controller that sets the size of the banner")]
		private UIStateController bannerUIController;

		[SerializeField]
		protected TMPro.TextMeshPro buildingNameAndTierLabel;

		[SerializeField]
		private BuildingBonusButton buildingBonusButton;

		#region Properties
		public UIPanel HarvestableItemsPanel {
			get { return harvestableItemsPanel; }
		}

		public SGNUIDragDropItem HarvestTool {
			get { return harvestTool; }
		}
		#endregion

		public void Init (FarmBuilding building, string menuState) {
			this.building = building;

			// Finds the first UIPanel on the grid or above it.
			harvestableItemsPanel = NGUITools.FindInParents<UIPanel> (harvestableItemsGrid.gameObject);

			// Adds a MenuTransition when none is assigned, so Hide always has one to play.
			if(menuTransition == null) {
				menuTransition = base.gameObject.AddMissingComponent<MenuTransition> ();
			}
			menuTransition.TransitionIn (null);

			uiStateController.ChangeState (menuState);
			// Starts from the smallest banner; planting mode resizes it after the goods are
			// counted.
			bannerUIController.ChangeState (BANNER_UI_STATES[0]);

			if (menuState == STATE_PLANTING) {
				// Allocates eight slots, which InitHarvestableGoods fills from the grid's children
				// in order.
				harvestableGoodsItems = new FarmBuildingMenuGoodItem[8];
				InitHarvestableGoods ();
			} else if (menuState == STATE_HARVESTING) {
				InitHarvestTool ();
			} else if (menuState == STATE_RUSHING) {
				SetFarmContainerActive (false);
			}

            if (selectedBuildingCircle != null) {
                selectedBuildingCircle.Building = building;
            }

			if (buildingNameAndTierLabel != null) {
				buildingNameAndTierLabel.gameObject.SetActive (true);
				BuildingDef buildingDef = BuildingManager.GetBuildingDef (building.Model.BuildingDefId);
				buildingNameAndTierLabel.text = LocalizationUtils.Get (buildingDef.DisplayNameId, null);
			}

			if (buildingBonusButton != null) {
				buildingBonusButton.Init (building.Id);
			}
        }

        public void Hide (Action onComplete) {
			// Dispose runs before the outro, so dragging stops and handlers are removed while the
			// menu animates out. Without a transition, onComplete runs at once.
			Dispose ();
			if (menuTransition != null) {
				menuTransition.TransitionOut (onComplete);
			} else {
				if (onComplete != null) {
					onComplete ();
				}
			}
		}

		public void Dispose () {
			if (harvestTool != null) {
				harvestTool.DragDropStartedEvent -= OnHarvestToolDragStarted;
				// The handler is removed first, then any drag in progress is ended and the tool is
				// disabled and hidden.
				harvestTool.StopDragging (harvestTool.gameObject);
				harvestTool.interactable = false;
				harvestTool.gameObject.SetActive (false);
			}
			if (currentHarvestableDragGO != null) {
				UnityEngine.Object.Destroy (currentHarvestableDragGO);
				currentHarvestableDragGO = null;
			}
            if (selectedBuildingCircle != null) {
                selectedBuildingCircle.Building = null;
            }
			if (buildingBonusButton != null) {
				buildingBonusButton.Dispose ();
			}
        }

		private void InitHarvestableGoods () {
			int index = 0;
			// Each grid child must carry FarmBuildingMenuGoodItem, TooltipReceiver and
			// SGNUIDragDropItem components. Each slot starts hidden, with drag and tooltip
			// handlers attached.
			foreach (Transform child in harvestableItemsGrid.transform) {
				FarmBuildingMenuGoodItem goodItem = child.GetComponent<FarmBuildingMenuGoodItem> ();
				goodItem.DragDropItem.DragDropStartedEvent += OnHarvestableItemDragStarted;
				goodItem.gameObject.SetActive (false);

				harvestableGoodsItems[index] = goodItem;

				var tooltipReceiver = goodItem.GetComponent<Kitty.UI.Tooltips.TooltipReceiver> ();
				tooltipReceiver.Init ();
				tooltipReceiver.ShowTooltipEvent += ShowHarvestableToolTip;

				SGNUIDragDropItem dragDropItem = child.GetComponent<SGNUIDragDropItem> ();
				// Dragging a slot drags a clone of it, which OnHarvestableItemDragStarted renames
				// back to the original's name.
				dragDropItem.cloneOnDrag = true;

				index++;
			}

			// Load in all the goods iconIDs, then enable/disable the hand goods ribbon items
			List<string> iconIds = new List<string> ();
			List<GoodsDef> goodsDefs = new List<GoodsDef> ();
			FarmBuildingModel model = building.Model as FarmBuildingModel;
			// Ids without a known GoodsDef are skipped, so goodsDefs and iconIds stay aligned with
			// each other but may be shorter than HarvestableGoodsIds.
			for (int i = 0; i < model.HarvestableGoodsIds.Count; i++) {
				GoodsDef goodsDef = GoodsManager.GetGoodsDef (model.HarvestableGoodsIds[i]);

				if (goodsDef == null) {
					continue;
				}

				goodsDefs.Add (goodsDef);

				iconIds.Add (goodsDef.IconAssetId);
			}

			int maxActiveGoodIndex = -1;
			for (int i = 0; i < harvestableGoodsItems.Length; i++) {
				harvestableGoodsItems[i].gameObject.SetActive (false);
				harvestableGoodsItems[i].enabled = false;

				// Slots past the known goods stay hidden.
				if (i >= iconIds.Count) {
					continue;
				}

				// A good is active once the player's level reaches its required account level.
				bool enableRibbonItem = (goodsDefs[i].RequiredAccountLevel <= PlayerModel.Instance.Level);

				// maxActiveGoodIndex tracks the last active slot. With required levels [1, 1, 5,
				// 6] at player level 3, slots 0 and 1 are active, slot 2 shows Locked and slot 3
				// is hidden. A locked slot 0 still shows Locked, since the index starts at -1.
				if (enableRibbonItem) {
					harvestableGoodsItems[i].Init (goodsDefs[i].Id, "Active");
					maxActiveGoodIndex = i;

					harvestableGoodsItems[i].gameObject.SetActive (true);
					harvestableGoodsItems[i].enabled = true;
					harvestableGoodsItems[i].DragDropItem.interactable = true;
					harvestableGoodsItems[i].DragDropItem.scaleUpOnTouch = true;
					harvestableGoodsItems[i].AsyncTexture.TextureAssetId = iconIds[i];
				} else {
					// Only show the LOCKED state when the next good out is going to be locked
					// eg. show 3 goods, 4th good is locked, 5+ goods are gone
					if (i - 1 == maxActiveGoodIndex) {
						harvestableGoodsItems[i].Init (goodsDefs[i].Id, "Locked");

						harvestableGoodsItems[i].gameObject.SetActive (true);
						harvestableGoodsItems[i].enabled = false;
						harvestableGoodsItems[i].DragDropItem.interactable = false;
						harvestableGoodsItems[i].DragDropItem.scaleUpOnTouch = false;
						harvestableGoodsItems[i].AsyncTexture.TextureAssetId = iconIds[i];
					} else {
						harvestableGoodsItems[i].gameObject.SetActive (false);
					}
				}

			}

			// Set the banner state to the right number of visible goods
			bannerUIController.ChangeState (BANNER_UI_STATES[Mathf.Clamp (model.HarvestableGoodsIds.Count - 1, 0, BANNER_UI_STATES.Length - 1)]);

            // The banner set above uses the full HarvestableGoodsIds count clamped to 0..2, e.g. 1
            // good gives OneItem, 5 give ThreePlus and 0 also gives OneItem. The grid is then laid
            // out again and the content fitter resized for the visible slots.
            harvestableItemsGrid.Reposition ();
			contentSizeFitter.Update ();
		}

		private void InitHarvestTool () {
			// The handler added here is removed in Dispose.
			harvestTool.DragDropStartedEvent += OnHarvestToolDragStarted;
			harvestTool.interactable = true;
			harvestTool.gameObject.SetActive (true);
		}

		private void OnHarvestableItemDragStarted (GameObject dragDropObject) {
			if (HarvestableItemDraggedEvent != null) {
				HarvestableItemDraggedEvent (dragDropObject.GetComponent<FarmBuildingMenuGoodItem> ());
			}
			// Stripping the "(Clone)" suffix lets GetHarvestableGoodArrayIndex, which matches by
			// name, find the original slot for the tooltip.
			dragDropObject.name = dragDropObject.name.Replace ("(Clone)", string.Empty);
			currentHarvestableDragGO = dragDropObject;

			ShowHarvestableToolTip (dragDropObject);
		}

		private void OnHarvestToolDragStarted (GameObject dragDropObject) {
			if (HarvestToolDraggedEvent != null) {
				HarvestToolDraggedEvent (harvestTool);
			}
		}

		private void ShowHarvestableToolTip (GameObject tooltipTarget) {
			// Maps the target back to its slot by name, then takes the good id at that same index.
			int goodArrayIndex = GetHarvestableGoodArrayIndex (tooltipTarget);
			string goodId = (building.Model as FarmBuildingModel).HarvestableGoodsIds[goodArrayIndex];
			GoodsDef goodsDef = GoodsManager.GetGoodsDef (goodId);

			PropertyContainer args = new PropertyContainer ();
			args.Add ("good_id", goodId);

			// A locked good gets a header and body tooltip on the right, with the required level
			// placed into the body text; an unlocked good gets the harvestable tooltip on the
			// left.
			if (goodsDef.RequiredAccountLevel > PlayerModel.Instance.Level) {
				var locReplacements = new Dictionary<string, string> () {
						{ "{ACCOUNT_LEVEL}", LocalizationUtils.Get (goodsDef.RequiredAccountLevel.ToString (), null) }
				};
				args.Add ("header_loc_id", goodsDef.DisplayNameId);
				args.Add ("body_loc_id", "dialog-building-must-be-level");
				args.Add ("body_loc_replacements", locReplacements);
				TooltipManager.ShowTooltip (TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.RIGHT, tooltipTarget.transform, args);
			} else {
				TooltipManager.ShowTooltip (TooltipManager.TooltipType.HARVESTABLE, TooltipManager.TooltipShowSide.LEFT, tooltipTarget.transform, args);
			}
		}

		public void WhitelistMenuItem (FarmBuildingMenuGoodItem whitelistItem) {
			// Locks every slot except the given one; the slots exist only after a planting-mode
			// Init.
			foreach (FarmBuildingMenuGoodItem item in harvestableGoodsItems) {
				if (item != whitelistItem) {
					item.Lock ();
				}
			}
		}

		private int GetHarvestableGoodArrayIndex (GameObject goodGO) {
			for (int i = 0; i < harvestableGoodsItems.Length; i++) {
				if (harvestableGoodsItems[i].gameObject.name == goodGO.name) {
					return i;
				}
			}
			return 0; // If it wasn't found, return the default index. This shouldn't ever really happen.
		}

		public FarmBuildingMenuGoodItem GetMenuGoodItem (string goodId) {
			if (harvestableGoodsItems == null) {
				return null;
			}

			// Returns the first slot whose GoodId matches, or null when none matches.
			for (int i = 0; i < harvestableGoodsItems.Length; i++) {
				if (harvestableGoodsItems[i].GoodId == goodId) {
					return harvestableGoodsItems[i];
				}
			}
			return null;
		}

		public void SetFarmContainerActive (bool value) {
			// Rushing mode hides this container during Init.
			farmContainerGO.SetActive (value);
		}
	}
}
