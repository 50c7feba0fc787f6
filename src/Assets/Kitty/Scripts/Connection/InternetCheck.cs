/*
 * Confirms general internet access by fetching a known file and requiring the text
 * cross-domain-policy in it. A reachable server that returns other content, such as a captive
 * portal page, counts as a failure.
 */
using Core.AsyncTasks;

namespace Kitty.Connection
{
    // Check if internet is present.
    public class InternetCheck : HttpFileTask
    {
        private const string URL = "http://cache.example/crossdomain.xml";
        private const string EXPECTED_CONTENTS = "cross-domain-policy";

        public InternetCheck()
            : base(URL)
        {}

        /// <summary>
        /// An error already set by the base task keeps its message, otherwise a generic one is
        /// used. Both become code 4.
        /// </summary>
        protected override void OnResponse(string contents)
        {
            if (AsyncTaskError == null && (contents.Contains(EXPECTED_CONTENTS)))
            {   
                Complete();
            }
            else
            {
                string message = AsyncTaskError != null ? AsyncTaskError.Message : "Unexpected internet check response.";
                AsyncTaskError = new AsyncTaskError(message, 4, "error-connection-issue" );
                Error();
            }

        }


    }
}
