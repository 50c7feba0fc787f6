namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// A tuple of ad placement result types (all cases explicitly enumerated so that they can be switch
    /// cased in tests).
    /// </para>
    /// </summary>
    public enum AdAvailableResult
    {
        /// <summary>
        /// <para>
        /// The ad is available for presentation.
        /// </para>
        /// </summary>
        Available,
        /// <summary>
        /// <para>
        /// The ad placement exceeded its quota, and no more ads of this type should be displayed for this
        /// session.
        /// </para>
        /// </summary>
        ExceededQuota,
        /// <summary>
        /// <para>
        /// The requirements for showing the ad have not been met.
        /// </para>
        /// </summary>
        UnmetRequirements,
        /// <summary>
        /// <para>
        /// There is no current inventory to provide a successful bid for an ad.
        /// </para>
        /// </summary>
        NoAdInventory,
        /// <summary>
        /// <para>
        /// The placement used to make the request was not configured.
        /// </para>
        /// </summary>
        InvalidPlacement,
        /// <summary>
        /// <para>
        /// There is not enough xp to make ad request
        /// </para>
        /// </summary>
        NotEnoughXp,
        /// <summary>
        /// <para>
        /// The placement is disabled.
        /// </para>
        /// </summary>
        PlacementDisabled
    };
}
