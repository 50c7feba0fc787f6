/*
 * Shows the goods a production building has produced as a row of clickable doober icons above it,
 * and turns a collect into XP and goods doobers that fly toward their receivers. The number of
 * visible doobers is capped at the number of destination slots, and goods beyond that wait by id
 * in a queue until a collect frees a slot. UpdateDooberTargets names the controller state after
 * the slot count, marks the first doober as next and moves doobers into their slots. Collect takes
 * the first doober, checks storage room, grants XP, tweens the doober away and then shows the next
 * queued good. LateUpdate keeps the list facing the active camera.
 */
using UnityEngine;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.Events;
using Kitty.GameStates.WorldViewer.UI;

namespace Kitty.GameStates.World
{
    public class GoodsList : MonoBehaviour
    {
        /// <summary>
        /// Draw depth given to the XP doober made on collect.
        /// </summary>
        public const int DOOBER_DEPTH = 10;
        public const int DOOBER_DEPTH_INTERVAL = 5;

        /// <summary>
        /// Format for the state-controller state names; three occupied slots select Goods3.
        /// </summary>
        private const string BASE_STATE_NAME = "Goods{0}";

        // Visual polish.
        private const int DOOBER_BONUS_VALUE = 1;

        [Tooltip("The state controller.")]
        [SerializeField]
        private UIStateController stateController;

        [Tooltip("The nodes that the doobers use for positioning.")]
        [SerializeField]
        private Transform[] dooberDestinations;
        
        [Tooltip("Where the instantiated doobers will live.")]
        [SerializeField]
        private Transform childContainer;

        /// <summary>
        /// Rotated 45 degrees about the Y axis before being added to the owner's position; the
        /// default (0, 20, 0) lies on that axis, so it stays 20 units straight up.
        /// </summary>
        [SerializeField] private Vector3 offset = new Vector3(0, 20, 0);
        [SerializeField] private Vector3 scale = new Vector3(0.005f, 0.005f, 0.005f);
        [SerializeField] private float tweenTime = 0.3f;
        /// <summary>
        /// When set, LateUpdate repeats Init's position calculation every frame so the list follows
        /// the owner.
        /// </summary>
        [SerializeField] private bool updatePositionAtRuntime;

        public event EventHandler GoodsIconClicked = delegate { };

        private ProductionBuilding owner;
        private Transform cachedTransform;

        /// <summary>
        /// Order matters: the first doober is the one Collect takes and the one marked
        /// GoodListNext.
        /// </summary>
        private LinkedList<Doober> dooberList = new LinkedList<Doober>();
        /// <summary>
        /// Good ids waiting for a free slot, shown first in, first out.
        /// </summary>
        private Queue<string> hiddenQueuedGoods = new Queue<string>();

        /// <summary>
        /// Parenting with worldPositionStays false and then setting the world position places the
        /// list relative to the owner regardless of any previous parent.
        /// </summary>
        public void Init(ProductionBuilding owner)
        {
            this.owner = owner;

            cachedTransform = transform;
            cachedTransform.SetParent(owner.transform, false);
            cachedTransform.position = owner.transform.position + Quaternion.AngleAxis(45, Vector3.up) * offset;
            cachedTransform.localScale = scale;
        }

        public void Dispose()
        {
            ClearAllGoods();
        }

        /// <summary>
        /// Visible doobers never outnumber dooberDestinations, because only AddGood and Collect
        /// create listed doobers and Collect removes one first. UpdateDooberTargets indexes the
        /// slot array by list position and relies on this.
        /// </summary>
        public void AddGood(string good, float dooberIdleTimeOffset = 0.0f)
        {
            // If we already have the maximum number of doobers active then just queue a hidden doober.
            if (dooberList.Count >= dooberDestinations.Length)
            {
                hiddenQueuedGoods.Enqueue(good);
                return;
            }

            GoodsDef goods = GoodsManager.GetGoodsDef(good);
            int quantity = goods.ProducedItemsGranted;

            CreateGoodsDoober(good, quantity, dooberIdleTimeOffset);
        }


