namespace gs.asyncop
{
    /// <summary>
    /// How one op is sent, from the descriptor: "asyncOps.&lt;name&gt;.timeout" (ms), else "asyncOp.defaultTimeout",
    /// else 60000; "asyncOps.&lt;name&gt;.alwaysImmediate": send it at once, never held back to travel with the next
    /// state update (a hint for the transport).
    /// </summary>
    public class AsyncOpSettings
    {
        public AsyncOpSettings(int timeoutMs, bool alwaysImmediate)
        {
            this.TimeoutMs = timeoutMs;
            this.AlwaysImmediate = alwaysImmediate;
        }

        public int TimeoutMs { get; private set; }

        public bool AlwaysImmediate { get; private set; }
    }
}
