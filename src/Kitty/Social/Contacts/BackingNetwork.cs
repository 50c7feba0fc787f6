namespace Kitty.Social.Contacts
{
    /// <summary>
    /// Where a contact comes from: Facebook (ids "fb..." or all digits), LANVANIA (the game's own accounts),
    /// Config (the NPC friends of the game's config, ids "npc..."), or Unknown (to be resolved from the id).
    /// </summary>
    public enum BackingNetwork
    {
        Unknown,
        Facebook,
        LANVANIA,
        Config,
    }
}
