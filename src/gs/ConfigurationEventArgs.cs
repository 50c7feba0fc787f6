using System;
using System.Collections.Generic;

namespace gs
{
    /// <summary>Sent with Client.OnConfigChange: the delta (see gs.data.Data) that changed the configuration.</summary>
    public class ConfigurationEventArgs : EventArgs
    {
        public ConfigurationEventArgs(IList<object> delta)
        {
            this.Delta = delta;
        }

        public IList<object> Delta { get; private set; }
    }
}
