namespace gs.log
{
    /// <summary>Message levels, lowest first. A logger prints the messages at or above its level.</summary>
    public enum LogLevel
    {
        DEBUG = 0,
        INFO = 1,
        WARNING = 2,
        ERROR = 3,
    }
}
