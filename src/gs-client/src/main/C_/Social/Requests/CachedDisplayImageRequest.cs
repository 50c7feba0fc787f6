/*
 * Wraps an already loaded texture as a display-image request that completes as soon as it starts.
 * It can never fail, so ErrorResult is always null.
 */
using Core.AsyncTasks;
using gs;
using UnityEngine;
using gs.log;

namespace Kitty.Social.Requests
{
    public class CachedDisplayImageRequest : AsyncTask, IDisplayImageRequest
    {
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<CachedDisplayImageRequest>();

        public CachedDisplayImageRequest(Texture texture) : base(null)
        {
            RetrievedTexture = texture;
        }

        #region IDisplayImageRequest
        public Texture RetrievedTexture { get; private set; }
        #endregion

        #region IErrorRequest
        public APIError ErrorResult { get { return null; } }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            Complete();
        }
        
        /// <summary>
        /// Does not call the base StopTask. Since the task has already completed by the time
        /// StartTask returns, it only logs a warning.
        /// </summary>
        public override void StopTask()
        {
            logger.Warn("Stopping {0} will have no effect", ToString());
        }
        #endregion
    }
}
