/*
 * Loads a soft-currency conversion curve from the config list at softcurrencyconversioncurve or
 * softcurrencyconversioncurve.<id>. Each list element becomes an entry pairing a relative
 * soft-currency fraction with a premium-cost fraction, both stored as whole-number percentages in
 * config. Entries are kept in config order and exposed through CurveEntries.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;

using System;
using System.Collections.Generic;

using Kitty.Managers;

namespace Kitty.DataModel
{
    public class SoftCurrencyConversionCurveDef : BaseDefinition
    {
        public class SoftCurrencyConversionCurveEntryDef
        {
            // The gs db can not have decimals, so we explicitly convert into percentages here.
            public const string RELATIVE_SOFT_CURRENCY_PERC_KEY = "relativesoftcurrencyperc";
            public const string PREMIUM_CURRENCY_COST_PERC_KEY = "premiumcurrencycostperc";

            private float cachedRelativeSoftCurrencyPerc;
            private float cachedPremiumCurrencyCostPerc;

            public SoftCurrencyConversionCurveEntryDef(object entryData)
            {
                // Values are read as integers and scaled by 0.01, so 150 becomes 1.5 and a missing
                // key becomes 0.
                cachedRelativeSoftCurrencyPerc = entryData.Opt<long>(RELATIVE_SOFT_CURRENCY_PERC_KEY, 0) * 0.01f;
                cachedPremiumCurrencyCostPerc = entryData.Opt<long>(PREMIUM_CURRENCY_COST_PERC_KEY, 0) * 0.01f;
            }

            public float RelativeSoftCurrencyPerc
            {
                get { return cachedRelativeSoftCurrencyPerc; }
            }

            public float PremiumCurrencyCostPerc
            {
                get { return cachedPremiumCurrencyCostPerc; }
            }
        }

        public const string CONFIG_PATH = "softcurrencyconversioncurve";

        /// <summary>
        /// This public field and the CurveEntries property return the same list.
        /// </summary>
        public List<SoftCurrencyConversionCurveEntryDef> curveEntries = new List<SoftCurrencyConversionCurveEntryDef>();

        private static Logger logger = LoggerFactory.GetLogger<SoftCurrencyConversionCurveDef>();

        public SoftCurrencyConversionCurveDef(string id) : base(id)
        {
            // A null or empty id reads the root path; otherwise the id is appended after a dot.
            fullConfigPath = CONFIG_PATH + (!String.IsNullOrEmpty(id) ? "." + id : String.Empty);
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            // A missing path is only logged; Data.Get below still runs.
            if (!KittyDataManager.Config.ContainsKey(fullConfigPath))
            {
                logger.Error("Path {0} missing from config.", fullConfigPath);
            }

            List<object> curveData = gs.data.Data.Get<List<object>>(KittyDataManager.Config, fullConfigPath);

            // One entry is appended per list element, in config order.
            foreach (object entryData in curveData)
            {
                SoftCurrencyConversionCurveEntryDef entryDef = new SoftCurrencyConversionCurveEntryDef(entryData);
                curveEntries.Add(entryDef);
            }
        }

        #region Properties
        public List<SoftCurrencyConversionCurveEntryDef> CurveEntries
        {
            get { return curveEntries; }
        }
        #endregion
    }
}
