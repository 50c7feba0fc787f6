/*
 * Defines consumable token items under the consumabletokens config branch, reusing ItemDef caching
 * while ValidatePremiumCurrencyCost always returns false.
 */
using gs.data;

namespace Kitty.DataModel
{
	public class ConsumableTokenDef : ItemDef
	{
	    public const string CONFIG_PATH = "consumabletokens";

		public ConsumableTokenDef(string id) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override bool ValidatePremiumCurrencyCost()
		{
			return false;
		}
	}
}
