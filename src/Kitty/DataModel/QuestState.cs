namespace Kitty.DataModel
{
    /// <summary>
    /// The phases of a quest, as KittyQuestManager numbers them (its PHASE_KEYS: locked, available, inprogress,
    /// abletocomplete, completed, rewardsgranted, expired).
    /// </summary>
    public enum QuestState
    {
        Locked = 0,
        Unlockable = 1,
        QuestStarted = 2,
        AbleToComplete = 3,
        Completed = 4,
        RewardsGranted = 5,
        Expired = 6
    }
}
