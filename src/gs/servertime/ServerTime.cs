namespace gs.servertime
{
    /// <summary>The game server's clock, as the library sees it.</summary>
    public interface ServerTime
    {
        /// <summary>True when the clock can be trusted (synchronized with the server, or the device's own when offline).</summary>
        bool IsClockValid();
    }
}
