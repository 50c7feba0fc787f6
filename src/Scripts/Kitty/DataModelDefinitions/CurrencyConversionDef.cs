/*
 * Wraps one float read from a raw config dictionary: PremiumValue comes from the premiumvalue key
 * and stays 0 when the dictionary is null or the key is absent.
 */
using System.Collections.Generic;

using gs.data;

using Kitty.Managers;

namespace Kitty.DataModel
{
    public class CurrencyConversionDef
    {
        public const string CONFIG_PATH = "currencyconversions";
        public const string PREMIUM_VALUE_KEY = "premiumvalue";
        
        public float PremiumValue { get; private set; }

        public CurrencyConversionDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                PremiumValue = data.Opt<float>(PREMIUM_VALUE_KEY, 0.0f);
            }
        }
    }
}
