using System.Collections.Generic;
using gs.util;

namespace Kitty.DataModel
{
    /// <summary>
    /// Account Defaults Def.
    /// Config file where to set items the user will start with on a brand new
    /// account creation.
    /// </summary>
    public class AccountDefaultsDef : BaseDefinition
    {
        public const string CONFIG_PATH = "accountdefaults";

        public const string PREMIUM_CURRENCY_KEY = "premiumcurrency";
        public const string SOFT_CURRENCY_KEY = "softcurrency";

        public AccountDefaultsDef(string id = null)
            : base(id)
        {
            // Every instance reads the whole "accountdefaults" section; the id passed to the
            // constructor is not part of the path.
            fullConfigPath = CONFIG_PATH;
        }

        public Dictionary<string, object> DefaultItems
        {
            get
            {
                return Config;
            }
        }
    }
}