        /// <summary>
        /// Disposes each listed doober, then removes everything under childContainer.
        /// </summary>
        public void ClearAllGoods()
        {
            foreach (Doober doober in dooberList)
            {
                doober.Dispose();
            }

            // Have to immediately destroy instead of using Destroy because Destroy doesn't destroy the objects until the 
            // end of the frame and queries on the hierarchy return true for isChild for DESTROIED OBJECTS!! WHY?!?!
            NGUITools.DestroyChildren(childContainer);
        }

        /// <summary>
        /// Collection is allowed only if the first good's full grant fits. Storage type "goods"
        /// checks the goods capacity and any other type checks the building-materials capacity.
        /// Example: capacity 50, 48 stored and a grant of 3 give 51 &gt; 50, so the result is
        /// false.
        /// </summary>
        public bool CanCollectGoods()
        {
            if (dooberList.Count == 0)
            {
                return false;
            }

            GoodsDef goods = GetDooberGoods(dooberList.First.Value);

            if (goods == null)
            {
                return false;
            }

            int storageCapacity;

            if (goods.StorageType == "goods")
            {
                storageCapacity = PlayerModel.Instance.GoodsStorageCapacity;
            }
            else
            {
                storageCapacity = PlayerModel.Instance.BuildingMaterialsStorageCapacity;
            }

            return (InventoryManager.GetStorageInventoryCount(goods.StorageType) + goods.ProducedItemsGranted) <= storageCapacity;
        }

        public void ForceCollectGood(Transform startTransform, bool withBonusGood = false)
        {
            Collect(startTransform, withBonusGood);
        }

        /// <summary>
        /// Copies the sign of the owner's horizontal scale into each doober's x scale, so doobers
        /// mirror with the building and their x scale becomes exactly 1 or -1.
        /// </summary>
        public void UpdateOrientation()
        {
            if (owner != null && dooberList != null && dooberList.Count > 0)
            {
                float sign = Mathf.Sign(owner.Placeable.CachedTransform.localScale.x);

                foreach (Doober doober in dooberList)
                {
                    Vector3 currentScale = doober.transform.localScale;
                    currentScale.x = sign;
                    doober.transform.localScale = currentScale;
                }
            }
        }

        /// <summary>
        /// Clicks on the new doober surface as GoodsIconClicked; appending it and then updating
        /// targets with positions moves it into the next free slot.
        /// </summary>
        private void CreateGoodsDoober(string goodId, int quantity, float idleTimeOffset = 0f)
        {
            Doober doober = CreateGoodsDooberInstance(goodId, quantity, idleTimeOffset);

            // Click event
            doober.ClickCallback += _ =>
            {
                OnGoodsIconClicked();
            };

            dooberList.AddLast(doober);
            UpdateDooberTargets(true);
        }

        /// <summary>
        /// The doober's data stores the good under itemid, which GetDooberGoods later reads back.
        /// </summary>
        private Doober CreateGoodsDooberInstance(string goodId, int quantity, float idleTimeOffset = 0f)
        {
            GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);
            string iconAssetId = goodsDef.IconAssetId;

            // Had to move these setup calls out of the constructor for reliability with the static state controller.
            Doober doober = DooberManager.Instance.CreateDoober((Dictionary<string, object>)gs.data.Data.Obj(
                "itemid", goodId,
                "itemquantity", quantity
                ), owner);

            // Setup hierarchy.
            doober.transform.SetParent(transform, false);
            doober.transform.localPosition = Vector3.zero;

            // Set the layer of the doober transform to that of this object.
            doober.gameObject.layer = gameObject.layer;
            doober.transform.SetChildLayer(gameObject.layer);

           
            // Force activate and disable in order to trigger Awake with state controller.
            doober.gameObject.SetActive(false);
            doober.gameObject.SetActive(true);

            doober.IdleTimeOffset = idleTimeOffset;

