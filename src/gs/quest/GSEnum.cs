namespace gs.quest
{
    /// <summary>The library's enumerations.</summary>
    public static class GSEnum
    {
        /// <summary>
        /// The "state" number of a quest's record in the player's state. The library moves a quest through LOCKED,
        /// AVAILABLE, ACTIVE and COMPLETED (its completion requirements are met) and, when the quest is completed
        /// automatically or by CompleteManualQuest, TURNED_IN; the game marks REWARDS_GRANTED and EXPIRED itself.
        /// In the game's words (KittyQuestManager.PHASE_KEYS): locked, available, inprogress, abletocomplete,
        /// completed, rewardsgranted, expired.
        /// </summary>
        public enum QuestState
        {
            LOCKED = 0,
            AVAILABLE = 1,
            ACTIVE = 2,
            COMPLETED = 3,
            TURNED_IN = 4,
            REWARDS_GRANTED = 5,
            EXPIRED = 6
        }
    }
}
