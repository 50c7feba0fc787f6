using System.Collections.Generic;

namespace Kitty.DataModel
{
    /// <summary>
    /// The player's currencies. Each is an item id ("soft": coins, "premium": gems) whose balance the gs wallet
    /// keeps in the state at "currencies.&lt;type&gt;.balance"; GSInitAsyncTask gives CurrencyTypes to the wallet.
    /// AnalyticsConsts names each currency as the analytics events report it (currency_cd).
    /// </summary>
    public static class CurrencyType
    {
        public const string SOFT = "soft";
        public const string PREMIUM = "premium";

        public static readonly string[] CurrencyTypes = new string[] { SOFT, PREMIUM };

        public static readonly Dictionary<string, string> AnalyticsConsts = new Dictionary<string, string>
        {
            { SOFT, "sc" },
            { PREMIUM, "hc" },
        };
    }
}
