using System.Collections.Generic;

namespace gs.security
{
    /// <summary>
    /// Proves to the game server who sends a request: the user's id and a signature made with the user's secret,
    /// which the server handed out when the user was registered (see gs.bootstrap.ServerBootstrap). Requests are
    /// signed only once the credentials are set.
    /// </summary>
    public interface Authentication
    {
        /// <summary>The user whose credentials sign the requests, or null.</summary>
        string UserId { get; }

        bool HasCredentials { get; }

        void SetCredentials(string userId, string secret);

        void ClearCredentials();

        /// <summary>The headers (name → value) that sign a request to path with this body.</summary>
        IDictionary<string, string> Sign(string path, string body);
    }
}
