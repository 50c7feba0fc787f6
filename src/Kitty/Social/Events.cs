namespace Kitty.Social
{
    /// <summary>
    /// Names of the global events (Core.GlobalEventDispatcher) the clan competition screens send each other. The
    /// class lives in Kitty.Social so that "Events" inside the Kitty.Social namespaces means it rather than the
    /// namespace Kitty.Events.
    /// </summary>
    public static class Events
    {
        public const string CLAN_COMP_COMPETITION_ENDED = "CLAN_COMP_COMPETITION_ENDED";
        public const string CLAN_COMP_LEADERBOARD_VIEW_PRESSED = "CLAN_COMP_LEADERBOARD_VIEW_PRESSED";
        public const string CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED = "CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED";
        public const string CLAN_COMP_LEAGUE_INFO_PRESSED = "CLAN_COMP_LEAGUE_INFO_PRESSED";
        public const string CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED = "CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED";
        public const string CLAN_COMP_OPEN_LEADERBOARD_PRESSED = "CLAN_COMP_OPEN_LEADERBOARD_PRESSED";
        public const string CLAN_COMP_REWARD_CLAIM_PRESSED = "CLAN_COMP_REWARD_CLAIM_PRESSED";
        public const string CLAN_COMP_REWARD_ENTRY_PRESSED = "CLAN_COMP_REWARD_ENTRY_PRESSED";
        public const string CLAN_COMP_REWARD_SHOW_TOOLTIP = "CLAN_COMP_REWARD_SHOW_TOOLTIP";
        public const string CLAN_COMP_SHOW_ITEM_CLAN_TIP = "CLAN_COMP_SHOW_ITEM_CLAN_TIP";
    }
}
