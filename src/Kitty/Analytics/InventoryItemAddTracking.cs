/*
 * A GAME_BONUS event for an item added to the inventory; category, action and source pass straight
 * through to GameBonusHook.
 */
namespace Kitty.Analytics
{
    /// <summary>An item added to the inventory.</summary>
    public class InventoryItemAddTracking : GameBonusHook
    {
        public InventoryItemAddTracking(string itemId, int itemQuantity, string category, string action, string src)
            : base(itemId, itemQuantity, category, action, src)
        {
        }
    }
}
