using Kitty.DataModel;

namespace Kitty.Analytics
{
    /// <summary>Coins spent to plant a crop on a farm plot (GAME_ITEMBUY, category Farm plot): the crop and the cost.</summary>
    public class FarmPlotCoinSpendTracking : ItemBuyTracking
    {
        public FarmPlotCoinSpendTracking(string goodId, int amount)
            : base(goodId, 1, CurrencyType.AnalyticsConsts[CurrencyType.SOFT], amount, AnalyticsConsts.Categories.FARM_PLOT, null)
        {
        }
    }
}
