namespace gs.clan
{
    /// <summary>
    /// A player's rank in a clan, as the players map keeps it ("rank": number). A lower number is a higher rank:
    /// Leader &lt; Elder &lt; Member. 0 is no rank (not a member).
    /// </summary>
    public enum Rank
    {
        Leader = 1,
        Elder = 2,
        Member = 3,
    }
}
