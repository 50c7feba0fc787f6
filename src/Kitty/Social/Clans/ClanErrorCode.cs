namespace Kitty.Social.Clans
{
    /// <summary>
    /// The game's names for gs.clan's errors (ClanErrorUtils.GetCodeFromError); the localized text of each is
    /// "clan-error-&lt;name&gt;". None: not a clan error.
    /// </summary>
    public enum ClanErrorCode
    {
        None,
        NotConnected,
        AlreadyConnected,
        NotAuthorized,
        NotAllowed,
        NotRequested,
        AlreadyRequested,
        NotInvited,
        AlreadyInvited,
        NotBanned,
        AlreadyBanned,
        InvalidJoinPermission,
        ClanFull,
        NotFound,
        InvalidId,
        AlreadyInClan,
    }
}
