using System;
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Analytics
{
    /// <summary>
    /// An analytics event: a hook name (AnalyticsConsts.Hooks) and its data. AnalyticsManager.TrackEvent writes
    /// it to the log. AddCommonData adds what every event carries: the player's level and balances and the
    /// event time.
    /// </summary>
    public class AnalyticsTracking
    {
        // The player's state as PlayerModel and the gs wallet keep it.
        private const string LEVEL_PATH = "account.level";
        private const string XP_PATH = "account.xp";
        private const string BALANCE_PATH_FORMAT = "currencies.{0}.balance";

        protected readonly Dictionary<string, object> hookData = new Dictionary<string, object>();

        public AnalyticsTracking(string hook)
        {
            Hook = hook;
        }

        public string Hook { get; private set; }

        public IDictionary<string, object> HookData
        {
            get { return hookData; }
        }

        protected void AddCommonData()
        {
            hookData[AnalyticsConsts.Others.EVENT_UNIX_TIMESTAMP] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            Client api = GS.Api;
            if (api == null || api.State == null)
            {
                return;
            }
            hookData[AnalyticsConsts.DataTypes.LEVEL_CD] = Data.Opt<long>(api.State, LEVEL_PATH, 1L);
            hookData[AnalyticsConsts.DataTypes.XP_CD] = Data.Opt<long>(api.State, XP_PATH, 0L);
            hookData[AnalyticsConsts.DataTypes.SOFT_BALANCE] = Data.Opt<long>(api.State, string.Format(BALANCE_PATH_FORMAT, "soft"), 0L);
            hookData[AnalyticsConsts.DataTypes.PREMIUM_BALANCE] = Data.Opt<long>(api.State, string.Format(BALANCE_PATH_FORMAT, "premium"), 0L);
        }

        /// <summary>The common data and an item's transaction: the item and quantity, the currency and amount, where
        /// (category, action).</summary>
        protected void AddTransactionData(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_QUANTITY, itemQuantity);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_CD, currencyCode);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_AMOUNT, amount);
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
        }

        /// <summary>Sets a value, leaving out nulls.</summary>
        protected void SetData(string key, object value)
        {
            if (value == null)
            {
                hookData.Remove(key);
            }
            else
            {
                hookData[key] = value;
            }
        }

        public override string ToString()
        {
            return Hook + " " + JSON.Stringify(hookData);
        }
    }
}
