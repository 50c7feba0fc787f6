using System;
using System.Collections.Generic;

namespace gs.asyncop
{
    /// <summary>
    /// One async op on its way: its name, its request map and its settings, and the answer once it is known.
    /// The transport answers with Respond (the server's response map), RespondError (the server's error map) or
    /// Fail (the op could not be carried: no connection, a bad reply ...). Only the first answer counts, and none
    /// after the op timed out. The answer may come from any thread; AsyncOpManager hands it to the caller on the
    /// next frame update.
    /// </summary>
    public class AsyncOpCall
    {
        private readonly object sync = new object();
        private bool answered;
        private IDictionary<string, object> response;
        private object errorData;
        private APIError failure;

        internal AsyncOpCall(string name, IDictionary<string, object> request, AsyncOpSettings settings,
            Action<IDictionary<string, object>> onResponse, Action<APIError> onError)
        {
            this.Name = name;
            this.Request = request;
            this.Settings = settings;
            this.OnResponse = onResponse;
            this.OnError = onError;
        }

        public string Name { get; private set; }

        /// <summary>The request map; null for an op without parameters.</summary>
        public IDictionary<string, object> Request { get; private set; }

        public AsyncOpSettings Settings { get; private set; }

        internal Action<IDictionary<string, object>> OnResponse { get; private set; }

        internal Action<APIError> OnError { get; private set; }

        /// <summary>Milliseconds waited so far (counted on frame updates).</summary>
        internal long Elapsed { get; set; }

        public void Respond(IDictionary<string, object> response)
        {
            Answer(response, null, null);
        }

        public void RespondError(object errorData)
        {
            Answer(null, errorData, null);
        }

        public void Fail(APIError error)
        {
            Answer(null, null, error ?? new APIError("Async op {0} failed", Name));
        }

        /// <summary>Marks the call answered with error unless it already was; true if this was the first answer.</summary>
        internal bool TryClose(APIError error)
        {
            return Answer(null, null, error);
        }

        /// <summary>The answer, if there is one: true, with either error set or response (maybe null) to deliver.</summary>
        internal bool TryTakeAnswer(out IDictionary<string, object> responseOut, out APIError errorOut)
        {
            lock (sync)
            {
                responseOut = response;
                errorOut = failure ?? (errorData != null ? new AsyncOpError(Name, errorData) : null);
                return answered;
            }
        }

        private bool Answer(IDictionary<string, object> response, object errorData, APIError failure)
        {
            lock (sync)
            {
                if (answered)
                {
                    return false;
                }
                answered = true;
                this.response = response;
                this.errorData = errorData;
                this.failure = failure;
                return true;
            }
        }
    }
}
