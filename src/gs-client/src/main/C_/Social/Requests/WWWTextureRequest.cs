/*
 * Downloads a texture from a URL with Unity's WWW, inside a coroutine run on
 * MonoBehaviourProxy.Instance. It raises TaskCompleted or TaskError when the download ends and
 * implements the task interface directly instead of deriving from AsyncTask.
 */
using UnityEngine;
using System.Collections;
using System;
using gs;
using Core.AsyncTasks;
using gs.log;

namespace Kitty.Social.Requests
{
    public class WWWTextureRequest : IDisplayImageRequest
    {
        private string url;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<WWWTextureRequest>();

        public WWWTextureRequest(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check.
        /// </summary>
        public event Action<IAsyncTask> TaskCompleted = delegate {};

        public event Action<IAsyncTask> TaskError = delegate {};

        public Texture RetrievedTexture { get; private set; }

        public APIError ErrorResult { get; private set; }

        public AsyncTaskError AsyncTaskError { get; set; }

        public void StartTask()
        {
            MonoBehaviourProxy.Instance.StartCoroutine(Fetch());
        }

        /// <summary>
        /// The coroutine is not stopped, so the download still finishes and still raises its event.
        /// </summary>
        public void StopTask()
        {
            logger.Warn("Stopping WWWTextureRequest will have no effect");
        }

        private IEnumerator Fetch()
        {
            var www = new WWW (url);

            // The coroutine suspends here until the download finishes.
            yield return www;

            // There are three outcomes: an error string means failure; a non-null texture,
            // assigned to RetrievedTexture inside the condition, means success; anything else
            // fails with "Invalid texture".
            if( !string.IsNullOrEmpty(www.error) ) 
            {
                ErrorResult = new APIError(www.error);
                TaskError(this);
            }
            else if( (RetrievedTexture = www.texture) != null ) 
            {
                TaskCompleted(this);
            }
            else
            {
                ErrorResult = new APIError("Invalid texture");
                TaskError(this);
            }
        }
    }
}
