using System;
using gs.connection.checker;
using gs.data;

namespace gs.connection
{
    /// <summary>
    /// The link to the game server at the descriptor's "http.url". With no url the client is offline and the
    /// connection is never available. ServerLink talks to the server and reports whether it
    /// answered through Report.
    /// </summary>
    public class Connection
    {
        public Connection(gs.environment.Environment env)
        {
            this.Url = Data.Opt<string>(env.StartupInfo, "http.url", null);
        }

        /// <summary>Raised with ConnectionStatusEventArgs when the server becomes reachable or unreachable.</summary>
        public event EventHandler OnStatusChange;

        public string Url { get; private set; }

        public bool Available { get; private set; }

        /// <summary>Whether the server answered the last request (ServerLink reports it on the frame-update thread).</summary>
        public void Report(bool available)
        {
            SetAvailable(available);
        }

        protected void SetAvailable(bool available)
        {
            if (available == Available)
            {
                return;
            }
            Available = available;
            EventHandler handler = OnStatusChange;
            if (handler != null)
            {
                handler(this, new ConnectionStatusEventArgs(available));
            }
        }
    }
}
