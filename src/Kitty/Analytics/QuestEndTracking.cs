/*
 * Sends QUEST_COMPLETE with the common data and the id of the finished quest.
 */
namespace Kitty.Analytics
{
    /// <summary>A quest was completed (QUEST_COMPLETE).</summary>
    public class QuestEndTracking : AnalyticsTracking
    {
        public QuestEndTracking(string questId)
            : base(AnalyticsConsts.Hooks.QUEST_COMPLETE)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.QUEST_ID, questId);
        }
    }
}
