using System.Collections.Generic;
using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using Kitty.Social.Requests;

namespace Kitty.Social.Facebook
{
    /// <summary>
    /// A Facebook Graph API call (GET Endpoint with FormData). A failed call fails the request with the Graph
    /// error; a successful one goes to HandleResult, which returns null when the result is good or an error text.
    /// </summary>
    public abstract class FacebookGraphRequest : AsyncTask, IErrorRequest
    {
        protected FacebookGraphRequest() : base(null)
        {
        }

        public APIError ErrorResult { get; private set; }

        protected abstract string Endpoint { get; }

        protected virtual IDictionary<string, string> FormData
        {
            get { return null; }
        }

        public override void StartTask()
        {
            FB.API(Endpoint, HttpMethod.GET, OnResult, FormData);
        }

        /// <summary>Reads the result; returns null if it is good, else what is wrong with it.</summary>
        protected abstract string HandleResult(IGraphResult result);

        private void OnResult(IGraphResult result)
        {
            string error = result == null ? "No result" : result.Error;
            if (string.IsNullOrEmpty(error))
            {
                error = HandleResult(result);
            }
            if (string.IsNullOrEmpty(error))
            {
                Complete();
                return;
            }
            ErrorResult = new APIError("Facebook {0}: {1}", Endpoint, error);
            Error();
        }
    }
}
