using System.Collections.Generic;
using gs.data;

namespace gs.configuration
{
    /// <summary>
    /// The game's configuration (Client.Config): the descriptor's "config0" tree. Offline that is all there is;
    /// an online client will replace it with the server's configuration and announce it with
    /// Client.OnConfigChange.
    /// </summary>
    public class Configuration
    {
        public Configuration(gs.environment.Environment env)
        {
            this.data = Data.Opt<IDictionary<string, object>>(env.StartupInfo, "config0", null)
                ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> data { get; private set; }
    }
}
