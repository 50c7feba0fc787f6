/*
 * Builds one OrderSlotVH for each order slot in the orders model by cloning a hidden template into
 * a layout. UpdateView passes an optional item id on to every slot. Dispose disposes, detaches and
 * destroys each clone. Init must run before UpdateView, because orderSlots is only created there.
 */
using System;
using Kitty.Shindigs.Common.Orders;
using Kitty.Shindigs.Common.UI;
using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class OrdersContentVH : ShindigMenuContentVH, IDisposable
    {
        public const string ASSET_ID = "Event_Christmas17_Panel_Orders";

        [SerializeField]
        private UILayout orderSlotLayout;

        [SerializeField]
        private OrderSlotVH orderSlotTemplate;
        private OrderSlotVH[] orderSlots;

        public OrdersContentVH()
        {
        }

        public void Init(ShindigOrdersModel ordersModel, Transform rewardDooberTarget)
        {
            // The template is hidden so that it does not appear as an extra slot. Each clone is
            // switched on explicitly.
            orderSlotTemplate.gameObject.SetActive(false);

            orderSlots = new OrderSlotVH[ordersModel.OrderSlotModels.Length];
            for (int i = 0; i < ordersModel.OrderSlotModels.Length; i++)
            {
                GameObject clone = GameObject.Instantiate(orderSlotTemplate.gameObject);
                // Passing false keeps the template's local position, rotation and scale under the
                // layout.
                clone.transform.SetParent(orderSlotLayout.transform, false);
                orderSlots[i] = clone.GetComponent<OrderSlotVH>();
                // Each slot view gets its own slot model, its index and the shared target for
                // reward doobers.
                orderSlots[i].Init(ordersModel.OrderSlotModels[i], i, rewardDooberTarget);
                orderSlots[i].gameObject.SetActive(true);
            }

            orderSlotLayout.repositionNow = true;
        }

        public void Dispose()
        {
            if (orderSlots != null)
            {
                foreach (OrderSlotVH orderSlot in orderSlots)
                {
                    orderSlot.Dispose();
                    // Detaching before Destroy takes the slot out of the layout straight away,
                    // because Unity only destroys the object at the end of the frame.
                    orderSlot.transform.SetParent(null);
                    GameObject.Destroy(orderSlot.gameObject);
                }
            }
            orderSlots = null;
        }

        public void UpdateView(string itemId = null)
        {
            foreach (OrderSlotVH slot in orderSlots)
            {
                slot.UpdateView(itemId);
            }
        }
    }
}
