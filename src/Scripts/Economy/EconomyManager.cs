using System.Collections.Generic;
using System.Linq;

using gs;
using gs.data;

using Kitty.DataModel;
using Kitty.Timing;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Managers
{
    public class EconomyManager
    {
        /// <summary>
        /// These values are passed as rushCategory to GetRushCost. A category with no entry in
        /// rushcurvemultipliers gets multiplier 1.
        /// </summary>
        public static class RushCategory
        {
            /// <summary>
            /// Used to rush Production Times for buildings
            /// </summary>
            public const string Production = "production";

            /// <summary>
            /// Used to rush Building Construction Times for buildings
            /// </summary>
            public const string BuildingConstruction = "building-construction";

            public const string BuildingRepairing = "building-repairing";

            /// <summary>
            /// Used to rush Cooldown for the orders
            /// </summary>
            public const string TrainCooldown = "train-cooldown";

            public const string TimedOrderCooldown = "timed-order-cooldown";

            /// <summary>
            /// Used to rush the final unlock animation for new game features.
            /// </summary>
            public const string GeneralFeatureUnlock = "general-feature-unlock";

            public const string ClanCompetitionTaskCooldown = "clan-comp-task-cooldown";
            public const string ShindigOrderCooldown = "shindig-order-cooldown";

            /// <summary>
            /// Unless rushcurvemultipliers defines "none", this category rushes at multiplier 1.
            /// </summary>
            public const string None = "none";
        }

        public const int DEFAULT_PREMIUM_CURRENCY_AMOUNT = 1;

        /// <summary>
        /// The rush curve def data.
        /// </summary>
        private static RushCurveDef rushCurveDef;

        /// <summary>
        /// A mapping of RushType -> RushCurveMultiplierDef.
        /// </summary>
        private static Dictionary<string, RushCurveMultiplierDef> rushCurveMultiplierDefMap = new Dictionary<string, RushCurveMultiplierDef>();

        /// <summary>
        /// A mapping of currency type code -> Premium currency conversion ration.
        /// </summary>
        private static Dictionary<string, CurrencyConversionDef> currencyConversionDefMap = new Dictionary<string, CurrencyConversionDef>();

        private static SoftCurrencyConversionCurveDef softCurrencyConversionCurveDef;

        /// <summary>
        /// The reference of the logger.
        /// </summary>
        private static gs.log.Logger logger = LoggerFactory.GetLogger<Kitty.Utils.DefaultLogger>();

        /// <summary>
        /// Initialise a new instance of the <see cref="EconomyManager"/> class.
        /// </summary>
        public EconomyManager()
        { }

        /// <summary>
        /// Load the definitions.
        /// </summary>
        public static void LoadDefs()
        {
            // The multiplier map is reused across loads, so it is cleared before refilling. Add
            // throws if two defs share an Id.
            rushCurveMultiplierDefMap.Clear();
            rushCurveDef = null;
            softCurrencyConversionCurveDef = null;

            var rushCurveMultipliers = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "rushcurvemultipliers");
            foreach (var key in rushCurveMultipliers.Keys)
            {
                RushCurveMultiplierDef rushCurveMultiplierDef = new RushCurveMultiplierDef(key);
                rushCurveMultiplierDefMap.Add(rushCurveMultiplierDef.Id, rushCurveMultiplierDef);
            }

            rushCurveDef = new RushCurveDef(null);
            softCurrencyConversionCurveDef = new SoftCurrencyConversionCurveDef(null);
            // This section is optional. Without it the map is empty, and every currency other than
            // premium converts to 0 with an error.
            var conversions = Data.Opt<Dictionary<string, object>>(KittyDataManager.Config,
                                       "currencyconversions",
                                       (Dictionary<string, object>)Data.Obj());

            // The map is replaced rather than cleared. A value that is not a dictionary reaches
            // CurrencyConversionDef as null.
            currencyConversionDefMap = conversions.ToDictionary(
                kvp => kvp.Key,
                kvp => new CurrencyConversionDef(kvp.Value as Dictionary<string, object>));
        }

        /// <summary>
        /// Clears the loaded rush definitions.
        /// </summary>
        public static void Dispose()
        {
            // currencyConversionDefMap is left as it is here; only LoadDefs replaces it.
            rushCurveMultiplierDefMap.Clear();
            rushCurveDef = null;
            softCurrencyConversionCurveDef = null;
        }

        /// <summary>
        /// Gets the rush curve multiplier for the specified rush category.
        /// </summary>
        /// <param name="rushCategory">The rush category to retrieve the multiplier for.</param>
        public static RushCurveMultiplierDef GetRushCurveMultiplierDef(string rushCategory)
        {
            RushCurveMultiplierDef result = null;
            if (!rushCurveMultiplierDefMap.TryGetValue(rushCategory, out result))
            {
                logger.Warn("No rush multiplier found for category '{0}'!", rushCategory);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Gets the cost of rushing the specified timer.
        /// </summary>
        /// <param name="rushCategory">The category of rush to calculate for.</param>
        /// <param name="timer">The timer to calculate the cost for.</param>
        public static int GetRushCost(string rushCategory, ITimer timer)
        {
            // Milliseconds become whole seconds by truncation: 1999 becomes 1.
            return GetRushCost(rushCategory, timer.TimeRemaining / 1000L);
        }

        /// <summary>
        /// Gets the cost of rushing the specified duration.
        /// </summary>
        /// <param name="rushCategory">The category of rush to calculate for.</param>
        /// <param name="secondsRemaining">The duration (in seconds) to calculate for.</param>
        public static int GetRushCost(string rushCategory, long secondsRemaining)
        {
            // epsilon fix
            secondsRemaining = System.Math.Max(0, secondsRemaining);
            // get the rush multiplier for the category
            float rushMultiplier = 1.0f;
            // The multiplier is looked up before the curve check, so a missing category logs a
            // warning even when the curve is empty. It can depend on the remaining seconds.
            RushCurveMultiplierDef rushCurveMultiplierDef = GetRushCurveMultiplierDef(rushCategory);
            if (rushCurveMultiplierDef != null)
            {
                rushMultiplier = rushCurveMultiplierDef.GetMultiplier(secondsRemaining);
            }

            // The cost is zero when the curve is missing or empty, whatever the multiplier.
            if (rushCurveDef == null || rushCurveDef.CurveEntries.Count == 0)
            {
                logger.Warn("Rush curve is null or empty, returning 0!");
                return 0;
            }

            // now calculate the base rush cost.
            for (int i = 0; i < rushCurveDef.CurveEntries.Count; i++)
            {
                RushCurveDef.RushCurveEntryDef entry = rushCurveDef.CurveEntries[i];
                // Entries must be sorted by ascending Time. The scan stops at the first entry
                // whose Time is at least the remaining seconds.
                if (secondsRemaining == entry.Time)
                {
                    // found an exact match so we're done
                    return Mathf.FloorToInt(entry.PremiumCurrency * rushMultiplier);
                }
                else if (secondsRemaining < entry.Time)
                {
                    // Times below the first entry cost that entry's full price; the curve never
                    // interpolates down to zero.
                    if (i == 0)
                    {
                        // just return the first entry cost
                        return Mathf.FloorToInt(entry.PremiumCurrency * rushMultiplier);
                    }

                    // lerp!!
                    // need to lerp between the current price and the one before it since out selected time is less!
                    RushCurveDef.RushCurveEntryDef lastEntry = rushCurveDef.CurveEntries[i - 1];
                    // Sorted entries keep the divisor positive. With entries (60 s, 10) and (3600
                    // s, 100), 1830 s gives t = 0.5 and a price of 55, which is floored after
                    // applying the multiplier.
                    float t = ((float)(secondsRemaining - lastEntry.Time)) / ((float)(entry.Time - lastEntry.Time));
                    float rushPrice = Mathf.Lerp(lastEntry.PremiumCurrency, entry.PremiumCurrency, t);
                    return Mathf.FloorToInt(rushPrice * rushMultiplier);
                }
            }

            // if we got here, time is greater any entry in the rush curve; so, we just return the last entry.
            RushCurveDef.RushCurveEntryDef lastCurveEntry = rushCurveDef.CurveEntries[rushCurveDef.CurveEntries.Count - 1];
            // Times beyond the last entry are capped at its price.
            return Mathf.FloorToInt(lastCurveEntry.PremiumCurrency * rushMultiplier);
        }

        /// <summary>
        /// Returns the amount of premium currency you get for giving away this amount of this currency.
        /// </summary>
        /// <param name="currency">The currency to convert.</param>
        /// <param name="amount">The source currency amount.</param>
        public static int GetPremiumValueForCurrency(string currency, int amount)
        {
            // Premium converts one to one. Soft is refused and yields 0.
            switch (currency)
            {
                case "premium":
                    return amount;
                case "soft":
                    logger.Error("Using GetPremiumValueForCurrency with coins is not implemented.  Use GetPremiumCurrencyCostForSoftCurrencyDelta() instead.");
                    return 0;
            }

            CurrencyConversionDef def;
            if (currencyConversionDefMap.TryGetValue(currency, out def))
            {
                // The cast drops any fraction: a value of 0.25 for 10 units gives 2.
                return (int)(def.PremiumValue * amount);
            }
            else
            {
                logger.Error("No currency conversion defined for currency of type {0}", currency);
                return 0;
            }
        }
        
        /// <summary>
        /// Will return the cost of the coins currency bundle at the given coins amount + premium amount
        /// </summary>
        /// <param name="softCurrencyCost">The coins amount.</param>
        /// <param name="premiumCurrencyCost">The premium currency amount.</param>
        /// <returns>The premium currency cost for the coins the player is missing.</returns>
        public static int GetPremiumCurrencyCostForSoftCurrencyDelta(long softCurrencyCost, long premiumCurrencyCost)
        {
            // This early 0, like the empty-curve 0 below, bypasses the minimum of 1 applied by
            // GetFinalPremiumCurrencyCost.
            if (softCurrencyCost <= 0)
            {
                return 0;
            }

            int playerBalance = DataModel.PlayerModel.Instance.CurrencyBalance("soft", null);
            int deltaBalance = (int)softCurrencyCost - playerBalance;
            // This is the fraction of the cost the player lacks, clamped to 0..1. A cost of 1000
            // with a balance of 250 gives 0.75. A balance that covers the cost gives 0, which
            // still goes through the curve.
            float deltaPercent = Mathf.Clamp01((float)deltaBalance / (float)softCurrencyCost);

            

            if (softCurrencyConversionCurveDef == null || softCurrencyConversionCurveDef.CurveEntries.Count == 0)
            {
                logger.Warn("Soft currency conversion curve is null or empty, returning 0!");
                return 0;
            }

            // now calculate the base cost.
            for (int i = 0; i < softCurrencyConversionCurveDef.CurveEntries.Count; i++)
            {
                SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef entry = softCurrencyConversionCurveDef.CurveEntries[i];
                // Entries must be sorted by ascending RelativeSoftCurrencyPerc. The first entry at
                // or above deltaPercent decides the cost.
                if (deltaPercent == entry.RelativeSoftCurrencyPerc)
                {
                    // found an exact match so we're done
                    return GetFinalPremiumCurrencyCost(premiumCurrencyCost * entry.PremiumCurrencyCostPerc);
                }
                else if (deltaPercent < entry.RelativeSoftCurrencyPerc)
                {
                    if (i == 0)
                    {
                        // just return the first entry cost
                        return GetFinalPremiumCurrencyCost(premiumCurrencyCost * entry.PremiumCurrencyCostPerc);
                    }

                    // lerp!!
                    // need to lerp between the current percentage and the one before it since our selected percentage is less!
                    SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef lastEntry = softCurrencyConversionCurveDef.CurveEntries[i - 1];
                    
                    // With entries (0.5, 0.6) and (1.0, 1.0), a deltaPercent of 0.75 gives t = 0.5
                    // and 0.8 of premiumCurrencyCost, so 20 becomes 16.
                    float t = (deltaPercent - lastEntry.RelativeSoftCurrencyPerc) / (entry.RelativeSoftCurrencyPerc - lastEntry.RelativeSoftCurrencyPerc);
                    float percentOfCurrency = Mathf.Lerp(lastEntry.PremiumCurrencyCostPerc, entry.PremiumCurrencyCostPerc, t);
                    return GetFinalPremiumCurrencyCost(premiumCurrencyCost * percentOfCurrency);
                }
            }

            // if we got here, the percentage is greater than any entry in the curve; so, we just return the last entry.
            SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef lastCurveEntry = softCurrencyConversionCurveDef.CurveEntries[softCurrencyConversionCurveDef.CurveEntries.Count - 1];
            return GetFinalPremiumCurrencyCost(premiumCurrencyCost * lastCurveEntry.PremiumCurrencyCostPerc);
        }

        private static int GetFinalPremiumCurrencyCost(float value)
        {
            int floored = Mathf.FloorToInt(value);
            // The value is floored, then anything below 1 is raised to 1: 0.4 gives 1, and 7.9
            // gives 7.
            return Mathf.Clamp(floored, 1, floored);
        }
    }
}
