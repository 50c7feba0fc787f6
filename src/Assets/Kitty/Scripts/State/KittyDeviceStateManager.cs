/*
 * Networked device state manager that batches updates per frame, flushes on demand and repairs
 * bootstrap state that arrives as a delta. OnStartup reads the update delay and creates the
 * FrameUpdateBuffer and ImmediateFlushResponder. Before that, Update and FlushImmediate skip the
 * buffer. Bootstrap rewrites the u parameter before the base class handles it.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.connection;
using gs.data;
using gs.environment;
using gs.log;
using gs.persist;
using gs.state;
using gs.system;
using gs.configuration;

namespace Kitty.State
{
    public class KittyDeviceStateManager : BootstrappableDeviceStateManager, IDisposable
    {
        private const string UPDATE_DELAY_CONFIG_PATH = "sm.update";

        private readonly Configuration config;

        readonly gs.environment.Environment env;
        private Logger logger = LoggerFactory.GetLogger<KittyDeviceStateManager>();

        private FrameUpdateBuffer frameUpdateBuffer;

        private ImmediateFlushResponder immediateFlushResponder;

        public KittyDeviceStateManager(gs.connection.Connection conn, SystemServices sys, gs.environment.Environment env, DeviceOnlyPersistence pers, Configuration config)
            : base(conn, sys, env, pers)
        {
            this.config = config;
            this.env = env;
        }

        public override void OnStartup()
        {
            // Keeps the inherited updateDelay when sm.update is absent from config.
            updateDelay = Data.Opt<int>(this.config.data, UPDATE_DELAY_CONFIG_PATH, updateDelay);
            // The buffer wraps base.Update. Update below calls the buffer rather than the base
            // directly.
            this.frameUpdateBuffer = new FrameUpdateBuffer(base.Update);

            this.immediateFlushResponder = new ImmediateFlushResponder(this.FlushImmediate);

            base.OnStartup();
        }

        public override void Bootstrap(IDictionary<string, object> bsParams)
        {
            TryFixStateAsDelta(bsParams);

            base.Bootstrap(bsParams);
        }

        /// <summary>
        /// A list under u is treated as a delta and rebuilt against an empty object. Trace: if
        /// state0 has keys a and b but the rebuilt state has only a, the local state0 is used
        /// instead. A null rebuild also falls back to state0. sendFullUpdate then makes the next
        /// sync send the whole state.
        /// </summary>
        void TryFixStateAsDelta(IDictionary<string, object> bsParams)
        {
            // Missing.Value marks an absent u. It is neither null nor a list, so the method
            // returns unchanged.
            object userStateObject = Data.Opt<object>(bsParams, "u", System.Reflection.Missing.Value);

            if (userStateObject == null || (userStateObject is IList<object>) == false)
            {
                // state is not a delta
                return;
            }

            logger.Error("User state found as delta. Fixing.");

            IList<object> state = userStateObject as IList<object>;

            // this is client side state cache and can be different on each device
            Dictionary<string, object> state0 = Data.Opt<Dictionary<string, object>>(this.env.StartupInfo, "state0", null);

            // delta always goes against empty state
            IDictionary<string, object> fixedState = Data.ApplyDelta(Data.Obj(), state);

            if (fixedState != null)
            {
                // check the state for "not-empty client" case
                // because client state of the relaunched in background app can be broken
                foreach (string key in (state0 ?? new Dictionary<string, object>()).Keys)
                {
                    if (!fixedState.ContainsKey(key))
                    {
                        logger.Error("User state found as delta. Cannot be fixed, resetting {0}", JSON.Stringify(fixedState));
                        fixedState = state0;
                        break;
                    }
                }
            }
            else
            {
                fixedState = state0;
            }

            // state0 may itself be null, in which case u is set to null.
            Data.Set(bsParams, "u", fixedState);

            this.sendFullUpdate = true;
        }

        /// <summary>
        /// Only the flush responder is disposed here.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.immediateFlushResponder != null)
            {
                this.immediateFlushResponder.Dispose();
            }
        }

        public override void Update()
        {
            if (this.frameUpdateBuffer != null)
            {
                this.frameUpdateBuffer.Update();
            }
        }

        public virtual void FlushImmediate()
        {
            if (this.frameUpdateBuffer != null)
            {
                this.frameUpdateBuffer.Flush();
            }

            // Persistence is flushed, and store-backed persistence committed, before a request is
            // scheduled with -1.
            this.PersistenceFlush(true);

            if (this.pers is StorePersistence)
            {
                StorePersistence storePers = this.pers as StorePersistence;
                storePers.Commit();
            }

            base.ScheduleRequest(-1);
        }

    }
}
