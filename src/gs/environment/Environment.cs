using System.Collections.Generic;

namespace gs.environment
{
    /// <summary>What the library was started with: StartupInfo is the descriptor given to GS.Init.</summary>
    public class Environment
    {
        public Environment(IDictionary<string, object> startupInfo)
        {
            this.StartupInfo = startupInfo ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> StartupInfo { get; private set; }
    }
}
