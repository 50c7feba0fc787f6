namespace Kitty.Analytics
{
    /// <summary>An item added from the debug console.</summary>
    public class DebugConsoleItemAddTracking : GameBonusHook
    {
        public DebugConsoleItemAddTracking(string itemId, int itemQuantity)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.DEBUG_CONSOLE, AnalyticsConsts.Actions.DEBUG_ADD)
        {
        }
    }
}
