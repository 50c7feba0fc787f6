using System;

using Kitty.Analytics;

namespace Kitty.Currency
{
    /// <summary>
    /// <para>
    /// A type that gives functionality to get balance based on currency type. This interface is backend to the IBalanceTypes interface.
    /// It is the single source of truth for getting and modifying currency balances.
    /// </para>
    /// </summary>
    public interface ICurrencyManager
    {
        /// <summary>
        /// Amounts are Int32. When omitted, capped defaults to false and analyticsTracking to null.
        /// </summary>
        Kitty.DataModel.CurrencyDeltaContext CurrencyAdd(String currencyType, Int32 currencyValue, String currencySubType, Boolean capped = false, Kitty.Analytics.AnalyticsTracking analyticsTracking = null);

        Kitty.DataModel.CurrencyDeltaContext CurrencyConsume(String currencyType, Int32 currencyValue, Kitty.Analytics.AnalyticsTracking analyticsTracking = null);

        /// <summary>
        /// currencySubType may be omitted and then defaults to null.
        /// </summary>
        Int32 CurrencyBalance(String currencyType, String currencySubType = null);
    }
}
