namespace gs.debug
{
    /// <summary>What GS.Debug(flag, value) sets.</summary>
    public enum DebugFlags
    {
        /// <summary>The log levels: a map from logger name prefix (or ".default") to a LogLevel or its number.</summary>
        LOGGING,
    }
}
