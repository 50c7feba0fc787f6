using System;

namespace gs.connection.checker
{
    /// <summary>Whether the game server can be reached now.</summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(bool connectionAvailable)
        {
            this.ConnectionAvailable = connectionAvailable;
        }

        public bool ConnectionAvailable { get; private set; }
    }
}
