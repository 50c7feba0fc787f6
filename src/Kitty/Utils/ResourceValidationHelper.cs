namespace Kitty.Utils
{
    /// <summary>
    /// Text formats for a resource the player is checked against (ResourceItem): "{0}" is what the player holds,
    /// "{1}" the amount needed.
    /// </summary>
    public static class ResourceValidationHelper
    {
        /// <summary>What the player holds out of the amount needed.</summary>
        public const string RESOURCE_BALANCE_FORMAT_WITH_MAX = "{0}/{1}";

        /// <summary>The same in a popup.</summary>
        public const string RESOURCE_BALANCE_POPUP_FORMAT = "{0}/{1}";

        /// <summary>The amount alone in a popup.</summary>
        public const string RESOURCE_AMT_POPUP_FORMAT = "{1}";
    }
}
