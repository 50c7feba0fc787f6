/*
 * Reads one entry of an untimed orders curve from a config dictionary: a level, a minimum and
 * maximum order count, soft currency and XP loot multipliers, and a minimum and maximum ideal
 * time. Every value is read once in the constructor and exposed through read-only properties. The
 * ideal times are stored as formatted strings and converted with TimeUtils.FormattedTimeToSeconds.
 */
namespace Kitty.DataModel {
    using System.Collections.Generic;
    using gs;
    using gs.log;
    using gs.data;
    using Core;

    public class UntimedOrdersCurveEntryDef {
        
        /// <summary>
        /// Short keys looked up in the entry's config dictionary.
        /// </summary>
        public const string LEVEL_PATH = "lvl";
        public const string MIN_ORDERS_PATH = "mino";
        public const string MAX_ORDERS_PATH = "maxo";
        public const string SOFT_CURRENCY_LOOT_MULTIPLIER_PATH = "sclm";
        public const string XP_LOOT_MULTIPLIER_PATH = "xplm";
        public const string MIN_IDEAL_TIME_PATH = "minit";
        public const string MAX_IDEAL_TIME_PATH = "maxit";

        private static Logger logger = LoggerFactory.GetLogger<UntimedOrdersCurveEntryDef>();

        public UntimedOrdersCurveEntryDef(IDictionary<string, object> data) {
            // A null argument is replaced by Data.Obj(), so the reads below run against that
            // object instead of null.
            IDictionary<string, object> defData = data ?? Data.Obj();

            level                      = Data.Opt<int>(defData, LEVEL_PATH);
            minOrders                  = Data.Opt<int>(defData, MIN_ORDERS_PATH);
            maxOrders                  = Data.Opt<int>(defData, MAX_ORDERS_PATH);
            softCurrencyLootMultiplier = Data.Opt<float>(defData, SOFT_CURRENCY_LOOT_MULTIPLIER_PATH);
            xpLootMultiplier           = Data.Opt<float>(defData, XP_LOOT_MULTIPLIER_PATH);

            string idealTimeDataVal    = Data.Opt<string>(defData, MIN_IDEAL_TIME_PATH);

            // A missing or empty minimum ideal time is logged as an error and set to 0, and
            // construction carries on.
            if (string.IsNullOrEmpty(idealTimeDataVal))
            {
                logger.Error("Could not locate IdealTime value at path '{0}'!", MIN_IDEAL_TIME_PATH);
                minIdealTime = 0;
            }
            else 
            {
                minIdealTime = TimeUtils.FormattedTimeToSeconds(idealTimeDataVal);
            }

            // Reuses the same local for the maximum ideal time, which gets identical handling: an
            // error log and 0 when missing.
            idealTimeDataVal = Data.Opt<string>(defData, MAX_IDEAL_TIME_PATH);

            if (string.IsNullOrEmpty(idealTimeDataVal))
            {
                logger.Error("Could not locate IdealTime value at path '{0}'!", MAX_IDEAL_TIME_PATH);
                maxIdealTime = 0;
            }
            else 
            {
                maxIdealTime = TimeUtils.FormattedTimeToSeconds(idealTimeDataVal);
            }
        }

        #region public properties

        public int   Level                      { get { return level; } }
        public int   MinOrders                  { get { return minOrders; } }
        public int   MaxOrders                  { get { return maxOrders; } }
        public float SoftCurrencyLootMultiplier { get { return softCurrencyLootMultiplier; } }
        public float XPLootMultiplier           { get { return xpLootMultiplier; } }
        public int   MinIdealTime               { get { return minIdealTime;} }
        public int   MaxIdealTime               { get { return maxIdealTime;} }

        #endregion

        #region private vars

        private int level;
        private int minOrders;
        private int maxOrders;
        private float softCurrencyLootMultiplier;
        private float xpLootMultiplier;

        private int minIdealTime;
        private int maxIdealTime;

        #endregion
    }
}
