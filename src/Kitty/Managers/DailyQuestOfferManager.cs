using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.DataModel.DailyQuests;

namespace Kitty.Managers
{
    /// <summary>
    /// Picks the daily quest offer: an item sold at a discount for premium currency once the day's daily quests
    /// are done. An offer definition (config "dq_offer") is drawn by Weight among those open to the player (level
    /// at most LevelMax, QuestIDOVerall completed), then one of its items 1-6 whose quest is completed, a count
    /// between NumMin and NumMax (at most the item's max, when set) and a discount between DiscountMin and
    /// DiscountMax percent. When no definition fits, the offer comes from dq_config's backup loot table.
    /// </summary>
    public class DailyQuestOfferManager
    {
        /// <summary>An item offered at a discount (percent) off its premium currency cost.</summary>
        public class Offer
        {
            public Offer(ItemManager.ItemVO itemVO, int discount, string offerTypeId)
            {
                ItemVO = itemVO;
                Discount = discount;
                OfferTypeId = offerTypeId;
            }

            public ItemManager.ItemVO ItemVO { get; private set; }

            public int Discount { get; private set; }

            /// <summary>The offer definition's id; null for an offer from the backup loot table.</summary>
            public string OfferTypeId { get; private set; }

            public int FullPrice
            {
                get { return ItemVO.ItemDef == null ? 0 : ItemVO.ItemDef.PremiumCurrencyCost * ItemVO.Quantity; }
            }

            public int DiscountPrice
            {
                get { return System.Math.Max(FullPrice - (FullPrice * Discount + 99) / 100, 0); }
            }
        }

        private static readonly Logger logger = LoggerFactory.GetLogger<DailyQuestOfferManager>();

        private readonly List<DailyQuestsOfferDef> offerDefs;
        private readonly DailyQuestsConfigDef config;

        public DailyQuestOfferManager()
        {
            IDictionary<string, object> defs = Data.Opt<IDictionary<string, object>>(GS.Api.Config, DailyQuestsOfferDef.CONFIG_PATH, null);
            offerDefs = defs == null ? new List<DailyQuestsOfferDef>() : defs.Keys.Select(id => new DailyQuestsOfferDef(id)).ToList();
            config = new DailyQuestsConfigDef(Data.Opt<IDictionary<string, object>>(GS.Api.Config, DailyQuestsConfigDef.CONFIG_PATH, null));
        }

        /// <summary>A new offer, or null when neither a definition nor the backup loot table gives one.</summary>
        public Offer GetOffer()
        {
            int level = PlayerModel.Instance.Level;
            List<DailyQuestsOfferDef> open = offerDefs
                .Where(def => def.Weight > 0
                    && (def.LevelMax == DailyQuestsOfferDef.EMPTY_INT || level <= def.LevelMax)
                    && QuestDone(def.QuestIDOVerall)
                    && Items(def).Any())
                .ToList();
            if (open.Count > 0)
            {
                int roll = UnityEngine.Random.Range(0, open.Sum(def => def.Weight));
                foreach (DailyQuestsOfferDef def in open)
                {
                    roll -= def.Weight;
                    if (roll < 0)
                    {
                        List<KeyValuePair<string, int>> items = Items(def).ToList();
                        KeyValuePair<string, int> item = items[UnityEngine.Random.Range(0, items.Count)];
                        int count = UnityEngine.Random.Range(def.NumMin, def.NumMax + 1);
                        if (item.Value != DailyQuestsOfferDef.EMPTY_INT)
                        {
                            count = System.Math.Min(count, item.Value);
                        }
                        int discount = UnityEngine.Random.Range(def.DiscountMin, def.DiscountMax + 1);
                        return new Offer(new ItemManager.ItemVO(item.Key, System.Math.Max(count, 1)), discount, def.Id);
                    }
                }
            }

            if (string.IsNullOrEmpty(config.BackupLoottable))
            {
                logger.Error("No daily quest offer fits and there is no backup loot table");
                return null;
            }
            LootModel loot = LootManager.GetLoot(config.BackupLoottable).FirstOrDefault();
            if (loot == null)
            {
                logger.Error("The backup loot table {0} gave nothing", config.BackupLoottable);
                return null;
            }
            int backupDiscount = UnityEngine.Random.Range(config.BackupLoottableDiscountMin, config.BackupLoottableDiscountMax + 1);
            return new Offer(new ItemManager.ItemVO(loot.ItemId, loot.Count), backupDiscount, null);
        }

        /// <summary>The localization id of an offer's description (the backup one for offers without a definition).</summary>
        public string GetDailyQuestOfferDescription(string offerTypeId)
        {
            DailyQuestsOfferDef def = offerDefs.FirstOrDefault(d => d.Id == offerTypeId);
            return def != null ? def.DescriptionLocId : config.BackupLoottableDescription;
        }

        // The definition's items (id, max count) whose quest is completed.
        private static IEnumerable<KeyValuePair<string, int>> Items(DailyQuestsOfferDef def)
        {
            string[] ids = { def.Item1, def.Item2, def.Item3, def.Item4, def.Item5, def.Item6 };
            string[] quests = { def.Item1Quest, def.Item2Quest, def.Item3Quest, def.Item4Quest, def.Item5Quest, def.Item6Quest };
            int[] maxima = { def.Item1Max, def.Item2Max, def.Item3Max, def.Item4Max, def.Item5Max, def.Item6Max };
            for (int i = 0; i < ids.Length; i++)
            {
                if (!string.IsNullOrEmpty(ids[i]) && QuestDone(quests[i]))
                {
                    yield return new KeyValuePair<string, int>(ids[i], maxima[i]);
                }
            }
        }

        private static bool QuestDone(string questId)
        {
            return string.IsNullOrEmpty(questId) || PlayerModel.SkipQuests || KittyQuestManager.IsQuestCompleted(questId);
        }
    }
}
