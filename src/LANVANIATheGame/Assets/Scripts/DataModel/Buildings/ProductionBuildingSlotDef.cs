/*
 * Slot limits and costs for production buildings, read from "productionbuildingslots.<id>", with
 * "default" available as an id constant. CacheGSData stores the total and free slot counts and
 * builds one SlotCostDef per numbered pair of cost keys. GetNextProductionBuildingSlotCostDef maps
 * a current queue size onto that cost list. The nested SlotCostDef holds a soft currency amount
 * and a premium currency amount.
 */
using System.Collections.Generic;
using UnityEngine;
using Kitty.DataModel;
using gs.data;

namespace Kitty.DataModel.Buildings
{
    public class ProductionBuildingSlotDef : BaseDefinition
    {
        private const string TOTAL_SLOTS_KEY = "totalslots";
        private const string FREE_SLOTS_KEY = "freeslots";
        static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ProductionBuildingSlotDef>();

        public const string CONFIG_PATH = "productionbuildingslots";
        public const string DEFAULT_ID = "default";

        int cachedTotalSlots;
        int cachedFreeSlots;

        List<SlotCostDef> extraSlotCosts = new List<SlotCostDef>();

        public ProductionBuildingSlotDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            if (!TryGetConfigProperty(TOTAL_SLOTS_KEY, out cachedTotalSlots))
            {
                logger.Error(string.Format("{0} has invalid total slots.", id));
            }

            if(!TryGetConfigProperty(FREE_SLOTS_KEY, out cachedFreeSlots))
            {
                logger.Error(string.Format("{0} has invalid free slots.", id));
            }

            extraSlotCosts.Clear();
            // Builds TotalSlots - 1 entries from keys numbered from 1 upward. With TotalSlots 5 it
            // reads pairs 1 to 4, and with TotalSlots 0 or 1 the list stays empty.
            for (int i = 1; i < cachedTotalSlots; i++)
            {
                var slotCostDef = SlotCostDef.Create(i, Config);
                if (slotCostDef != null)
                {
                    extraSlotCosts.Add(slotCostDef);
                }
            }
        }

        public SlotCostDef GetNextProductionBuildingSlotCostDef(int currentQueueSize)
        {
            // A queue already at TotalSlots gets null, meaning there is no next slot cost.
            if(currentQueueSize == TotalSlots)
            {
                return null;
            }

            // Find second amount array index
            int costIndex = currentQueueSize - FreeSlots;
            // Slots beyond the free ones index the list. With FreeSlots 2 and queue size 3,
            // costIndex is 1, which is the pair numbered 2. An index past the end reuses the last
            // entry's cost.
            if (costIndex >= extraSlotCosts.Count)
            {
                return extraSlotCosts[extraSlotCosts.Count - 1];
            }

            return extraSlotCosts[costIndex];
        }

        public int TotalSlots
        {
            get
            {
                return cachedTotalSlots;
            }
        }

        public int FreeSlots
        {
            get
            {
                return cachedFreeSlots;
            }
        }

        public class SlotCostDef
        {
            /// <summary>
            /// Format patterns filled with the slot number, so slot 3 reads slotsoftcurrencyamount3
            /// and slotpremiumcurrencyamount3.
            /// </summary>
            private const string SOFT_CURRENCY_AMOUNT_KEY = "slotsoftcurrencyamount{0}";
            private const string PREMIUM_CURRENCY_AMOUNT_KEY = "slotpremiumcurrencyamount{0}";

            int cachedSoftCurrencyAmount = 0;
            int cachedPremiumCurrencyAmount = 0;

            public SlotCostDef(int softCurrencyAmount, int premiumCurrencyAmount)
            {
                cachedSoftCurrencyAmount = softCurrencyAmount;
                cachedPremiumCurrencyAmount = premiumCurrencyAmount;
            }

            /// <summary>
            /// Always returns a new instance, reading both amounts for the given number from data.
            /// </summary>
            public static SlotCostDef Create(int count, Dictionary<string,object> data)
            {
                var softCurrencyAmount = data.Opt<int>(string.Format(SOFT_CURRENCY_AMOUNT_KEY, count));
                var premiumCurrencyAmount = data.Opt<int>(string.Format(PREMIUM_CURRENCY_AMOUNT_KEY, count));
                return new SlotCostDef(softCurrencyAmount, premiumCurrencyAmount);
            }

            public int SoftCurrencyAmount
            {
                get
                {
                    return cachedSoftCurrencyAmount;
                }
            }

            public int PremiumCurrencyAmount
            {
                get
                {
                    return cachedPremiumCurrencyAmount;
                }
            }
        }
    }
}
