namespace gs.clan
{
    /// <summary>The part of the world a clan says it plays from.</summary>
    public enum Region
    {
        Unknown = 0,
        NorthAmerica,
        SouthAmerica,
        Europe,
        Africa,
        Asia,
        Oceania,
    }
}
