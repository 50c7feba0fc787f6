/*
 * Base for tasks that fetch one URL with Unity's WWW class, inside a coroutine hosted on a
 * throwaway GameObject. StartTask reads the overall and progress timeouts from the API config,
 * falling back to 30 and 15 seconds, then starts the request. The coroutine ends by destroying its
 * host and passing either the body, or null with AsyncTaskError set, to the subclass's OnResponse.
 */
using System.Collections;

using Core.AsyncTasks;

using gs;
using data = gs.data;

using UnityEngine;

namespace Kitty.Connection
{
    public abstract class HttpFileTask : AsyncTask
    {
        private const string DEFAULT_TIMEOUT_KEY = "globals.ic-timeout.value";
        private const string DEFAULT_PROGRESS_TIMEOUT_KEY = "globals.ic-prog-timeout.value";
        private const float DEFAULT_TIMEOUT = 30f;
        private const float DEFAULT_PROGRESS_TIMEOUT = 15f;

        private MonoBehaviourProxy currentProxy;

        protected HttpFileTask(string url)
            : base(null)
        {
            this.url = url;
        }

        private float timeout = DEFAULT_TIMEOUT;
        private float progressTimeout = DEFAULT_PROGRESS_TIMEOUT;

        private readonly string url;

        private float lastKnownProgress;

        public override void StartTask()
        {
            var api = GS.GetAPI();
            if (api != null){
                //Get timeout value from the config
                timeout = gs.data.Data.Opt<float>(api.Config, DEFAULT_TIMEOUT_KEY, DEFAULT_TIMEOUT);
                progressTimeout = gs.data.Data.Opt<float>(api.Config, DEFAULT_PROGRESS_TIMEOUT_KEY, DEFAULT_PROGRESS_TIMEOUT);
            }else{
                timeout = DEFAULT_TIMEOUT;
                progressTimeout = DEFAULT_PROGRESS_TIMEOUT;
            }

            // A fresh host object is made per run. Destroying it in StopTask stops the coroutine,
            // and OnResponse is then never called.
            currentProxy = new GameObject("HttpFileTask").AddComponent<MonoBehaviourProxy>();

            currentProxy.StartCoroutine(DoWebRequest());
        }

        public override void StopTask()
        {
            if (currentProxy != null)
            {
                Object.Destroy(currentProxy.gameObject);
            }
        }

        private IEnumerator DoWebRequest()
        {
            WWW www = new WWW(url);

            float expirationTime = Time.time + timeout;
            float progressExpirationTime = Time.time + progressTimeout;

            bool timedOut = false;

            while (!www.isDone)
            {
                if (Time.time >= expirationTime)
                {
                    timedOut = true;

                    break;
                }

                // The progress deadline moves forward whenever download plus upload progress
                // grows. Example with the defaults: if progress last grows at 5 seconds, the
                // request times out just after 20 seconds, before the 30 second overall limit.
                float progressSum = www.progress + www.uploadProgress;

                if (progressSum > lastKnownProgress)
                {
                    lastKnownProgress = progressSum;

                    progressExpirationTime = Time.time + progressTimeout;
                }
                else if (Time.time > progressExpirationTime)
                {
                    timedOut = true;

                    break;
                }

                yield return 0;
            }

            if (currentProxy != null)
            {
                Object.Destroy(currentProxy.gameObject);
            }

            string error = null;
            string contents = null;

            if (!www.isDone || !string.IsNullOrEmpty(www.error))
            {
                error = string.IsNullOrEmpty(www.error) ?
                    (timedOut ? "Request Timed Out" : "Request cancelled") :
                        www.error;
                // Code 8 marks a timeout and 7 any other failure. ConnectionMonitor retries its
                // maintenance check on 8 but not on 7.
                int errorCode = timedOut ? 8 : 7;

                AsyncTaskError = new AsyncTaskError(error, errorCode, null);
            }
            else
            {
                contents = www.text;
            }

            // OnResponse also runs on failure, with null contents, so a subclass must test
            // AsyncTaskError before using the body.
            OnResponse(contents);
        }

        protected abstract void OnResponse(string contents);
    }
}
