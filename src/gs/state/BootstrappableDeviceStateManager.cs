using System.Collections.Generic;
using gs.connection;
using gs.data;
using gs.log;
using gs.persist;
using gs.system;

namespace gs.state
{
    /// <summary>
    /// A device state manager whose state comes from the server when the client connects: Bootstrap gets the
    /// user's state. Sending the state back to the server (a delta, or the whole state when sendFullUpdate is set)
    /// belongs to the server transport of the online issue; until then a request only commits the state on the
    /// device, as DeviceStateManager does.
    /// </summary>
    public class BootstrappableDeviceStateManager : DeviceStateManager
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<BootstrappableDeviceStateManager>();

        protected readonly Connection connection;

        /// <summary>Set when the next request must carry the whole state rather than a delta.</summary>
        protected bool sendFullUpdate;

        public BootstrappableDeviceStateManager(Connection conn, SystemServices sys, gs.environment.Environment env, DeviceOnlyPersistence pers)
            : base(sys, env, pers)
        {
            this.connection = conn;
        }

        /// <summary>
        /// Takes the user's state from bsParams "u" (a map): it replaces the state, is saved, and OnStateChange is
        /// raised. Without a map under "u" the device's state is kept.
        /// </summary>
        public virtual void Bootstrap(IDictionary<string, object> bsParams)
        {
            IDictionary<string, object> userState = Data.Opt<IDictionary<string, object>>(bsParams, "u", null);
            if (userState == null)
            {
                logger.Warn("Bootstrap without a user state; keeping the device's state");
                return;
            }
            State = userState;
            PersistenceFlush(true);
            ScheduleRequest(0);
            RaiseStateChange();
        }
    }
}
