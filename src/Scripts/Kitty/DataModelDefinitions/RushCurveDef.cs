/*
 * Loads a list of rush-curve points, each a time paired with a premium currency amount, from the
 * config list at rushcurve or rushcurve.<id>. The constructor builds the path, and CacheGSData
 * turns each list element into a RushCurveEntryDef, kept in config order.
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
    public class RushCurveDef : BaseDefinition
    {
        public class RushCurveEntryDef
        {
            public const string TIME_KEY = "time";
            public const string PREMIUM_CURRENCY_KEY = "premiumcurrency";

            private long cachedTime;
            private long cachedPremiumCurrency;

            /// <summary>
            /// Missing time or premiumcurrency keys default to 0.
            /// </summary>
            public RushCurveEntryDef(object entryData)
            {
                cachedTime = entryData.Opt<long>(TIME_KEY, 0);
                cachedPremiumCurrency = entryData.Opt<long>(PREMIUM_CURRENCY_KEY, 0);
            }

            public long Time
            {
                get { return cachedTime; }
            }

            public long PremiumCurrency
            {
                get { return cachedPremiumCurrency; }
            }
        }

        public const string CONFIG_PATH = "rushcurve";

        public List<RushCurveEntryDef> curveEntries = new List<RushCurveEntryDef>();

        private static Logger logger = LoggerFactory.GetLogger<RushCurveDef>();

        public RushCurveDef(string id) : base(id)
        {
            // A null or empty id reads the root path "rushcurve"; id "fast" reads
            // "rushcurve.fast".
            fullConfigPath = CONFIG_PATH + (!String.IsNullOrEmpty(id) ? "." + id : String.Empty);
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            // A missing path is only logged; the Data.Get call below still runs.
            if (!KittyDataManager.Config.ContainsKey(fullConfigPath))
            {
                logger.Error("Path {0} missing from config.", fullConfigPath);
            }

            List<object> curveData = Data.Get<List<object>>(KittyDataManager.Config, fullConfigPath);

            // One entry is appended per list element, in the order the config lists them.
            foreach(object entryData in curveData)
            {
                RushCurveEntryDef entryDef = new RushCurveEntryDef(entryData);
                curveEntries.Add(entryDef);
            }
        }

        #region Properties
        public List<RushCurveEntryDef> CurveEntries
        {
            get { return curveEntries; }
        }
        #endregion
    }
}
