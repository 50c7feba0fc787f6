namespace Kitty.Social.Inbox
{
    /// <summary>Who sent an inbox message: a player, a clan, the game's admins; Unknown for a message type the game does not know.</summary>
    public enum SenderType
    {
        Unknown,
        Player,
        Clan,
        Admin,
    }
}
