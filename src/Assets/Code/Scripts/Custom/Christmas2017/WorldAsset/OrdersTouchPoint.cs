/*
 * Shows one sign per order slot of the event, setting each sign's order-type state and its
 * can-fill badge from that slot's order. Init stores the orders model, subscribes to its changes
 * and to inventory changes, and draws once. Later events only mark the view dirty, and LateUpdate
 * redraws at most once per frame. ShindigWorldAsset calls Init and Dispose, and Dispose removes
 * both subscriptions and releases the sign icons.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Core.AssetManager;
using Kitty.GameStates.World;
using Kitty.Shindigs.Common.WorldAsset;
using Kitty.Shindigs.Common.Orders;
using Kitty.Shindigs.Common.PrizeTrack;
using Core;
using Kitty.Managers;
using Kitty.GameStates;
using Kitty.GameStates.World.Actions;
using Kitty.Characters;

using Kitty.Utils;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Orders;
using Kitty.Tracking;
using Kitty.Orders.Types;
using Kitty.DataModel;

namespace Kitty.Shindigs.Custom.Christmas2017.WorldAsset
{
	public class OrdersTouchPoint : ShindigTouchPoint
	{
		/// <summary>
		/// These are state names given to each sign's orderTypeState and badgeState.
		/// </summary>
		private const string ORDER_BALLOON = "order_balloon";
		private const string ORDER_TRAIN = "order_train";
		private const string ORDER_GOODS = "order_goods";
		private const string ORDER_FISH = "order_fish";
		private const string ORDER_COOLDOWN = "order_cooldown";
		private const string CAN_FILL = "canFill";
		private const string CAN_NOT_FILL = "canNotFill";

		[SerializeField]
		private List<ShindigOrdersSign> signs = new List<ShindigOrdersSign>();

		private ShindigOrdersModel ordersModel;

		private bool isDirty = false;

		public OrdersTouchPoint()
		{
		}

		public void Init(ShindigOrdersModel ordersModel)
		{
			this.ordersModel = ordersModel;
			this.ordersModel.ModelChanged += OrdersModel_ModelChanged;

			// The inventory event is static, so this handler stays attached until Dispose removes
			// it.
			InventoryManager.OnInventoryModified += InventoryManager_OnInventoryModified;

			UpdateView();
		}

		public void Dispose()
		{
			this.ordersModel.ModelChanged -= OrdersModel_ModelChanged;

			InventoryManager.OnInventoryModified -= InventoryManager_OnInventoryModified;
			for (var i = 0; i < signs.Count; i++) {
				if (signs[i] != null) {
					signs[i].DisposeIcon();
				}
			}
		}

		private void OrdersModel_ModelChanged(object sender, System.EventArgs e)
		{
			this.isDirty = true;
		}

		private void InventoryManager_OnInventoryModified(DataModel.ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
		{
			this.isDirty = true;
		}

		/// <summary>
		/// Several model or inventory events within one frame collapse into a single redraw.
		/// </summary>
		void LateUpdate()
		{
			if (this.isDirty) {
				this.UpdateView();
				this.isDirty = false;
			}
		}

		/// <summary>
		/// Each case is decided per slot. An empty slot shows cooldown and cannot be filled, and
		/// its icon is released. A Capital order is a goods order whose badge shows can-fill if any
		/// bucket can be filled from the inventory, and whose icon is the first bucket's goods. An
		/// ActionCountOrder's badge follows its completion and its type state follows Fishing, MPS
		/// or Trains. Any other order shows cooldown.
		/// </summary>
		private void UpdateView()
		{
			for (int i = 0; i < signs.Count; i++) {
				// A sign missing either state controller is skipped. Signs beyond the slot count
				// end the loop: with 4 signs and 3 slots, sign 3 is left untouched.
				if (signs[i].orderTypeState == null || signs[i].badgeState == null) {
					continue;
				} else if (i >= ordersModel.OrderSlotModels.Length) {
					break;
				}

				if (ordersModel.OrderSlotModels[i].Order == null) {
					signs[i].orderTypeState.ChangeState(ORDER_COOLDOWN);
					signs[i].badgeState.ChangeState(CAN_NOT_FILL);
					signs[i].DisposeIcon();
				} else if (ordersModel.OrderSlotModels[i].Order.Type == OrderType.Capital) {
					var goodsOrder = (GoodsOrder)ordersModel.OrderSlotModels[i].Order;
					var anyBucketFilled = false;
					for (int j = 0; j < goodsOrder.Buckets.Count; j++) {
						if (CheckIfAnyGoodsOrderBucketCanBeFilled(goodsOrder.Buckets[j])) {
							anyBucketFilled = true;
						}
					}
					var goodsDef = GoodsManager.GetGoodsDef(goodsOrder.Buckets[0].ItemId);
					signs[i].badgeState.ChangeState(anyBucketFilled ? CAN_FILL : CAN_NOT_FILL);
					// The icon and type state are reset only when the goods change, not on every
					// redraw.
					if (goodsDef != signs[i].showingGood) {
						signs[i].orderTypeState.ChangeState(ORDER_GOODS);
						signs[i].SetItem(goodsDef);
					}
				} else if (ordersModel.OrderSlotModels[i].Order is ActionCountOrder) {
					var actionCountOrder = (ActionCountOrder) ordersModel.OrderSlotModels[i].Order;
					signs[i].badgeState.ChangeState(actionCountOrder.GetIsComplete(ActionTracker.AdaptActionTracker()) ? CAN_FILL : CAN_NOT_FILL);
					signs[i].DisposeIcon();
					// An action-count order of any other type leaves the sign's previous type
					// state in place.
					if (ordersModel.OrderSlotModels[i].Order.Type == OrderType.Fishing) {
						signs[i].orderTypeState.ChangeState(ORDER_FISH);
					} else if (ordersModel.OrderSlotModels[i].Order.Type == OrderType.MPS) {
						signs[i].orderTypeState.ChangeState(ORDER_BALLOON);
					} else if (ordersModel.OrderSlotModels[i].Order.Type == OrderType.Trains) {
						signs[i].orderTypeState.ChangeState(ORDER_TRAIN);
					}
				} else {
					signs[i].orderTypeState.ChangeState(ORDER_COOLDOWN);
					signs[i].badgeState.ChangeState(CAN_NOT_FILL);
				}
			}
		}

		private bool CheckIfAnyGoodsOrderBucketCanBeFilled(global::Kitty.Orders.Types.GoodsOrder.Bucket bucket)
		{
			if (bucket.GetCanBeFilled(Kitty.Managers.InventoryManager.AdaptInventoryManager()))
			{
				return true;
			}
			return false;
		}
	}
}
