namespace gs.clan
{
    /// <summary>
    /// Who may join a clan: AUTO anyone (joining is immediate), PENDING anyone who asks and is accepted (the
    /// request waits in the clan's pending map), RESTRICTED nobody (the clan is closed and not found by searches).
    /// </summary>
    public enum JoinPermission
    {
        AUTO = 0,
        PENDING = 1,
        RESTRICTED = 2,
    }
}