            // Set doober UI appearance.
            doober.SetIcon(iconAssetId);
            doober.ScaleUp();

            return doober;
        }

        /// <summary>
        /// The first loop runs before any reparenting, so it still sees each doober's old slot and
        /// keeps the sibling index of the last one found under a slot. That index plus one sets a
        /// floor on the state count, so the state does not shrink while a doober still sits in a
        /// later slot. Example: two doobers with the last one in a slot at sibling index 2 give
        /// oldTarget 3 and state Goods3.
        /// </summary>
        private void UpdateDooberTargets(bool updatePosition = false)
        {
            // Update the local positions of all of the doobers.

            // Ensure that room always remains for a new doober to appear (except when we're full).
            int oldTarget = -1;

            foreach (Doober doober in dooberList)
            {
                if (doober.transform.parent != transform)
                {
                    oldTarget = doober.transform.parent.GetSiblingIndex();
                }

                if (updatePosition)
                {
                    // Don't need to set the layer here because it should have already been set when the doober was created.
                    doober.transform.SetParent(transform, true);
                }
            }

            oldTarget++;

            var numDoobers = dooberList.Count;

            if (oldTarget >= numDoobers)
            {
                numDoobers = oldTarget;
            }

            stateController.ChangeState(string.Format(BASE_STATE_NAME, numDoobers));

            int index = 0;

            foreach (Doober doober in dooberList)
            {
                bool isNext = (index == 0);

                doober.DooberSC.ChangeState(isNext ? "GoodListNext" : "GoodListNotNext");

                if (updatePosition)
                {
                    doober.transform.SetParent(dooberDestinations[index], true);
                    // Each destination needs a UIWidget, and the doober takes on its depth.
                    doober.SetDepth(dooberDestinations[index].GetComponent<UIWidget>().depth);

                    // Cancelling first keeps an earlier tween from fighting the new one.
                    LeanTween.cancel(doober.gameObject);
                    LeanTween.moveLocal(doober.gameObject, Vector3.zero, tweenTime);
                }

                index++;
            }

            UpdateOrientation();
        }

        private static GoodsDef GetDooberGoods(Doober doober)
        {
            string goodId;
            if (doober.TryGetData("itemid", out goodId))
            {
                return GoodsManager.GetGoodsDef(goodId);
            }

            return null;
        }

