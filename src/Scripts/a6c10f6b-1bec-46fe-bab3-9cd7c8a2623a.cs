namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// A tuple of ad types (all cases explicitly enumerated so that they can be switch cased in tests).
    /// </para>
    /// </summary>
    public enum AdType
    {
        /// <summary>
        /// <para>
        /// A type of ad that has no configurable behavior and is always assumed to produce a reward,
        /// though there is no way to know if the ad was watched in its entirety. The ad must not
        /// be skippable, as that could allow the player to avoid watching the ad and still receive a reward.
        /// </para>
        /// </summary>
        RewardedVideo,
        /// <summary>
        /// <para>
        /// A type of ad that has no reward, there are just a lot of settings you can set for the ad.
        /// An example is a progress bar that shows how many impressions for a given day and if they are
        /// completed yet.
        /// </para>
        /// </summary>
        Offerwall
    };
}
