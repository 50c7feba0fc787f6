/*
 * Tracks using a debris clearer as an inventory item use in the debris category with the use
 * action.
 */
namespace Kitty.Analytics
{
    /// <summary>A debris clearer used on a debris building.</summary>
    public class DebrisClearerItemUseTracking : InventoryItemUseTracking
    {
        /// <summary>
        /// A null building def gives a null building id instead of throwing.
        /// </summary>
        public DebrisClearerItemUseTracking(string itemId, int itemQuantity, Kitty.DataModel.Buildings.BuildingDef buildingDef)
            : base(itemId, itemQuantity, null, AnalyticsConsts.Categories.DEBRIS, AnalyticsConsts.Actions.USE, buildingDef == null ? null : buildingDef.Id)
        {
        }
    }
}
