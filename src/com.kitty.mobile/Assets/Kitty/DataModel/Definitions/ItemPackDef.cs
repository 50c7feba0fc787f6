/*
 * Loads one item pack's settings from the config entry "itempacks.<id>" when it is constructed and
 * serves them through read-only properties. The item id and quantity are required, and a missing
 * one is logged as an error, while the discount is optional and defaults to 0. The pack's ItemDef
 * is looked up from ItemManager on first use and kept, and GetDiscountedPremiumCurrencyCost
 * combines that def's premium currency cost with the quantity and the discount.
 */
using Kitty.Managers;
using gs;
using gs.data;
using UnityEngine;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    public class ItemPackDef : BaseDefinition
    {
        #region Config

        public const string CONFIG_PATH = "itempacks";
        public const string ITEM_ID_KEY = "itemid";
        public const string QUANTITY_KEY = "quantity";
        public const string DISCOUNT_KEY = "discount";
        #endregion
        #region Cached Data
        private string cachedItemId;
        private int cachedQuantity;
        private float cachedDiscount;
        #endregion

        private static gs.log.Logger logger = LoggerFactory.GetLogger<ItemPackDef>();

        private ItemDef cachedItemDef;

        public ItemPackDef(string id)
            : base(id)
        {
            // For id "pack1" the path is "itempacks.pack1"; it is assigned before CacheGSData
            // runs, so the reads there see it.
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // Ensure base data is cached.
            base.CacheGSData();

            // Cache the item id
            if (!TryGetConfigProperty(ITEM_ID_KEY, out cachedItemId, true))
                logger.Error("Item {0} has invalid Item Id.", id);

            // Cache the quantity
            if (!TryGetConfigProperty(QUANTITY_KEY, out cachedQuantity, true))
                logger.Error("Item {0} has invalid Quantity.", id);

            // Cache the discount
            cachedDiscount = Data.Opt<float>(Config, DISCOUNT_KEY, 0f);
        }

        /// <summary>
        /// The item from the item pack.
        /// </summary>
        public string ItemId
        {
            get
            {
                return cachedItemId;
            }
        }

        /// <summary>
        /// Number of items to award.
        /// </summary>
        public int Quantity
        {
            get
            {
                return cachedQuantity;
            }
        }

        /// <summary>
        /// Discount
        /// If this value is not set, it defaults to 0.
        /// </summary>
        public float Discount
        {
            get
            {
                return cachedDiscount;
            }
        }

        public ItemDef ItemDef
        {
            get
            {
                // Only a non-null result is kept, so a failed lookup is tried again on the next
                // access.
                if (cachedItemDef == null)
                {
                    cachedItemDef = ItemManager.GetItemDef(ItemId);
                }
                return cachedItemDef;
            }
        }

        public int GetDiscountedPremiumCurrencyCost()
        {
            // Example: cost 7 and quantity 3 give 21; a discount of 0.25 gives 5.25, which rounds
            // up to 6, so the result is 15.
            int undiscountedCost = ItemDef.PremiumCurrencyCost * Quantity;
            // The discount is rounded up, so a fractional part always goes in the buyer's favour.
            int discount = Mathf.CeilToInt(undiscountedCost * Discount);
            // A discount of 1 or more would make the cost zero or negative, so it is clamped at 0.
            int discountedCost = Mathf.Max(undiscountedCost - discount, 0);
            return discountedCost;
        }
    }
}
