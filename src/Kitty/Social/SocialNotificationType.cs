namespace Kitty.Social
{
    /// <summary>
    /// The badges the social screens show (SocialNotificationCenter). Inbox, ClanRequest, CompHelp and ClanChat are
    /// counted; SocialHub (the HUD's social button: Inbox), ClanHub (the HUD's clan button: ClanRequest) and
    /// Competition (the HUD's competition button: CompHelp) add up the counts under them.
    /// </summary>
    public enum SocialNotificationType
    {
        /// <summary>
        /// The values are positional, so adding one in the middle changes the number of every kind
        /// after it.
        /// </summary>
        Inbox,
        ClanRequest,
        CompHelp,
        ClanChat,
        SocialHub,
        ClanHub,
        Competition,
    }
}
