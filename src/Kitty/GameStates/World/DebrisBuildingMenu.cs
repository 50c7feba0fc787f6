/*
 * Backs the clearer menu of a debris building. EnableMenu activates it, resolves the clearer id
 * from the building def, and shows the clearer's icon and owned count. A click, or a drag released
 * over the debris, leads to TryClearDebris: it spends one clearer and runs the destroy callback,
 * or goes through the buy flow and retries. Each drag creates a clone, and DestroyDragItem removes
 * it and its release handler on a new drag, on release, on disable and on dispose.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.NGUI;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The menu of a piece of debris that needs a clearer item (an axe, a shovel ...): the clearer's icon and how many the
	/// player has. Dragging the clearer onto the debris (or clicking it) uses one and clears the debris (the destroy
	/// callback); without one the player is offered to buy it first.
	/// </summary>
	public class DebrisBuildingMenu : BaseBuildingMenu
	{
		[SerializeField, Header("UI Variables for Debris")]
		private SGNUIDragDropItem clearerItem;
		[SerializeField] private UIAsyncTexture clearerIcon;
		[SerializeField] private TMPro.TextMeshPro clearerCountLabel;

		private DebrisBuilding debrisBuilding;
		private string clearerId;
		private Action destroyDebrisCallback;
		/// <summary>
		/// The clone made by cloneOnDrag for the drag in progress; at most one exists at a time.
		/// </summary>
		private SGNUIDragDropItem currentDragItem;

		public SGNUIDragDropItem ClearerItem
		{
			get { return clearerItem; }
		}

		public string ClearerId
		{
			get { return clearerId; }
		}

		public override void Init()
		{
			base.Init();
			if (clearerItem != null)
			{
				// Dragging moves a copy, so the menu's own item stays in place.
				clearerItem.cloneOnDrag = true;
				clearerItem.DragDropStartedEvent += OnClearerDragStarted;
			}
			// The menu starts hidden; EnableMenu shows it.
			gameObject.SetActive(false);
		}

		public override void Dispose()
		{
			DestroyDragItem();
			if (clearerItem != null)
			{
				clearerItem.DragDropStartedEvent -= OnClearerDragStarted;
			}
			debrisBuilding = null;
			destroyDebrisCallback = null;
			base.Dispose();
		}

		public void EnableMenu(DebrisBuilding building, Transform placeableTransform, Action destroyDebrisCallback)
		{
			gameObject.SetActive(true);
			base.EnableMenu(building, placeableTransform);
			debrisBuilding = building;
			this.destroyDebrisCallback = destroyDebrisCallback;
			// When no clearer def is found, the raw DebrisClearerId is used for the icon and the
			// count.
			DebrisClearerDef clearerDef = BuildingManager.GetDebrisClearerDef(building.Model.BuildingDef.DebrisClearerId);
			clearerId = clearerDef != null ? clearerDef.Id : building.Model.BuildingDef.DebrisClearerId;
			if (clearerIcon != null)
			{
				clearerIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(clearerId));
			}
			Refresh();
		}

		/// <summary>Uses one clearer on the debris; without one, offers to buy it and uses it after.</summary>
		public void TryClearDebris()
		{
			if (debrisBuilding == null || string.IsNullOrEmpty(clearerId))
			{
				return;
			}
			// Example: with 2 owned, one is removed, the label refreshes to 1 and the destroy
			// callback runs.
			if (InventoryManager.InventoryItemCount(clearerId) > 0)
			{
				InventoryManager.RemoveDebrisClearerItem(clearerId, 1, debrisBuilding.Model.BuildingDef);
				Refresh();
				Action callback = destroyDebrisCallback;
				if (callback != null)
				{
					callback();
				}
				return;
			}
			// Offers the missing clearer for purchase. The success callback retries only while the
			// menu is still bound and the item is now owned, so a purchase that grants nothing
			// does not recurse.
			UIUtil.TrySpendResources(0, 0, new Dictionary<string, long> { { clearerId, 1 } }, UIUtil.MissingResourceIntention.BUY_MISSING,
				debrisBuilding.Model.BuildingDef.BuildingType, "Missing resource", what: debrisBuilding.Model.BuildingDef.Id, itemId: clearerId,
				successCallback: () =>
				{
					if (debrisBuilding != null && InventoryManager.InventoryItemCount(clearerId) > 0)
					{
						TryClearDebris();
					}
				});
		}

		public void OnClearerClicked()
		{
			TryClearDebris();
		}

		protected override void OnMenuDisabled()
		{
			base.OnMenuDisabled();
			DestroyDragItem();
			debrisBuilding = null;
			destroyDebrisCallback = null;
			gameObject.SetActive(false);
		}

		private void OnClearerDragStarted(GameObject dragged)
		{
			DestroyDragItem();
			// The dragged object is the clone, and its release is what triggers clearing.
			currentDragItem = dragged.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropReleasedEvent += OnClearerDragReleased;
		}

		private void OnClearerDragReleased(GameObject surface)
		{
			DestroyDragItem();
			// Clears only when the touch is released over the debris itself; a release anywhere
			// else just drops the clone.
			if (debrisBuilding != null && ProductionBuildingMenu.IsTouchOver(debrisBuilding.transform))
			{
				TryClearDebris();
			}
		}

		private void DestroyDragItem()
		{
			if (currentDragItem != null)
			{
				currentDragItem.DragDropReleasedEvent -= OnClearerDragReleased;
				UnityEngine.Object.Destroy(currentDragItem.gameObject);
				currentDragItem = null;
			}
		}

		private void Refresh()
		{
			if (clearerCountLabel != null && !string.IsNullOrEmpty(clearerId))
			{
				clearerCountLabel.text = InventoryManager.InventoryItemCount(clearerId).ToString();
			}
		}
	}
}
