namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// Represents a video ad.
    /// </para>
    /// </summary>
    public interface IVideoAdTask : Kitty.Ads.IAdTask, Core.AsyncTasks.IAsyncTask
    {
        /// <summary>
        /// <para>
        /// Whether the video was fast forwarded.
        /// </para>
        /// </summary>
        System.Boolean FastForwarded { get; }
    }
}
