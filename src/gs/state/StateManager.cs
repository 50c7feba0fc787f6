using System;
using System.Collections.Generic;

namespace gs.state
{
    /// <summary>
    /// Keeps the player's state (Client.State). The game changes the tree in place (gs.data.Data.Set/Del);
    /// the manager saves it and, online, sends it to the server.
    /// </summary>
    public interface StateManager
    {
        IDictionary<string, object> State { get; }

        /// <summary>A sync point: the state may have changed; save it (and send it, online).</summary>
        void Update();

        /// <summary>Called by the client when the player's social id changed.</summary>
        void OnSocialIdChange(string socialId);

        /// <summary>The state was loaded or replaced (startup, bootstrap, a new social id).</summary>
        event EventHandler OnStateChange;

        /// <summary>Raised with StateExceptionArgs when the state cannot be kept in step.</summary>
        event EventHandler OnStateException;

        /// <summary>The server asked for the whole state instead of a delta.</summary>
        event EventHandler OnStateFullUpdateRequested;
    }
}
