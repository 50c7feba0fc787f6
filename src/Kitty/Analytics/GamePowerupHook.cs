namespace Kitty.Analytics
{
    /// <summary>An item spent on a game feature (e.g. minigame energy).</summary>
    public class GamePowerupHook : InventoryItemUseTracking
    {
        public GamePowerupHook(string itemId, int itemQuantity, string category, string action, string src)
            : base(itemId, itemQuantity, null, category, action, src)
        {
        }
    }
}
