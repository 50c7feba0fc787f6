/*
 * Describes one in-app purchase bundle read from iap.<id>: activation flags, store bundle id,
 * display text ids, premium currency, shop-tab ordering, bonus items and the Unity Purchasing
 * product type. The first constructor caches everything from config and throws when the bundle id
 * or premium currency is missing. The second clones an existing definition and can replace its
 * reward items with an override list. The Product is not read from config; it has to be assigned
 * through the Product setter before Valid can be true or CostString can show a price.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;

using System;
using System.Collections.Generic;

using UnityEngine.Purchasing;

using Kitty.Managers;
using Kitty.Tracking;

namespace Kitty.DataModel
{
    public class IAPDef : BaseDefinition
    {
        /// <summary>
        /// Used only to report invalid override item ids.
        /// </summary>
        private static Logger logger = LoggerFactory.GetLogger<IAPDef>();

        public const string CONFIG_PATH = "iap";

        /// <summary>
        /// Icon id used when iconassetid is missing from config.
        /// </summary>
        private const string DEFAULT_ICON_ID = "generic-iap-icon";

        public const string ACTIVE_KEY = "active";
        public const string ACTIVE_IN_SHOP_KEY = "activeinshop";
        public const string ONE_TIME_PURCHASE_KEY = "onetimepurchase";
        public const string BUNDLE_ID_KEY = "androidbundleid";

        public const string CATEGORY_ALL = "all";
        public const string CATEGORY_POPULAR = "popular";

        public const string PRODUCT_TYPE_CONSUMABLE = "consumable";
        public const string PRODUCT_TYPE_NON_CONSUMABLE = "nonconsumable";
        public const string PRODUCT_TYPE_SUBSCRIPTION = "subscription";

        public const string DISPLAY_NAME_ID_KEY = "displaynameid";
        public const string DESCRIPTION_ID_KEY = "descriptionid";
        public const string ALL_BANNER_TEXT_ID_KEY = "allbannertextid";
        public const string POPULAR_BANNER_TEXT_ID_KEY = "popularbannertextid";
        public const string PREMIUM_CURRENCY_VALUE_KEY = "premiumcurrencyvalue";
        public const string ICON_ASSET_ID_KEY = "iconassetid";
        public const string POPULAR_OFFERS_DISPLAY_ORDER_KEY = "popularoffersdisplayorder";
        public const string ALL_OFFERS_DISPLAY_ORDER_KEY = "alloffersdisplayorder";
        public const string PRODUCT_TYPE_KEY = "producttype";
        /// <summary>
        /// Format patterns for numbered bonus keys: index 2 gives "bonusitemid2" and
        /// "bonusitemcount2".
        /// </summary>
        public const string BONUS_ITEM_ID_BASE_KEY = "bonusitemid{0}";
        public const string BONUS_ITEM_COUNT_BASE_KEY = "bonusitemcount{0}";
        public const string BUTTON_STYLE_KEY = "buttonstyle";

        /// <summary>
        /// Bonus slots are read from 1 up to this limit, stopping at the first gap.
        /// </summary>
        public const int MAX_BONUS_ITEMS = 5;

        public const string DEFAULT_BUTTON_STYLE = "Normal";

        // By default, IAP will give premium currency and sofcurrency.
        // However, special iaps defined in the overrides file will allow giving of an alternate reward (spawning initial reward chests currently).
        private const string OVERRIDE_ITEMS_KEY = "items";
        private const string OVERRIDE_ITEMS_ID_KEY = "type";
        private const string OVERRIDE_ITEMS_COUNT_KEY = "amount";

        private bool active;
        private bool activeInShop;
        private bool oneTimePurchase;
        private string bundleId;
        private string displayNameId;
        private string descriptionId;
        private string allBannerTextId;
        private string popularBannerTextId;
        private int premiumCurrencyValue;
        private string iconAssetId;
        /// <summary>
        /// Display order in each shop tab; -1, the default, hides the bundle from that tab (see
        /// ShowInAllTab and ShowInPopularTab).
        /// </summary>
        private int popularOffersDisplayOrder;
        private int allOffersDisplayOrder;
        /// <summary>
        /// Maps bonus item id to count; null when config lists no bonus items, so check
        /// HasBonusItems before reading it.
        /// </summary>
        private Dictionary<string, int> bonusItems;
        private string productType;
        private string buttonStyle;

        /// <summary>
        /// Store product matched to this bundle; assigned from outside through the Product
        /// property.
        /// </summary>
        private Product product;

        /// <summary>
        /// e.g. id "starter" reads from "iap.starter"; CacheGSData throws ArgumentException when a
        /// required key is missing.
        /// </summary>
        public IAPDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// Copies every field of original, including the shared Product reference, without
        /// rereading config. The bonus dictionary is copied into a new one, so changes to the clone
        /// leave the original's bonuses intact.
        /// </summary>
        public IAPDef(IAPDef original, IDictionary<string, object> overrideData) : base(original.id)
        {
            this.active = original.active;
            this.activeInShop = original.activeInShop;
            this.oneTimePurchase = original.oneTimePurchase;
            this.bundleId = original.bundleId;
            this.displayNameId = original.displayNameId;
            this.descriptionId = original.descriptionId;
            this.allBannerTextId = original.allBannerTextId;
            this.popularBannerTextId = original.popularBannerTextId;
            this.premiumCurrencyValue = original.premiumCurrencyValue;
            this.iconAssetId = original.iconAssetId;
            this.popularOffersDisplayOrder = original.popularOffersDisplayOrder;
            this.allOffersDisplayOrder = original.allOffersDisplayOrder;
            this.productType = original.productType;
            this.bonusItems = original.bonusItems != null ? 
                new Dictionary<string, int>(original.bonusItems) : null;
            this.buttonStyle = original.buttonStyle;
            this.product = original.product;

            // When overrideData has a non-empty items list, that list replaces bonusItems
            // entirely; otherwise the copied bonuses stay.
            List<object> overrideItems = overrideData.Opt<List<object>>(OVERRIDE_ITEMS_KEY, null);
            Dictionary<string, int> overrideDictionary = new Dictionary<string, int>();

            if (overrideItems != null && overrideItems.Count > 0)
            {
                foreach (object overrideItem in overrideItems)
                {
                    // Entries with no type, or with a type ItemManager does not return a
                    // definition for, are logged and skipped.
                    string itemId = overrideItem.Opt(OVERRIDE_ITEMS_ID_KEY, (string)null);
                    if (String.IsNullOrEmpty(itemId) || ItemManager.GetItemDef(itemId) == null)
                    {
                        logger.Error("Invalid item id from override iap data {0}", itemId);
                        continue;
                    }

                    // amount defaults to 1 when absent.
                    int itemCount = overrideItem.Opt(OVERRIDE_ITEMS_COUNT_KEY, 1);

                    // If the item is PremiumCurrency, assign to premium currency
                    if (itemId == "premium")
                    {
                        // Premium is not kept as a bonus item; it replaces premiumCurrencyValue,
                        // so with two premium entries the last amount wins.
                        premiumCurrencyValue = itemCount;
                    }
                    // If the item is already in the overrides, up the count
                    else if (overrideDictionary.ContainsKey(itemId))
                    {
                        // Repeated ids are summed: entries gem with amount 2 and gem with no
                        // amount give gem = 3.
                        overrideDictionary[itemId] += itemCount;
                    }
                    // Otherwise add new entry
                    else
                    {
                        overrideDictionary.Add(itemId, itemCount);
                    }
                }

                // Assigned even if every entry was skipped, in which case the clone ends with an
                // empty bonus dictionary and HasBonusItems is false.
                bonusItems = overrideDictionary;
            }
        }

        /// <summary>
        /// Reads the flags with false defaults, then required keys that throw ArgumentException,
        /// then optional values with defaults, then the numbered bonus slots.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();
            
            active = Config.Opt<bool>(ACTIVE_KEY, false);
            activeInShop = Config.Opt<bool>(ACTIVE_IN_SHOP_KEY, false);
            oneTimePurchase = Config.Opt<bool>(ONE_TIME_PURCHASE_KEY, false);

            // A missing bundle id aborts construction with ArgumentException.
            if (!this.TryGetConfigProperty(BUNDLE_ID_KEY, out bundleId, true))
            {
                throw new ArgumentException("IAP Def needs bundle Id");
            }

            displayNameId = Config.Opt<string>(DISPLAY_NAME_ID_KEY, null);
            descriptionId = Config.Opt<string>(DESCRIPTION_ID_KEY, null);
            allBannerTextId = Config.Opt<string>(ALL_BANNER_TEXT_ID_KEY, null);
            popularBannerTextId = Config.Opt<string>(POPULAR_BANNER_TEXT_ID_KEY, null);
            premiumCurrencyValue = Config.Opt<int>(PREMIUM_CURRENCY_VALUE_KEY, 0);

            // The premiumcurrencyvalue key must be present; the value from this lookup is the one
            // kept.
            if (!this.TryGetConfigProperty(PREMIUM_CURRENCY_VALUE_KEY, out premiumCurrencyValue, true))
            {
                throw new ArgumentException("IAP Def needs to contain premium currency.");
            }

            // A missing icon id falls back to DEFAULT_ICON_ID.
            if (!this.TryGetConfigProperty(ICON_ASSET_ID_KEY, out iconAssetId, true))
            {
                iconAssetId = DEFAULT_ICON_ID;
            }

            // The -1 defaults hide the bundle from both tabs until an order is configured.
            popularOffersDisplayOrder = Config.Opt<int>(POPULAR_OFFERS_DISPLAY_ORDER_KEY, -1);
            allOffersDisplayOrder = Config.Opt<int>(ALL_OFFERS_DISPLAY_ORDER_KEY, -1);
            // Defaults to consumable; the ProductType property maps this string.
            productType = Config.Opt<string>(PRODUCT_TYPE_KEY, PRODUCT_TYPE_CONSUMABLE);

            // Slots are read in order and the loop stops at the first missing bonusitemidN, so
            // with keys for slots 1 and 3 only slot 1 is read.
            for (int i = 1; i <= MAX_BONUS_ITEMS; ++i)
            {
                string bonusItemId;
                if (this.TryGetConfigProperty(string.Format(BONUS_ITEM_ID_BASE_KEY, i), out bonusItemId, true))
                {
                    if (bonusItems == null)
                    {
                        bonusItems = new Dictionary<string, int>();
                    }

                    int bonusItemCount;
                    // The count defaults to 1 when bonusitemcountN is missing.
                    if (!this.TryGetConfigProperty(string.Format(BONUS_ITEM_COUNT_BASE_KEY, i), out bonusItemCount, true))
                    {
                        bonusItemCount = 1;
                    }
                    // Dictionary.Add throws ArgumentException if two slots name the same item id.
                    bonusItems.Add(bonusItemId, bonusItemCount);
                }
                else
                {
                    break;
                }
            }

            buttonStyle = Config.Opt<string>(BUTTON_STYLE_KEY, DEFAULT_BUTTON_STYLE);
        }

        /// <summary>
        /// Comparison for List.Sort, ascending by all-tab display order; hidden entries at -1 sort
        /// ahead of every shown entry.
        /// </summary>
        public static int SortOnAll(IAPDef a, IAPDef b)
        {
            return a.allOffersDisplayOrder.CompareTo(b.allOffersDisplayOrder);
        }

        /// <summary>
        /// Same ascending ordering, by popular-tab display order.
        /// </summary>
        public static int SortOnPopular(IAPDef a, IAPDef b)
        {
            return a.popularOffersDisplayOrder.CompareTo(b.popularOffersDisplayOrder);
        }

        #region Properties
        /// <summary>
        /// True for any order of 0 or more; the -1 default hides the bundle.
        /// </summary>
        public bool ShowInAllTab
        {
            get
            {
                return allOffersDisplayOrder > -1;
            }
        }

        public bool ShowInPopularTab
        {
            get
            {
                return popularOffersDisplayOrder > -1;
            }
        }

        public bool Active
        {
            get { return active; }
        }

        public bool ActiveInShop
        {
            get { return activeInShop; }
        }

        /// <summary>
        /// A bundle is purchasable only if it is active, a store product is assigned, the bundle id
        /// is set, and, for one-time purchases, ActionTracker has no count recorded under
        /// ActionTrackerKey.
        /// </summary>
        public bool Valid
        {
            get
            {
                return
                    active &&
                    product != null &&
                    !String.IsNullOrEmpty(bundleId) &&
                    (!OneTimePurchase || (OneTimePurchase && ActionTracker.GetTrackCount(ActionTrackerKey) <= 0));
            }
        }

        /// <summary>
        /// e.g. id "starter" gives "bundlespurchased.starter".
        /// </summary>
        public string ActionTrackerKey
        {
            get { return string.Format("{0}.{1}", "bundlespurchased", id); }
        }

        public bool OneTimePurchase
        {
            get { return oneTimePurchase; }
        }

        public string BundleId
        {
            get { return bundleId; }
        }

        public string DisplayNameId
        {
            get { return displayNameId; }
        }

        public string DescriptionId
        {
            get { return descriptionId; }
        }

        public string AllBannerTextId
        {
            get { return allBannerTextId; }
        }

        public string PopularBannerTextId
        {
            get { return popularBannerTextId; }
        }

        public int PremiumCurrencyValue
        {
            get { return premiumCurrencyValue; }
        }

        public string IconAssetId
        {
            get { return iconAssetId; }
        }

        public int PopularOffersDisplayOrder
        {
            get { return popularOffersDisplayOrder; }
        }

        public int AllOffersDisplayOrder
        {
            get { return allOffersDisplayOrder; }
        }

        public bool HasBonusItems
        {
            get
            {
                return bonusItems != null && bonusItems.Count > 0;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, and may be null.
        /// </summary>
        public Dictionary<string, int> BonusItems
        {
            get { return bonusItems; }
        }

        /// <summary>
        /// Returns "Invalid" until Product is set, otherwise the store's localized price string.
        /// </summary>
        public string CostString
        {
            get
            {
                if (product == null)
                {
                    return "Invalid";
                }

                return product.metadata.localizedPriceString;
            }
        }

        public Product Product
        {
            get { return product; }
            set { product = value; }
        }

        /// <summary>
        /// Maps the configured string to Unity's ProductType; an unrecognised value falls back to
        /// Consumable, the same as the default.
        /// </summary>
        public ProductType ProductType
        {
            get
            {
                switch (productType)
                {
                    case PRODUCT_TYPE_CONSUMABLE:
                        return ProductType.Consumable;
                    case PRODUCT_TYPE_NON_CONSUMABLE:
                        return ProductType.NonConsumable;
                    case PRODUCT_TYPE_SUBSCRIPTION:
                        return ProductType.Subscription;
                    default:
                        return ProductType.Consumable;
                }
            }
        }

        public string ButtonStyle
        {
            get { return buttonStyle; }
        }
        #endregion
    }
}
