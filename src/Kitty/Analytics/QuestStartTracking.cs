/*
 * Sends QUEST_START with the common data and the id of the quest that became active.
 */
namespace Kitty.Analytics
{
    /// <summary>A quest became active (QUEST_START).</summary>
    public class QuestStartTracking : AnalyticsTracking
    {
        public QuestStartTracking(string questId)
            : base(AnalyticsConsts.Hooks.QUEST_START)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.QUEST_ID, questId);
        }
    }
}
