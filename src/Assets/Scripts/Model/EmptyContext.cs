using gs.data;
using System;

namespace Kitty.DataModel
{
    // An empty context able to be applied.
    public class EmptyContext : IContext
    {
        #region Private Members

        private EventHandler applied;
        private bool alreadyApplied = false;

        #endregion

        #region Public Members

        public EmptyContext()
        {
        }

        // Exposing the applied event.
        public event EventHandler Applied
        {
            add
            {
                applied += value;

                // Handlers added after Apply run immediately, so late subscribers still see the
                // application.
                if (alreadyApplied)
                {
                    value(this, System.EventArgs.Empty);
                }
            }
            remove
            {
                applied -= value;
            }
        }

        // Applying the context manually invokes the applied flag.
        public void Apply()
        {
            // The flag is set before raising the event, so handlers that subscribe during the
            // callback also run at once. Each Apply call raises the event again.
            alreadyApplied = true;
            if (applied != null)
            {
                applied(this, System.EventArgs.Empty);
            }
        }

        #endregion
    }
}
