/*
 * Builds the GAME_POWERUP event for a consumed inventory item: common data, the item and quantity,
 * the resource it produced, and the category, action and source.
 */
namespace Kitty.Analytics
{
    /// <summary>An inventory item used up (GAME_POWERUP), and what it was used for.</summary>
    public class InventoryItemUseTracking : AnalyticsTracking
    {
        public InventoryItemUseTracking(string itemId, int itemQuantity, string outputResourceId, string category, string action, string src)
            : base(AnalyticsConsts.Hooks.GAME_POWERUP)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_QUANTITY, itemQuantity);
            // GamePowerupHook passes null here for spends that produce no resource.
            SetData(AnalyticsConsts.DataTypes.OUTPUT_RESOURCE_ID, outputResourceId);
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
        }
    }
}
