using System;
using System.Collections.Generic;
using gs.data;
using gs.di;
using gs.log;
using gs.persist;
using gs.system;

namespace gs.state
{
    /// <summary>
    /// Keeps the player's state on the device only.
    /// - Startup (OnStartup): the state saved in the persistence under STATE_KEY, else a copy of the descriptor's
    ///   "state0". OnStateChange is raised.
    /// - Update(): a sync point, called by Client.Update() and by the manager itself every updateDelay ms (the
    ///   descriptor's "sm.update", 60000 by default). A state that changed since it was last saved is put in the
    ///   persistence (PersistenceFlush) and a request is scheduled (ScheduleRequest) for the next frame; for a
    ///   device-only manager the request commits the persistence to disk.
    /// - When the app pauses or quits the state is saved and committed at once. Subclasses flush on demand with
    ///   PersistenceFlush(true) and StorePersistence.Commit().
    /// </summary>
    public class DeviceStateManager : StateManager, Lifecycle, Persistable
    {
        /// <summary>The persistence key of the state.</summary>
        public const string STATE_KEY = "gs.state.DeviceStateManager";

        private const int DEFAULT_UPDATE_DELAY = 60000;
        private const long NO_REQUEST = -1;

        private static readonly Logger logger = LoggerFactory.GetLogger<DeviceStateManager>();

        protected readonly DeviceOnlyPersistence pers;
        protected int updateDelay;

        private readonly gs.environment.Environment environment;
        private string savedJson;
        private long sinceUpdate;
        private long requestCountdown = NO_REQUEST;
        private bool stateChangePending;

        public event EventHandler OnStateChange;
        public event EventHandler OnStateException;
        public event EventHandler OnStateFullUpdateRequested;

        public DeviceStateManager(SystemServices sys, gs.environment.Environment env, DeviceOnlyPersistence pers)
        {
            this.pers = pers;
            this.environment = env;
            this.updateDelay = Data.Opt<int>(env.StartupInfo, "sm.update", DEFAULT_UPDATE_DELAY);
            if (sys != null)
            {
                sys.OnUpdate += Tick;
                sys.OnPause += OnPause;
            }
        }

        public IDictionary<string, object> State { get; protected set; }

        public virtual void OnStartup()
        {
            IDictionary<string, object> saved = pers.Load(STATE_KEY) as IDictionary<string, object>;
            if (saved != null)
            {
                State = saved;
                savedJson = JSON.Stringify(State);
                logger.Info("Loaded the saved state");
            }
            else
            {
                State = Data.Clone(Data.Opt<IDictionary<string, object>>(environment.StartupInfo, "state0", null))
                    ?? new Dictionary<string, object>();
                savedJson = null;
                logger.Info("No saved state; starting from state0");
            }
            RaiseStateChange();
        }

        public virtual void Update()
        {
            if (PersistenceFlush(false))
            {
                ScheduleRequest(0);
            }
        }

        /// <summary>A device-only state does not depend on the social id: the state change is announced on the next frame.</summary>
        public virtual void OnSocialIdChange(string socialId)
        {
            stateChangePending = true;
        }

        /// <summary>The state to save: a deep copy of it.</summary>
        public object persist(string reason)
        {
            return Data.Clone(State);
        }

        /// <summary>
        /// Puts the state in the persistence when it changed since it was last saved, or always when forced.
        /// Returns whether it did.
        /// </summary>
        protected bool PersistenceFlush(bool force)
        {
            if (State == null)
            {
                return false;
            }
            string json = JSON.Stringify(State);
            if (!force && json == savedJson)
            {
                return false;
            }
            pers.Save(STATE_KEY, this, force ? "flush" : "update");
            savedJson = json;
            return true;
        }

        /// <summary>Sends a request (SendRequest) after delay milliseconds: 0 is the next frame, a negative delay now.</summary>
        protected void ScheduleRequest(long delay)
        {
            if (delay < 0)
            {
                requestCountdown = NO_REQUEST;
                SendRequest();
                return;
            }
            if (requestCountdown == NO_REQUEST || delay < requestCountdown)
            {
                requestCountdown = delay;
            }
        }

        /// <summary>A device-only request: the persistence is committed to disk.</summary>
        protected virtual void SendRequest()
        {
            StorePersistence storePers = pers as StorePersistence;
            if (storePers != null)
            {
                storePers.Commit();
            }
        }

        protected void RaiseStateChange()
        {
            EventHandler handler = OnStateChange;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Raises OnStateException with args (a StateExceptionArgs).</summary>
        protected void RaiseStateException(StateExceptionArgs args)
        {
            EventHandler handler = OnStateException;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected void RaiseFullUpdateRequested()
        {
            EventHandler handler = OnStateFullUpdateRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Tick(long elapsed)
        {
            if (stateChangePending)
            {
                stateChangePending = false;
                RaiseStateChange();
            }
            sinceUpdate += elapsed;
            if (sinceUpdate >= updateDelay)
            {
                sinceUpdate = 0;
                Update();
            }
            if (requestCountdown != NO_REQUEST)
            {
                requestCountdown -= elapsed;
                if (requestCountdown <= 0)
                {
                    requestCountdown = NO_REQUEST;
                    SendRequest();
                }
            }
        }

        private void OnPause()
        {
            PersistenceFlush(false);
            ScheduleRequest(-1);
        }
    }
}
