/*
 * Maps the buckets of one goods order onto a fixed array of bucket views set in the inspector, one
 * view per bucket in index order. Init stores the owning slot view, which bucket views reach
 * through ParentVH when reporting a completed order, and initializes every bucket view. Dispose
 * clears it and disposes every bucket view.
 */
namespace Kitty.Shindigs.Custom.Christmas2017.UI {
    using gs.log;
    using Kitty.Orders.Types;
    using Kitty.UI.State;
    using Kitty.Utils;

    using System;

    using UnityEngine;

    public class GoodsOrderVH : MonoBehaviour, IDisposable {
        public OrderSlotVH ParentVH {
            get; private set;
        }

        [SerializeField]
        private GoodsOrderBucketVH[] buckets;

		public void Init(OrderSlotVH parentVH) {
            this.ParentVH = parentVH;

            for (int i = 0; i < this.buckets.Length; ++i) {
                this.buckets[i].Init();
            }
		}

        public void Dispose() {
            this.ParentVH = null;

            for (int i = 0; i < this.buckets.Length; ++i) {
                this.buckets[i].Dispose();
            }
        }

        /// <summary>
        /// Example: four views and three order buckets bind views 0 to 2 and hide view 3. If the
        /// order has more buckets than there are views, the extra buckets are not shown. Every
        /// active view is rebound whatever itemId holds.
        /// </summary>
        public void UpdateView(GoodsOrder order, String itemId = null) {
            for (int i = 0; i < this.buckets.Length; ++i) {
                if (i >= order.Buckets.Count) {
                    this.buckets[i].gameObject.SetActive(false);
                } else {
                    this.buckets[i].gameObject.SetActive(true);
                    if (!String.IsNullOrEmpty(itemId) &&
                         order.Buckets[i].ItemId == itemId) {

                        this.buckets[i].UpdateView(this, order, order.Buckets[i]);
                    } else {
                        this.buckets[i].UpdateView(this, order, order.Buckets[i]);
                    }
                }
            }
        }
    }
}
