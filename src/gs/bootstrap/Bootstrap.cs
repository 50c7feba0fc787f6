namespace gs.bootstrap
{
    /// <summary>
    /// Connects the device's user to the game server when the client starts (GS.Init): registers or logs in the
    /// user and hands the user's state to the state manager. Offline there is none (GSInitAsyncTask removes it).
    /// </summary>
    public interface Bootstrap
    {
        /// <summary>True once the user is logged in to the server.</summary>
        bool Connected { get; }

        /// <summary>The user's id on the server, or null.</summary>
        string UserId { get; }

        /// <summary>The name other players see, as the server keeps it.</summary>
        string DisplayName { get; }

        /// <summary>The image other players see, as the server keeps it.</summary>
        string DisplayImage { get; }
    }
}
