namespace gs
{
    /// <summary>
    /// The "state" number of a data entity's record (a quest's phase) in the player's state, in the numbering the
    /// game's quest records use (KittyQuestManager.PHASE_KEYS: locked, available, inprogress, abletocomplete,
    /// completed, rewardsgranted, expired).
    /// </summary>
    public static class DataEntityState
    {
        public const int LOCKED = 0;
        public const int AVAILABLE = 1;
        public const int IN_PROGRESS = 2;
        public const int READY_TO_TURN_IN = 3;
        public const int COMPLETED = 4;
        public const int REWARDS_GRANTED = 5;
        public const int EXPIRED = 6;
    }
}
