using gs.quest;

namespace Kitty.DataModel
{
    /// <summary>Names for the quest states an achievement (a quest) goes through.</summary>
    public static class KQuest
    {
        public static class State
        {
            /// <summary>Being worked on.</summary>
            public const int ACTIVE = (int)GSEnum.QuestState.ACTIVE;

            /// <summary>Its requirements are met: the reward waits to be collected.</summary>
            public const int READY_TO_COMPLETE = (int)GSEnum.QuestState.COMPLETED;

            /// <summary>Its reward was collected: the achievement is no longer shown as the group's current tier.</summary>
            public const int HIDDEN = (int)GSEnum.QuestState.REWARDS_GRANTED;
        }
    }
}
