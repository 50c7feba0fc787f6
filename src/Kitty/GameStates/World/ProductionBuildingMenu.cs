using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.NGUI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The menu of a production building: the goods it can make (locked until the player's level allows them, marked when
	/// ingredients are missing), the queue (queued / queue size) and the time left on the good in production, and a rush
	/// button that finishes all queued goods for premium currency. Dragging a good onto the building, or clicking it,
	/// queues it: PRODUCTION_MENU_QUEUE_SUCCESS or PRODUCTION_MENU_QUEUE_FAILURE (with the result) is dispatched, and
	/// missing ingredients can be bought through. PRODUCTION_MENU_QUEUE_INITIALIZED is dispatched when the menu opens,
	/// PRODUCTION_MENU_DRAG_BEGIN when a good is picked up. The buy slot button adds a place to the queue (up to the
	/// building's total slots) for the next slot's cost: its coins, or its premium currency when it has no coin price.
	/// </summary>
	public class ProductionBuildingMenu : BaseBuildingMenu
	{
		public const string QUEUE_INITIALIZED_EVENT = "PRODUCTION_MENU_QUEUE_INITIALIZED";
		public const string QUEUE_SUCCESS_EVENT = "PRODUCTION_MENU_QUEUE_SUCCESS";
		public const string QUEUE_FAILURE_EVENT = "PRODUCTION_MENU_QUEUE_FAILURE";
		public const string DRAG_BEGIN_EVENT = "PRODUCTION_MENU_DRAG_BEGIN";

		[SerializeField, Header("UI Variables for Production")]
		private UIGrid goodsGrid;
		[SerializeField] private ProductionBuildingMenuGoodItem goodItemTemplate;
		[SerializeField] private TMPro.TextMeshPro queueLabel;
		[SerializeField] private TMPro.TextMeshPro timerLabel;
		[SerializeField] private TMPro.TextMeshPro rushCostLabel;
		[SerializeField] private GameObject rushContainer;
		[SerializeField] private GameObject buySlotContainer;
		[SerializeField] private TMPro.TextMeshPro slotCostLabel;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ProductionBuildingMenu>();

		private ProductionBuilding productionBuilding;
		private readonly List<ProductionBuildingMenuGoodItem> goodItems = new List<ProductionBuildingMenuGoodItem>();
		private SGNUIDragDropItem currentDragItem;

		public ProductionBuilding ProductionBuilding
		{
			get { return productionBuilding; }
		}

		public override void Init()
		{
			base.Init();
			if (goodItemTemplate != null)
			{
				goodItemTemplate.gameObject.SetActive(false);
			}
			gameObject.SetActive(false);
		}

		public override void Dispose()
		{
			ClearGoodItems();
			productionBuilding = null;
			base.Dispose();
		}

		public void EnableMenu(ProductionBuilding building, Transform placeableTransform)
		{
			base.EnableMenu(building, placeableTransform);
			productionBuilding = building;
			BuildGoodItems();
			Refresh();
			GlobalEventDispatcher.DispatchEvent(QUEUE_INITIALIZED_EVENT, this);
		}

		public ProductionBuildingMenuGoodItem[] GetGoodItems()
		{
			return goodItems.ToArray();
		}

		public ProductionBuildingMenuGoodItem GetGoodItem(string goodId)
		{
			return goodItems.Find(item => item.GoodId == goodId);
		}

		/// <summary>Queues the good in the building, buying missing ingredients through when the player agrees.</summary>
		public ProductionBuilding.QueueResults TryQueueGood(string goodId)
		{
			if (productionBuilding == null)
			{
				return ProductionBuilding.QueueResults.Error;
			}
			return QueueGood(productionBuilding, goodId, this, Refresh);
		}

		public void OnRushButtonClicked()
		{
			RushAll(productionBuilding, Refresh);
		}

		public void OnBuySlotButtonClicked()
		{
			BuySlot(productionBuilding, Refresh);
		}

		public void OnGoodItemClicked(ProductionBuildingMenuGoodItem item)
		{
			if (item != null && !item.Locked)
			{
				TryQueueGood(item.GoodId);
			}
		}

		protected override void OnMenuDisabled()
		{
			base.OnMenuDisabled();
			ClearGoodItems();
			productionBuilding = null;
			gameObject.SetActive(false);
		}

		private void Update()
		{
			if (productionBuilding != null)
			{
				RefreshTimer();
			}
		}

		private void BuildGoodItems()
		{
			ClearGoodItems();
			if (goodItemTemplate == null || goodsGrid == null)
			{
				return;
			}
			foreach (string goodId in productionBuilding.Model.ProducableGoodsIds)
			{
				GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);
				if (goodsDef == null)
				{
					logger.Warn("Unknown good {0} in building {1}", goodId, productionBuilding.Model.Id);
					continue;
				}
				ProductionBuildingMenuGoodItem item = UnityEngine.Object.Instantiate<GameObject>(goodItemTemplate.gameObject).GetComponent<ProductionBuildingMenuGoodItem>();
				item.transform.SetParent(goodsGrid.transform, false);
				item.gameObject.SetActive(true);
				item.Init(goodsDef, productionBuilding.GetModifiedGoodsBuildTime(goodsDef), GetItemState(goodsDef));
				if (item.DragDropItem != null)
				{
					item.DragDropItem.cloneOnDrag = true;
					item.DragDropItem.DragDropStartedEvent += OnGoodDragStarted;
				}
				item.ClickedEvent += OnGoodItemClicked;
				goodItems.Add(item);
			}
			goodsGrid.Reposition();
		}

		private void ClearGoodItems()
		{
			DestroyDragItem();
			foreach (ProductionBuildingMenuGoodItem item in goodItems)
			{
				if (item != null)
				{
					item.Dispose();
					UnityEngine.Object.Destroy(item.gameObject);
				}
			}
			goodItems.Clear();
		}

		private static string GetItemState(GoodsDef goodsDef)
		{
			if (goodsDef.RequiredAccountLevel > PlayerModel.Instance.Level)
			{
				return ProductionBuildingMenuGoodItem.STATE_LOCKED;
			}
			return GoodsManager.GoodMeetsIngredientRequirements(goodsDef.Id) ? ProductionBuildingMenuGoodItem.STATE_AVAILABLE : ProductionBuildingMenuGoodItem.STATE_MISSING_INGREDIENTS;
		}

		private void OnGoodDragStarted(GameObject dragged)
		{
			DestroyDragItem();
			currentDragItem = dragged.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropReleasedEvent += OnGoodDragReleased;
			GlobalEventDispatcher.DispatchEvent(DRAG_BEGIN_EVENT, this);
		}

		private void OnGoodDragReleased(GameObject surface)
		{
			string goodId = currentDragItem != null ? currentDragItem.name : null;
			DestroyDragItem();
			if (productionBuilding != null && !string.IsNullOrEmpty(goodId) && IsTouchOver(productionBuilding.transform))
			{
				TryQueueGood(goodId);
			}
		}

		private void DestroyDragItem()
		{
			if (currentDragItem != null)
			{
				currentDragItem.DragDropReleasedEvent -= OnGoodDragReleased;
				UnityEngine.Object.Destroy(currentDragItem.gameObject);
				currentDragItem = null;
			}
		}

		private void Refresh()
		{
			if (productionBuilding == null)
			{
				return;
			}
			foreach (ProductionBuildingMenuGoodItem item in goodItems)
			{
				item.SetState(GetItemState(item.GoodsDef));
			}
			if (queueLabel != null)
			{
				queueLabel.text = string.Format("{0}/{1}", productionBuilding.Model.QueuedGoodIds.Count, productionBuilding.Model.QueueSize);
			}
			ProductionBuildingModel model = productionBuilding.Model;
			bool slotForSale = model.QueueSize < model.MaxQueueSize;
			if (buySlotContainer != null)
			{
				buySlotContainer.SetActive(slotForSale);
			}
			if (slotCostLabel != null)
			{
				slotCostLabel.text = !slotForSale ? string.Empty
					: (model.SlotUnlockSoftCurrencyAmount > 0 ? model.SlotUnlockSoftCurrencyAmount : model.SlotUnlockPremiumCurrencyAmount).ToString();
			}
			RefreshTimer();
		}

		private void RefreshTimer()
		{
			bool producing = productionBuilding.Model.QueuedGoodIds.Count > 0;
			if (timerLabel != null)
			{
				timerLabel.text = producing ? LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.FromSeconds(productionBuilding.ActiveGoodSecondsToCompletion)) : string.Empty;
			}
			if (rushContainer != null)
			{
				rushContainer.SetActive(producing);
			}
			if (rushCostLabel != null && producing)
			{
				rushCostLabel.text = productionBuilding.GetRushProductionCost().ToString();
			}
		}

		/// <summary>Whether the current touch is over the object (its colliders, seen by the active world camera).</summary>
		internal static bool IsTouchOver(Transform target)
		{
			BaseCamera activeCamera = CameraManager.ActiveCamera;
			if (activeCamera == null || activeCamera.Camera == null)
			{
				return false;
			}
			Ray ray = activeCamera.Camera.ScreenPointToRay(UICamera.lastEventPosition);
			foreach (RaycastHit hit in Physics.RaycastAll(ray))
			{
				if (hit.transform == target || hit.transform.IsChildOf(target))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Queues a good in a production building for a menu; on missing ingredients offers to buy them and queues after.</summary>
		internal static ProductionBuilding.QueueResults QueueGood(ProductionBuilding building, string goodId, BaseBuildingMenu menu, Action refresh)
		{
			ProductionBuilding.QueueResults result = building.QueueGood(goodId);
			if (result == ProductionBuilding.QueueResults.Success)
			{
				AudioManager.PlayAudio("sfx_production_queue");
				GlobalEventDispatcher.DispatchEvent(QUEUE_SUCCESS_EVENT, menu);
			}
			else
			{
				logger.Info("Could not queue {0} in {1}: {2}", goodId, building.Model.Id, result);
				GlobalEventDispatcher.DispatchEvent(QUEUE_FAILURE_EVENT, result);
				if (result == ProductionBuilding.QueueResults.MissingIngredients)
				{
					Dictionary<string, long> missing = new Dictionary<string, long>();
					foreach (KeyValuePair<string, long> ingredient in GoodsManager.GetMissingIngredientsRequirements(goodId))
					{
						missing[ingredient.Key] = ingredient.Value;
					}
					UIUtil.TrySpendResources(0, 0, missing, UIUtil.MissingResourceIntention.BUY_MISSING, building.Model.BuildingDef.BuildingType, "Missing resource",
						what: building.Model.BuildingDef.Id, itemId: goodId, successCallback: () =>
						{
							if (building != null && building.Model != null)
							{
								QueueGood(building, goodId, menu, refresh);
							}
						});
				}
			}
			if (refresh != null)
			{
				refresh();
			}
			return result;
		}

		/// <summary>
		/// Buys the building's next queue slot (while it has fewer than its total slots): the slot's coin price, or its premium
		/// price when it has no coin price; missing coins can be bought through. True when the slot was added now.
		/// </summary>
		internal static bool BuySlot(ProductionBuilding building, Action refresh)
		{
			if (building == null || building.Model.QueueSize >= building.Model.MaxQueueSize)
			{
				return false;
			}
			ProductionBuildingModel model = building.Model;
			int softCost = model.SlotUnlockSoftCurrencyAmount;
			int premiumCost = softCost > 0 ? 0 : model.SlotUnlockPremiumCurrencyAmount;
			int newSize = model.QueueSize + 1;
			Action addSlot = () =>
			{
				if (building != null && building.Model != null)
				{
					building.Model.QueueSize = newSize;
					logger.Info("Building {0} has {1} production slots", building.Model.Id, building.Model.QueueSize);
				}
				if (refresh != null)
				{
					refresh();
				}
			};
			if (UIUtil.TrySpendResources(softCost, premiumCost, null, UIUtil.MissingResourceIntention.CONSUME_REMAINING,
				model.BuildingDef.BuildingType, "Unlock slot", what: model.BuildingDef.Id, successCallback: addSlot))
			{
				addSlot();
				return true;
			}
			return false;
		}

		/// <summary>Finishes all the goods queued in the building for premium currency, when the player has enough.</summary>
		internal static void RushAll(ProductionBuilding building, Action refresh)
		{
			if (building == null)
			{
				return;
			}
			int cost = building.GetRushProductionCost();
			if (cost > 0 && UIUtil.PremiumCurrencyAvailable(cost))
			{
				building.TryRushAllGoodsProduction();
			}
			if (refresh != null)
			{
				refresh();
			}
		}
	}
}
