/*
 * Drives the feeding menu of an animal production building. EnableMenu binds the building and uses
 * its first producible good, with that good's first ingredient as the feed. Refresh maps the queue
 * onto the slots: the first queued good is in production, the rest are filled, then come unfilled
 * slots up to QueueSize, then locked slots up to MaxQueueSize. Queueing, buying slots and rushing
 * go through ProductionBuildingMenu's static helpers, each with Refresh as its callback. A dragged
 * copy of the feed is tracked until it is released, cancelled, or the menu is disabled or
 * disposed. Releasing it over an active unfilled slot queues the good.
 */
using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.NGUI;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The menu of an animal production building: its feeding slots (one per queue place: the good in production with its
	/// time left, which a click rushes; filled slots waiting; unfilled slots; locked slots with their unlock cost) and the
	/// feed (the ingredient of the building's good), which the player drags onto a slot (or clicks) to queue the good.
	/// It dispatches the same PRODUCTION_MENU_* events as the production menu.
	/// </summary>
	public class AnimalProductionBuildingMenu : BaseBuildingMenu
	{
		[SerializeField, Header("UI Variables for Animal Production")]
		private SGNUIDragDropItem ingredientItem;
		[SerializeField] private UIAsyncTexture ingredientIcon;
		[SerializeField] private TMPro.TextMeshPro ingredientCountLabel;
		[SerializeField] private AnimalProductionBuildingMenuSlot[] slots = new AnimalProductionBuildingMenuSlot[0];

		private ProductionBuilding productionBuilding;
		private string goodId;
		/// <summary>
		/// The copy of the feed being dragged, or null. Only one is tracked at a time.
		/// </summary>
		private SGNUIDragDropItem currentDragItem;

		public SGNUIDragDropItem IngredientItem
		{
			get { return ingredientItem; }
		}

		public ProductionBuilding ProductionBuilding
		{
			get { return productionBuilding; }
		}

		public AnimalProductionBuildingMenuSlot[] Slots
		{
			get { return slots; }
		}

		public override void Init()
		{
			base.Init();
			if (ingredientItem != null)
			{
				ingredientItem.DragDropStartedEvent += OnIngredientDragStarted;
			}
			foreach (AnimalProductionBuildingMenuSlot slot in slots)
			{
				slot.Rushed += OnSlotRushed;
			}
			gameObject.SetActive(false);
		}

		public override void Dispose()
		{
			// Cancelling first removes the release handler and the copy before the events are
			// unhooked.
			CancelDrag();
			if (ingredientItem != null)
			{
				ingredientItem.DragDropStartedEvent -= OnIngredientDragStarted;
			}
			foreach (AnimalProductionBuildingMenuSlot slot in slots)
			{
				slot.Rushed -= OnSlotRushed;
			}
			productionBuilding = null;
			base.Dispose();
		}

		public void EnableMenu(ProductionBuilding building, Transform placeableTransform)
		{
			base.EnableMenu(building, placeableTransform);
			productionBuilding = building;
			List<string> goods = building.Model.ProducableGoodsIds;
			// Only the first producible good is used. A building with none leaves goodId null, so
			// TryQueueGood returns Error and Refresh shows neither a reward nor a count.
			goodId = goods.Count > 0 ? goods[0] : null;

			string feedId = null;
			GoodsDef goodsDef = goodId != null ? GoodsManager.GetGoodsDef(goodId) : null;
			if (goodsDef != null)
			{
				// The feed is the first key in IngredientsRequirement. With several ingredients,
				// their enumeration order decides which one it is.
				foreach (string ingredient in goodsDef.IngredientsRequirement.Keys)
				{
					feedId = ingredient;
					break;
				}
			}
			if (ingredientIcon != null)
			{
				ingredientIcon.SetTextureAssetId(feedId != null ? ItemManager.GetIconAssetKey(feedId) : null);
			}
			if (ingredientItem != null)
			{
				// The drag source is named after the good and copied on drag, so the original
				// stays in place while a copy moves.
				ingredientItem.name = goodId ?? string.Empty;
				ingredientItem.cloneOnDrag = true;
			}
			Refresh();
			GlobalEventDispatcher.DispatchEvent(ProductionBuildingMenu.QUEUE_INITIALIZED_EVENT, this);
		}

		/// <summary>Ends a drag of the feed without queueing anything.</summary>
		public void CancelDrag()
		{
			if (currentDragItem != null)
			{
				// The field is cleared and the handler removed before the copy is destroyed, so
				// the destroyed copy cannot raise a release back into this menu.
				SGNUIDragDropItem dragged = currentDragItem;
				currentDragItem = null;
				dragged.DragDropReleasedEvent -= OnIngredientDragReleased;
				UnityEngine.Object.Destroy(dragged.gameObject);
			}
		}

		public ProductionBuilding.QueueResults TryQueueGood()
		{
			if (productionBuilding == null || string.IsNullOrEmpty(goodId))
			{
				// Without a building or a good, Error is returned and the queue helper is never
				// called.
				return ProductionBuilding.QueueResults.Error;
			}
			return ProductionBuildingMenu.QueueGood(productionBuilding, goodId, this, Refresh);
		}

		public void OnIngredientClicked()
		{
			TryQueueGood();
		}

		/// <summary>Buys the next locked slot (as the production menu does).</summary>
		public void OnBuySlotButtonClicked()
		{
			ProductionBuildingMenu.BuySlot(productionBuilding, Refresh);
		}

		protected override void OnMenuDisabled()
		{
			base.OnMenuDisabled();
			CancelDrag();
			productionBuilding = null;
			gameObject.SetActive(false);
		}

		private void Update()
		{
			// Only slot 0 counts down, and only while it shows the in-production state. All other
			// slot states change only in Refresh.
			if (productionBuilding != null && slots.Length > 0 && slots[0].CurrentState == AnimalProductionBuildingMenuSlot.UI_STATE_IN_PRODUCTION)
			{
				slots[0].TimeRemaining = TimeSpan.FromSeconds(productionBuilding.ActiveGoodSecondsToCompletion);
			}
		}

		private void OnIngredientDragStarted(GameObject dragged)
		{
			// Any copy still tracked is dropped before the new one is taken.
			CancelDrag();
			currentDragItem = dragged.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropReleasedEvent += OnIngredientDragReleased;
			GlobalEventDispatcher.DispatchEvent(ProductionBuildingMenu.DRAG_BEGIN_EVENT, this);
		}

		private void OnIngredientDragReleased(GameObject surface)
		{
			// The position is read before CancelDrag destroys the copy. Without a copy,
			// Vector3.zero is tested instead.
			Vector3 point = currentDragItem != null ? currentDragItem.transform.position : Vector3.zero;
			CancelDrag();
			foreach (AnimalProductionBuildingMenuSlot slot in slots)
			{
				// Only an active, unfilled slot accepts the drop. Which one is hit does not
				// matter, because TryQueueGood queues a single good and the loop stops at the
				// first hit. A drop anywhere else just discards the copy.
				if (slot.gameObject.activeInHierarchy && slot.CurrentState == AnimalProductionBuildingMenuSlot.UI_STATE_UNFILLED && slot.ContainsPoint(point))
				{
					TryQueueGood();
					return;
				}
			}
		}

		private void OnSlotRushed(object sender, EventArgs e)
		{
			// A rush on any slot goes through RushAll.
			ProductionBuildingMenu.RushAll(productionBuilding, Refresh);
		}

		private void Refresh()
		{
			if (productionBuilding == null)
			{
				return;
			}
			ProductionBuildingModel model = productionBuilding.Model;
			int queued = model.QueuedGoodIds.Count;
			GoodsDef goodsDef = goodId != null ? GoodsManager.GetGoodsDef(goodId) : null;
			// For example, with MaxQueueSize 4, QueueSize 3 and one queued good: slot 0 is in
			// production, slots 1 and 2 are unfilled, and slot 3 is locked with the unlock costs
			// for index 3. Slots from 4 on are hidden, though they still receive the locked state.
			for (int i = 0; i < slots.Length; i++)
			{
				AnimalProductionBuildingMenuSlot slot = slots[i];
				slot.gameObject.SetActive(i < model.MaxQueueSize);
				if (i < queued)
				{
					slot.SetState(i == 0 ? AnimalProductionBuildingMenuSlot.UI_STATE_IN_PRODUCTION : AnimalProductionBuildingMenuSlot.UI_STATE_FILLED);
					if (goodsDef != null)
					{
						slot.RewardQuantity = goodsDef.ProducedItemsGranted;
					}
					// Only the producing slot gets its time left and rush cost.
					if (i == 0)
					{
						slot.TimeRemaining = TimeSpan.FromSeconds(productionBuilding.ActiveGoodSecondsToCompletion);
						slot.RushCost = productionBuilding.GetRushProductionCost();
					}
				}
				else if (i < model.QueueSize)
				{
					slot.SetState(AnimalProductionBuildingMenuSlot.UI_STATE_UNFILLED);
				}
				else
				{
					slot.SetState(AnimalProductionBuildingMenuSlot.UI_STATE_LOCKED);
					slot.SetUnlockData(BuildingManager.GetNextSlotUnlockSoftCurrencyAmount(model.BuildingDefId, i), BuildingManager.GetNextSlotUnlockPremiumCurrencyAmount(model.BuildingDefId, i));
				}
			}
			if (ingredientCountLabel != null && goodsDef != null)
			{
				// Shows the inventory count of the first ingredient, the same feed that EnableMenu
				// picks.
				foreach (KeyValuePair<string, long> ingredient in goodsDef.IngredientsRequirement)
				{
					ingredientCountLabel.text = InventoryManager.InventoryItemCount(ingredient.Key).ToString();
					break;
				}
			}
		}
	}
}
