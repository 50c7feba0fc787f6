using System;
using System.Collections.Generic;

namespace gs
{
    /// <summary>The API of a started library (GS.Api): the game's configuration, the player's state and their events.</summary>
    public interface Client
    {
        /// <summary>The game's configuration (the descriptor's "config0" offline).</summary>
        IDictionary<string, object> Config { get; }

        /// <summary>The player's state; the game changes it in place with gs.data.Data.</summary>
        IDictionary<string, object> State { get; }

        /// <summary>This installation's id, made once and kept in the device's store.</summary>
        string ClientId { get; }

        /// <summary>The player's social network id; null until set. Setting it is kept in the store and announced with OnStateChange.</summary>
        string SocialId { get; set; }

        /// <summary>A sync point: the state may have changed; save it (and send it, online).</summary>
        void Update();

        /// <summary>The state was loaded or replaced.</summary>
        event EventHandler OnStateChange;

        /// <summary>Raised with StateExceptionArgs when the state cannot be kept in step.</summary>
        event EventHandler OnStateException;

        /// <summary>The server asked for the whole state.</summary>
        event EventHandler OnStateFullUpdateRequested;

        /// <summary>Raised with ConfigurationEventArgs when the configuration changed.</summary>
        event EventHandler OnConfigChange;

        /// <summary>The device's storage could not take a write.</summary>
        event EventHandler OnStorageLow;
    }
}
