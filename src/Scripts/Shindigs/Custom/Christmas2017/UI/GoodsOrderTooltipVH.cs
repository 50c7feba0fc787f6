/*
 * Tooltip for a single goods order bucket. Show places it, stores the fill callback and the UI
 * selection at opening time, fills in the owned-of-required count, the item icon and the item
 * name, then brings it in. While it is active, Update closes it as soon as the UI selection moves
 * somewhere outside the tooltip. The fill button runs the stored callback and then hides the
 * tooltip. Hide clears the stored callback and selection.
 */
using System;

using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Orders.Types;
using Kitty.Shindigs.Common.UI;
using Kitty.UI.Items;
using Kitty.UI.State;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class GoodsOrderTooltipVH : ShindigMenuContentVH
    {
        public const string ASSET_ID = "Event_Christmas17_Goods_Order_Tooltip";
        private const string STATE_FILL_BUCKET = "FillBucket";
        private const string STATE_FILL_BUCKET_WITHOUT_BUTTON = "FillBucketWithoutButton";

        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private TMPro.TextMeshPro goodsFillLabel;

        [SerializeField]
        private ItemIcon icon;

        [SerializeField]
        private TMPro.TextMeshPro itemNameLabel;

        /// <summary>
        /// Update does nothing unless this is true. Show sets it and Hide clears it.
        /// </summary>
        private bool active;
        /// <summary>
        /// The object that was selected when the tooltip opened. Changing selection away from it,
        /// other than onto the tooltip's own children, closes the tooltip.
        /// </summary>
        private GameObject currentSelection;
        private Action onLoad;
        private GoodsOrder.Bucket bucket;

        public GoodsOrderTooltipVH()
        {
        }

        public void Init()
        {
        }

        public void Dispose()
        {
            Hide();
        }

        /// <summary>
        /// The label shows how many of the bucket's item the player owns against how many it needs,
        /// for example "3 of 5".
        /// </summary>
        public void Show(GoodsOrder.Bucket bucket, Vector3 position, Action onLoad)
        {
            transform.position = position;

            this.onLoad = onLoad;
            currentSelection = UICamera.selectedObject;

            stateController.ChangeState(STATE_FILL_BUCKET);

            //Goods Text
            icon.ItemId = bucket.ItemId;
            goodsFillLabel.text = LocalizationUtils.Get("n-of-m",
                bucket.GetOwnedCount(InventoryManager.AdaptInventoryManager()).ToString(),
                bucket.Count.ToString());

            //Item Info
            ItemDef itemDefinition = ItemManager.GetItemDef(bucket.ItemId);
            // If the item has no definition, the name label is cleared so it does not keep text
            // from an earlier bucket.
            if (itemDefinition != null)
            {
                itemNameLabel.text = LocalizationUtils.Get(itemDefinition.DisplayNameId);
            }
            else
            {
                itemNameLabel.text = string.Empty;
            }

            // show menu
            if (MenuTransition != null)
            {
                // A transition animates the tooltip in when one is present. Otherwise the object
                // is simply switched on.
                MenuTransition.TransitionIn();
            }
            else
            {
                gameObject.SetActive(true);
            }

            active = true;
        }

        public void Hide()
        {
            // Cleared first, so Update stops checking selection as soon as hiding begins.
            active = false;

            // hide menu
            if (MenuTransition != null)
            {
                MenuTransition.TransitionOut();
            }
            else
            {
                gameObject.SetActive(false);
            }

            currentSelection = null;
            onLoad = null;
        }

        public void Update()
        {
            if (!active)
            {
                return;
            }

            // if the selected item changed, and the new selection isn't a child of this button, then hide the tooltip
            if (UICamera.selectedObject != currentSelection &&
                (UICamera.selectedObject == null ||
                transform != TransformUtils.FindCommonAncestor(UICamera.selectedObject.transform, transform)))
            {
                // A null selection also hides the tooltip, because the first half of the check
                // treats clearing the selection as a change.
                Hide();
            }
        }

        #region UI
        /// <summary>
        /// The callback runs before Hide, because Hide sets onLoad to null.
        /// </summary>
        public void OnFillButtonPressed()
        {
            if (onLoad != null)
            {
                onLoad();
            }

            Hide();
        }
        #endregion
    }
}
