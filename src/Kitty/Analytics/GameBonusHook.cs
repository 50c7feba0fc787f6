/*
 * Builds the GAME_BONUS event for items the player gained; the gift, quest, inventory and
 * debug-console subclasses only pass in their own category, action and source.
 */
namespace Kitty.Analytics
{
    /// <summary>An item the player earned (GAME_BONUS): item, quantity, where (category, action) and from what (src).</summary>
    public class GameBonusHook : AnalyticsTracking
    {
        public GameBonusHook(string itemId, int itemQuantity, string category, string action, string src = null, string targetId = null, int stepNum = -1, string outputResourceId = null)
            : base(AnalyticsConsts.Hooks.GAME_BONUS)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            // The quantity goes through the ItemQuantity property, so it is stored under the same
            // ITEM_QUANTITY key that the getter reads back.
            ItemQuantity = itemQuantity;
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
            SetData(AnalyticsConsts.DataTypes.TARGET_ID, targetId);
            // stepNum defaults to -1, so the step number is sent only when a caller passes zero or
            // more.
            if (stepNum >= 0)
            {
                SetData(AnalyticsConsts.Others.STEP_NUM, stepNum);
            }
            SetData(AnalyticsConsts.DataTypes.OUTPUT_RESOURCE_ID, outputResourceId);
        }

        public int ItemQuantity
        {
            // The cast expects the boxed int that the setter stores; the constructor always sets
            // this key, so the lookup finds it.
            get { return (int)hookData[AnalyticsConsts.DataTypes.ITEM_QUANTITY]; }
            set { hookData[AnalyticsConsts.DataTypes.ITEM_QUANTITY] = value; }
        }
    }
}
