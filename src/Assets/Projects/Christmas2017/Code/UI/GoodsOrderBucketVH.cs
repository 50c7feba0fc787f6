/*
 * A view for one bucket of a goods order. It keeps the parent order view, the order and the bucket
 * it is given, and picks one of three visual states from the bucket's filled flag and from whether
 * the current inventory could fill it. The item icon's id and quantity are pushed only when they
 * differ from the last values shown. Pressing an unfilled bucket broadcasts a global event
 * carrying this view, and PlayFillAnimation runs the crate-fill clip, then calls back. Dispose
 * clears the three references, so UpdateView and OnPressed only log an error until UpdateView with
 * arguments binds them again.
 */
namespace Kitty.Shindigs.Custom.Christmas2017.UI {
    using Core;

    using gs.log;
    using Kitty.Managers;
    using Kitty.Orders.Types;

    using System;

    using UnityEngine;

    using Kitty.UI.Items;
    using Kitty.UI.State;
    using Kitty.Utils;

    public class GoodsOrderBucketVH : MonoBehaviour, IDisposable {
        private const String STATE_EMPTY = "Empty";
        private const String STATE_FILLED = "Filled";
        private const String STATE_EMPTY_READY = "EmptyReady";

        public const String FILL_CRATE_ANIM = "UI_Event_CrateFill";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<GoodsOrderBucketVH>();

        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private Animation bucketAnimation;

        [SerializeField]
        private AnimatorProxy animatorProxy;

        [SerializeField]
        private ItemIcon itemIcon;

        [SerializeField]
        private UIButton bucketButton;

        /// <summary>
        /// Last state, item id and quantity pushed to the view, so UpdateView touches the state
        /// controller and icon only when something changed; they start as null, null and 0.
        /// </summary>
        private String  prevState;
        private String  prevItemId;
        private Int32   prevQuantity;

        public GoodsOrder.Bucket Bucket {
            get; private set;
        }

        public GoodsOrder GoodsOrder {
            get; private set;
        }

        public GoodsOrderVH ParentVH {
            get; private set;
        }

        public void Init() {		

		}

        public void Dispose() {
            this.ParentVH = null;
            this.GoodsOrder = null;
            this.Bucket = null;
        }

        /// <summary>
        /// Filled takes precedence over readiness. For example, an unfilled bucket whose item the
        /// inventory already holds in full shows EmptyReady, and shows Filled once OnFillBucket
        /// sets the flag.
        /// </summary>
        public void UpdateView() {
            if (this.Bucket == null) {
                logger.Error("The Model is invalid for this bucket!");
                return;
            }

            var state = null as String;
            if (this.Bucket.Filled) {
                state = STATE_FILLED;
            } else if (this.Bucket.GetCanBeFilled(InventoryManager.AdaptInventoryManager())) {
                state = STATE_EMPTY_READY;
            } else {
                state = STATE_EMPTY;
            }
            
            if (state != this.prevState) {
                this.stateController.ChangeState(state);
                // The stored state is the name the controller reports, not the requested one, so
                // if the controller did not take the requested state, the next call sees a
                // difference and tries again.
                this.prevState = this.stateController.CurrentStateName;

                // On a state change the icon is rewritten in full, whether or not the id or count
                // moved.
                this.prevItemId = this.itemIcon.ItemId = this.Bucket.ItemId;
                // Convert.ToInt32 throws OverflowException if the count lies outside the Int32
                // range.
                this.prevQuantity = this.itemIcon.Quantity = Convert.ToInt32(this.Bucket.Count);
            } else {
                if (this.Bucket.ItemId != this.prevItemId) {
                    this.prevItemId = this.itemIcon.ItemId = this.Bucket.ItemId;
                }

                var count = Convert.ToInt32(this.Bucket.Count);
                if (count != prevQuantity) {
                    this.prevQuantity = this.itemIcon.Quantity = Convert.ToInt32(this.Bucket.Count);
                }
            }
        }

        public void UpdateView(GoodsOrderVH goodsOrderVH, GoodsOrder goodsOrder, GoodsOrder.Bucket bucket) {
            this.ParentVH = goodsOrderVH;
            this.GoodsOrder = goodsOrder;
            this.Bucket = bucket;
            // Binds the models first, so the parameterless refresh below sees a non-null bucket.
            this.UpdateView();
        }

        public void OnPressed() {
            if (this.Bucket == null) {
                logger.Error("The Model is invalid for this bucket!");
                return;
            }

            if (!this.Bucket.Filled) {
                // Filled buckets ignore presses; the event is handled by OrdersContentUC, which
                // opens the fill tooltip.
                GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_BUCKET_PRESSED_EVENT", this);
            }
        }

        public void PlayFillAnimation(Action onComplete) {
            // Earlier handlers are cleared first, so repeated fills don't pile up subscriptions
            // that would call stale callbacks. The name check skips completions of other clips.
            this.animatorProxy.ClearAllEvents();
            this.animatorProxy.AnimationComplete += (name) => {
                if (name == FILL_CRATE_ANIM &&
                    onComplete != null) {

                    onComplete();
                }
            };
            this.bucketAnimation.Play(FILL_CRATE_ANIM);
        }
	}
}
