using System;

namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// An asynchronous task triggered by the dispatch of an ad.
    /// </para>
    /// </summary>
    public interface IAdTask : Core.AsyncTasks.IAsyncTask
    {
        /// <summary>
        /// <para>
        /// An analytics value to track the speicifc instance of an ad
        /// </para>
        /// </summary>
        System.String TrackingItemId { get; }

        /// <summary>
        /// <para>
        /// Rasied when an ad goes into rendering
        /// </para>
        /// </summary>
        event System.EventHandler AdStarted;

    }
}
