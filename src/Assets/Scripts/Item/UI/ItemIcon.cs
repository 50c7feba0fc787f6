/*
 * Displays an item's icon and quantity badge and shows a tooltip for the item when its touch
 * receiver asks for one. Setting ItemId resolves the icon asset key first and throws if none
 * exists. Setting Quantity rewrites the badge text and shows or hides the badge. The tooltip
 * subscription follows OnEnable and OnDisable. Dispose, also run from OnDestroy, unsubscribes,
 * clears the texture asset and drops both references, so later OnEnable calls no longer subscribe.
 */
using System;

using Core;

using Kitty.Managers;
using Kitty.UI.Tooltips;

using UnityEngine;


namespace Kitty.UI.Items
{
    public class ItemIcon : MonoBehaviour, IDisposable
    {
        [Tooltip("Texture that is replaced with the item icon")]
        [SerializeField] private UIAsyncTexture texture;
        
        [Tooltip("Badge container; may be disabled if 'hide badge if singular' is enabled and item quantity is 1")]
        [SerializeField] private GameObject badge;

        [Tooltip("Text replaced with the quantity")]
        [SerializeField] private TMPro.TextMeshPro badgeText;

        [Tooltip("Whether the badge is hidden if the item quantity is 1")]
        [SerializeField] private bool hideBadgeIfSingular = true;
        /// <summary>
        /// Composite format used by Quantity. With the default {0:D}, a quantity of 12 renders as
        /// 12.
        /// </summary>
        [Tooltip("Text format for badge text; argument 0 will be item quantity")]
        [SerializeField] private string badgeTextFormat = "{0:D}";

        [Tooltip("Touch receiver used to display a tooltip for the item")]
        [SerializeField] private TooltipReceiver tooltipReceiver;


        private string itemId;
        private int quantity;


        public string ItemId
        {
            get { return itemId; }
            set
            {
                // The key is resolved before assigning, so an unknown id leaves itemId and the
                // texture unchanged.
                string assetKey = ItemManager.GetIconAssetKey(value);
                if (assetKey == null)
                {
                    // A null id appears as NULL in the exception message.
                    throw new ArgumentException(string.Format("No asset exists for item {0}", value ?? "NULL"));
                }

                itemId = value;

                if (texture != null)
                {
                    // The texture is optional; without it only the id is stored.
                    texture.SetTextureAssetId(assetKey);
                }
            }
        }

        public int Quantity
        {
            get { return quantity; }
            set
            {
                quantity = value;

                if (badgeText != null)
                {
                    // The text is refreshed even when the badge ends up hidden.
                    badgeText.text = string.Format(badgeTextFormat, quantity);
                }
                
                if (badge != null)
                {
                    // The badge is visible for any quantity other than 1, and for 1 only when
                    // hideBadgeIfSingular is off. For example, 0 shows the badge and 1 hides it by
                    // default.
                    badge.SetActive(quantity != 1 || !hideBadgeIfSingular);
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribe from the tooltip.
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
                // Nulling the receiver stops OnEnable from subscribing again after disposal.
                tooltipReceiver = null;
            }

            // Release the texture asset.
            if (texture != null)
            {
                texture.SetTextureAssetId(null);
                // Nulling the field makes a second Dispose skip this step.
                texture = null;
            }
        }

        protected virtual void OnShowTooltip(GameObject target)
        {
            // Uses the current itemId, and no tooltip appears when the loot manager returns no
            // data.
            PropertyContainer pc = LootManager.GetTooltipDataForLoot(itemId);

            if (pc != null)
            {
                TooltipManager.ShowTooltip(
                    TooltipManager.TooltipType.HEADER_BODY,
                    TooltipManager.TooltipShowSide.TOP,
                    transform,
                    pc);
            }
        }

        private void OnEnable()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
            }
        }

        private void OnDisable()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
            }
        }

        private void OnDestroy()
        {
            // Runs the same cleanup as an explicit Dispose. If both run, the second call finds
            // both fields null and does nothing.
            Dispose();
        }
    }
}
