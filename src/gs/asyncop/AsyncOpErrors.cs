namespace gs.asyncop
{
    /// <summary>
    /// The server answered an async op with an error. ErrorData is the error map the server sent:
    /// {"error": code, "msg": message, "cls": server class, "st": [stack lines]}; the game maps it to its own
    /// error types (Kitty's NamedAsyncOpTask.MapErrorCode).
    /// </summary>
    public class AsyncOpError : APIError
    {
        public AsyncOpError(string opName, object errorData)
            : base(string.Format("Async op {0} failed: {1} (error {2})", opName,
                gs.data.Data.Opt<string>(errorData, "msg", "no message"), gs.data.Data.Opt<string>(errorData, "error", "unknown")))
        {
            this.OpName = opName;
            this.ErrorData = errorData;
        }

        public string OpName { get; private set; }

        public object ErrorData { get; private set; }
    }

    /// <summary>An async op that cannot be sent because the client is offline (the descriptor has no "http.url").</summary>
    public class OfflineError : APIError
    {
        public OfflineError(string opName)
            : base("Async op {0} cannot be sent: the client is offline (no http.url)", opName)
        {
            this.OpName = opName;
        }

        public string OpName { get; private set; }
    }

    /// <summary>An async op that got no answer within its timeout; a late answer is dropped.</summary>
    public class AsyncOpTimeoutError : APIError
    {
        public AsyncOpTimeoutError(string opName, int timeoutMs)
            : base("Async op {0} got no answer within {1} ms", opName, timeoutMs)
        {
            this.OpName = opName;
            this.TimeoutMs = timeoutMs;
        }

        public string OpName { get; private set; }

        public int TimeoutMs { get; private set; }
    }
}
