namespace gs
{
    /// <summary>The error codes of StateExceptionArgs.</summary>
    public static class StateExceptionCodes
    {
        /// <summary>The state was changed from two places (another device or client) and the copies diverged.</summary>
        public const int STATE_BRANCHING = 1;
    }
}