        private void OnGoodsIconClicked()
        {
            GoodsIconClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// When storage is full, it shows the storage-full widget and leaves the doober in place.
        /// Otherwise the doober leaves the list, bonus-modified XP is granted through an XP doober,
        /// and the good flies to its receiver; with a bonus, a second one-item doober follows. The
        /// doober's Target must be a ProductionBuilding, since its Id and CollectGood are used
        /// directly.
        /// </summary>
        private void Collect(Transform startTransform = null, bool withBonusGood = false)
        {
            if (dooberList.Count == 0)
            {
                return;
            }

            Doober doober = dooberList.First.Value;

            GoodsDef goods = GetDooberGoods(doober);

            if (goods == null)
            {
                return;
            }

            if (!CanCollectGoods())
            {
                StorageBuildingUpgradeManager.ShowStorageFullWidget(doober.transform.position, goods.StorageType, null);
                return;
            }

            ProductionBuilding productionBuilding = doober.Target as ProductionBuilding;

            // Removed before any new doober is made, so the freed slot can be reused.
            dooberList.Remove(doober);
            
            // Spawn a new item good effect.
            Vector3 goodsCenterUISpace;

            // Without a start transform, the doober's own world position converted to UI space is
            // the start point.
            if (startTransform == null)
            {
                goodsCenterUISpace = DooberManager.WorldSpaceToUISpace(doober.transform.position);
            }
            else
            {
                goodsCenterUISpace = startTransform.position;
            }

            // The cast truncates the bonus-modified value to a whole number.
            long xpToGrant = (long)BuildingBonusManager.GetBonusModifiedValue(productionBuilding.Id, "production-increased-xp",
                goods.ProductionXPGranted);

            DooberManager.Instance.AddXPDoober(new DooberParams()
                {
                    Context = PlayerModel.Instance.AddXp(xpToGrant),
                    Icon = "xp-icon",
                    StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(goodsCenterUISpace),

                    Depth = DOOBER_DEPTH,
                });

            // With a bonus, the main doober is Primary and the extra doober is Secondary.
            var bonusType = withBonusGood ? DooberBonusType.Primary : DooberBonusType.None;

            TweenDooberToDestination(doober, goodsCenterUISpace, productionBuilding.CollectGood(goods.Id, false),
                goods.Id, bonusType);

            if (withBonusGood)
            {
                var bonusDoober = CreateGoodsDooberInstance(goods.Id, DOOBER_BONUS_VALUE);

                TweenDooberToDestination(bonusDoober, goodsCenterUISpace, productionBuilding.CollectGood(goods.Id, true),
                    goods.Id, DooberBonusType.Secondary);
            }

            // Check if there was a queued doober and display.
            if (hiddenQueuedGoods.Any())
            {
                // CreateGoodsDoober refreshes the slot targets itself, so the else branch runs
                // only when nothing was queued.
                var nextDooberGood = hiddenQueuedGoods.Dequeue();

                CreateGoodsDoober(nextDooberGood, goods.ProducedItemsGranted);
            }
            else
            {
                UpdateDooberTargets();
            }
        }

        /// <summary>
        /// Moves the doober from the goods list to the shared doober parent, resets its scale and
        /// rotation, places it at the start point in world space and tweens it to the receiver for
        /// this good. The context passed in is applied only when the tween completes, together with
        /// the receiver's hit reaction.
        /// </summary>
        private void TweenDooberToDestination(Doober doober, Vector3 startPosition, IContext context, string goodId, DooberBonusType bonusType)
        {
            var dooberReceiver = LootManager.GetLootDooberReceiver(goodId);
            dooberReceiver.PrepareToReceiveDoober();

            // Set the doober up and tween it to the collect/destination UI element.
            LeanTween.cancel(doober.gameObject);

            // Set the layer of the doober transform to that of the DooberParent.
            doober.gameObject.layer = DooberManager.Instance.DooberParent.gameObject.layer;
            doober.transform.SetChildLayer(DooberManager.Instance.DooberParent.gameObject.layer);

            doober.transform.SetParent(DooberManager.Instance.DooberParent, false);

            // Reset local scale and rotation.
            doober.transform.localScale = Vector3.one;
            doober.transform.localRotation = Quaternion.identity;
            
            doober.transform.position = startPosition;

            // Force activate and disable in order to trigger Awake with state controller.
            doober.gameObject.SetActive(false);
            doober.gameObject.SetActive(true);

            doober.BonusType = bonusType;
            doober.DooberSC.ChangeState("Collecting");

            doober.TweenCompleteCallback += _doober =>
            {
                if (context != null)
                {
                    context.Apply();
                }

                // Trigger the hit reaction on the receiver.
                dooberReceiver.PlayHitReact();
            };

            doober.TweenPosition(dooberReceiver.DooberDestination, true);            
        }

        private void OnTweenGoodsIconFinished(Doober doober)
        {
            doober.TweenCompleteCallback = null;
            
        }

        /// <summary>
        /// Runs after Update, so it uses the owner's final position for the frame, and matching the
        /// camera's forward direction keeps the list facing the view. Nothing happens before Init
        /// sets cachedTransform.
        /// </summary>
        private void LateUpdate()
        {
            if (cachedTransform != null)
            {
                if (updatePositionAtRuntime)
                {
                    cachedTransform.position = owner.transform.position + (Quaternion.AngleAxis(45, Vector3.up) * offset);
                }

                if (CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
                {
                    cachedTransform.forward = CameraManager.ActiveCamera.Camera.transform.forward;
                }
            }
        }
    }
}
