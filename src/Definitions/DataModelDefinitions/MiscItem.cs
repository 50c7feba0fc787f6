/*
 * Item definition read from config under miscitems.<id>; its ValidatePremiumCurrencyCost override
 * returns false unconditionally.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;

using Kitty.Managers;

namespace Kitty.DataModel
{
    public class MiscItem : ItemDef
    {
        public const string CONFIG_PATH = "miscitems";
        
        public MiscItem(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override bool ValidatePremiumCurrencyCost()
        {
            return false;
        }
    }
}
