/*
 * Loads one daily-quest offer from config under dq_offer.<id> and exposes it through read-only
 * properties. The constructor builds the path and then calls CacheGSData, which reads every key
 * into private fields that the properties simply return. Missing required values (weight, the
 * count and discount bounds, the order-type flag and the description loc id) are only logged, so
 * construction still succeeds. Optional numeric limits fall back to EMPTY_INT. Up to six item
 * slots each hold an item id, a quest id and a max.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;

using Kitty.Managers;

namespace Kitty.DataModel.DailyQuests
{
    public class DailyQuestsOfferDef : BaseDefinition
    {
        /// <summary>
        /// Shared by all offers; used only to report missing config keys, tagged with the offer id.
        /// </summary>
        private static Logger logger = LoggerFactory.GetLogger<DailyQuestsOfferDef>();

        public const string CONFIG_PATH = "dq_offer";
        /// <summary>
        /// Marker for "not configured": LevelMax and Item1Max through Item6Max take this value when
        /// their key is absent, so callers should test for -1 rather than 0.
        /// </summary>
        public const int EMPTY_INT = -1;

        /// <summary>
        /// Config key names read from the offer's node; the item slots follow the pattern itemN,
        /// questidN, maxN for N from 1 to 6.
        /// </summary>
        private const string OFFER_WEIGHT = "weight";
        private const string OFFER_QUESTID_OVERALL = "questidoverall";
        private const string OFFER_LEVEL_MAX = "levelmax";
        private const string OFFER_NUM_MIN = "nummin";
        private const string OFFER_NUM_MAX = "nummax";
        private const string OFFER_DISCOUNT_MIN = "discountmin";
        private const string OFFER_DISCOUNT_MAX = "discountmax";
        private const string OFFER_USE_ORDER_TYPE = "useordertype";
        private const string OFFER_DESCRIPTION_LOC_ID = "descriptionlocid";
        private const string OFFER_ITEM_1 = "item1";
        private const string OFFER_ITEM_1_QUEST = "questid1";
        private const string OFFER_ITEM_1_MAX = "max1";
        private const string OFFER_ITEM_2 = "item2";
        private const string OFFER_ITEM_2_QUEST = "questid2";
        private const string OFFER_ITEM_2_MAX = "max2";
        private const string OFFER_ITEM_3 = "item3";
        private const string OFFER_ITEM_3_QUEST = "questid3";
        private const string OFFER_ITEM_3_MAX = "max3";
        private const string OFFER_ITEM_4 = "item4";
        private const string OFFER_ITEM_4_QUEST = "questid4";
        private const string OFFER_ITEM_4_MAX = "max4";
        private const string OFFER_ITEM_5 = "item5";
        private const string OFFER_ITEM_5_QUEST = "questid5";
        private const string OFFER_ITEM_5_MAX = "max5";
        private const string OFFER_ITEM_6 = "item6";
        private const string OFFER_ITEM_6_QUEST = "questid6";
        private const string OFFER_ITEM_6_MAX = "max6";

        /// <summary>
        /// Cached copies of the config values, filled by CacheGSData and returned unchanged by the
        /// properties below.
        /// </summary>
        private int cachedWeight;
        private string cachedQuestIDOverall;
        private int cachedLevelMax;
        private int cachedNumMin;
        private int cachedNumMax;
        private int cachedDiscountMin;
        private int cachedDiscountMax;
        private bool cachedUseOrderType;

        private string cachedDescritionLocId;

        /// <summary>
        /// Six parallel item slots. Only slot 1 is checked, and only when the offer is not a
        /// use-order type; slots 2 to 6 may be empty without any log.
        /// </summary>
        private string cachedItem1;
        private string cachedItem1Quest;
        private int cachedItem1Max;
        private string cachedItem2;
        private string cachedItem2Quest;
        private int cachedItem2Max;
        private string cachedItem3;
        private string cachedItem3Quest;
        private int cachedItem3Max;
        private string cachedItem4;
        private string cachedItem4Quest;
        private int cachedItem4Max;
        private string cachedItem5;
        private string cachedItem5Quest;
        private int cachedItem5Max;
        private string cachedItem6;
        private string cachedItem6Quest;
        private int cachedItem6Max;

        /// <summary>
        /// Builds the config path from the id, e.g. id "daily1" gives "dq_offer.daily1", and then
        /// caches every value, so a new instance is populated on return.
        /// </summary>
        public DailyQuestsOfferDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// Reads keys in a fixed order and never throws on bad data: each failure either logs an
        /// error, is ignored, or substitutes EMPTY_INT. Unlike FishItemDef and IAPDef, it does not
        /// call base.CacheGSData first.
        /// </summary>
        protected override void CacheGSData()
        {
            // Weight has no fallback; a failed lookup is logged and the field keeps whatever
            // TryGetConfigProperty assigned.
            if (!this.TryGetConfigProperty(OFFER_WEIGHT, out cachedWeight, true))
            {
                logger.Error("Task Offer {0} has invalid weight", id);
            }

            // The overall quest id is optional; the lookup result is ignored, so its absence is
            // not logged.
            this.TryGetConfigProperty(OFFER_QUESTID_OVERALL, out cachedQuestIDOverall, true);

            // A missing levelmax is stored as -1 instead of being logged.
            if (!this.TryGetConfigProperty(OFFER_LEVEL_MAX, out cachedLevelMax, true))
            {
                cachedLevelMax = EMPTY_INT;
            }

            // The count and discount bounds are each required, but a missing one is only logged,
            // and the min and max pairs are not compared with each other here.
            if (!this.TryGetConfigProperty(OFFER_NUM_MIN, out cachedNumMin, true))
            {
                logger.Error("Task Offer {0} has invalid num min", id);
            }

            if (!this.TryGetConfigProperty(OFFER_NUM_MAX, out cachedNumMax, true))
            {
                logger.Error("Task Offer {0} has invalid num max", id);
            }

            if (!this.TryGetConfigProperty(OFFER_DISCOUNT_MIN, out cachedDiscountMin, true))
            {
                logger.Error("Task Offer {0} has invalid discount min", id);
            }

            if (!this.TryGetConfigProperty(OFFER_DISCOUNT_MAX, out cachedDiscountMax, true))
            {
                logger.Error("Task Offer {0} has invalid discount max", id);
            }

            // The order-type flag has to be read before item1 below, because the item1 check
            // consults cachedUseOrderType.
            if (!this.TryGetConfigProperty(OFFER_USE_ORDER_TYPE, out cachedUseOrderType, true))
            {
                logger.Error("Task Offer {0} has invalid use order type", id);
            }

            if (!this.TryGetConfigProperty(OFFER_DESCRIPTION_LOC_ID, out cachedDescritionLocId, true))
            {
                logger.Error("Task Offer {0} has invalid description loc id", id);
            }

            // The lookup runs first in every case and fills cachedItem1; the error fires only when
            // item1 is missing and the offer is not a use-order type. Example: useordertype true
            // with no item1 logs nothing, while useordertype false with no item1 logs the error.
            if (!this.TryGetConfigProperty(OFFER_ITEM_1, out cachedItem1, true) && (cachedUseOrderType == false))
            {
                logger.Error("Task Offer {0} is not a use order type, and must have at least one item id", id);
            }
            // Each slot's quest id is optional and is skipped silently when absent.
            this.TryGetConfigProperty(OFFER_ITEM_1_QUEST, out cachedItem1Quest, true);
            // A slot's max falls back to EMPTY_INT when absent; the same rule applies to slots 1
            // to 6.
            if (!this.TryGetConfigProperty(OFFER_ITEM_1_MAX, out cachedItem1Max, true))
            {
                cachedItem1Max = EMPTY_INT;
            }

            // Slots 2 to 6 repeat slot 1's pattern without the required-item check, so any of them
            // may be missing.
            this.TryGetConfigProperty(OFFER_ITEM_2, out cachedItem2, true);
            this.TryGetConfigProperty(OFFER_ITEM_2_QUEST, out cachedItem2Quest, true);
            if (!this.TryGetConfigProperty(OFFER_ITEM_2_MAX, out cachedItem2Max, true))
            {
                cachedItem2Max = EMPTY_INT;
            }

            this.TryGetConfigProperty(OFFER_ITEM_3, out cachedItem3, true);
            this.TryGetConfigProperty(OFFER_ITEM_3_QUEST, out cachedItem3Quest, true);
            if (!this.TryGetConfigProperty(OFFER_ITEM_3_MAX, out cachedItem3Max, true))
            {
                cachedItem3Max = EMPTY_INT;
            }

            this.TryGetConfigProperty(OFFER_ITEM_4, out cachedItem4, true);
            this.TryGetConfigProperty(OFFER_ITEM_4_QUEST, out cachedItem4Quest, true);
            if (!this.TryGetConfigProperty(OFFER_ITEM_4_MAX, out cachedItem4Max, true))
            {
                cachedItem4Max = EMPTY_INT;
            }

            this.TryGetConfigProperty(OFFER_ITEM_5, out cachedItem5, true);
            this.TryGetConfigProperty(OFFER_ITEM_5_QUEST, out cachedItem5Quest, true);
            if (!this.TryGetConfigProperty(OFFER_ITEM_5_MAX, out cachedItem5Max, true))
            {
                cachedItem5Max = EMPTY_INT;
            }

            this.TryGetConfigProperty(OFFER_ITEM_6, out cachedItem6, true);
            this.TryGetConfigProperty(OFFER_ITEM_6_QUEST, out cachedItem6Quest, true);
            if (!this.TryGetConfigProperty(OFFER_ITEM_6_MAX, out cachedItem6Max, true))
            {
                cachedItem6Max = EMPTY_INT;
            }
        }



        #region Properties
        public int Weight
        {
            get { return cachedWeight; }
        }
        public string QuestIDOVerall
        {
            get { return cachedQuestIDOverall; }
        }
        /// <summary>
        /// -1 (EMPTY_INT) when levelmax was absent from config.
        /// </summary>
        public int LevelMax
        {
            get { return cachedLevelMax; }
        }
        public int NumMin
        {
            get { return cachedNumMin; }
        }
        public int NumMax
        {
            get { return cachedNumMax; }
        }
        public int DiscountMin
        {
            get { return cachedDiscountMin; }
        }
        public int DiscountMax
        {
            get { return cachedDiscountMax; }
        }
        public bool UseOrderType
        {
            get { return cachedUseOrderType; }
        }
        /// <summary>
        /// May be unset for use-order-type offers; see the item1 check in CacheGSData.
        /// </summary>
        public string Item1
        {
            get { return cachedItem1; }
        }
        public string Item1Quest
        {
            get { return cachedItem1Quest; }
        }
        /// <summary>
        /// Item1Max through Item6Max are EMPTY_INT when their maxN key is absent.
        /// </summary>
        public int Item1Max
        {
            get { return cachedItem1Max; }
        }
        public string Item2
        {
            get { return cachedItem2; }
        }
        public string Item2Quest
        {
            get { return cachedItem2Quest; }
        }
        public int Item2Max
        {
            get { return cachedItem2Max; }
        }
        public string Item3
        {
            get { return cachedItem3; }
        }
        public string Item3Quest
        {
            get { return cachedItem3Quest; }
        }
        public int Item3Max
        {
            get { return cachedItem3Max; }
        }
        public string Item4
        {
            get { return cachedItem4; }
        }
        public string Item4Quest
        {
            get { return cachedItem4Quest; }
        }
        public int Item4Max
        {
            get { return cachedItem4Max; }
        }
        public string Item5
        {
            get { return cachedItem5; }
        }
        public string Item5Quest
        {
            get { return cachedItem5Quest; }
        }
        public int Item5Max
        {
            get { return cachedItem5Max; }
        }
        public string Item6
        {
            get { return cachedItem6; }
        }
        public string Item6Quest
        {
            get { return cachedItem6Quest; }
        }
        public int Item6Max
        {
            get { return cachedItem6Max; }
        }

        /// <summary>
        /// Read from descriptionlocid; a missing key is logged at load time but given no default.
        /// </summary>
        public string DescriptionLocId
        {
            get { return cachedDescritionLocId; }
        }
        #endregion
    }
}
