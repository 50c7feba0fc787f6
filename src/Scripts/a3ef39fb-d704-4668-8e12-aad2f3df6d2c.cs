namespace Kitty.Analytics
{
    /// <summary>
    /// An enum representing ErrorCodes that are triggered by event handlers encountering known error states.
    /// Errors that occur in the client which aren't handled to directly report to the game server will
    /// use the GenericError or UnknownError codes. See ServerError.ErrorCode for game server error codes.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Values are implicit, and NoGameServerConnection is 0, the default. Add new codes at the
        /// end so existing numbers stay the same.
        /// </summary>
        NoGameServerConnection,
        StateBranching,
        UnknownError,
        GenericError,
        NoInternetConnection,
        MissingRequiredAssets,
        UnderMaintenance,
        FileLoadFailure,
        RequestTimeout,
        ServerOOS,
        MissingData,
    }
}
