using System.Collections.Generic;
using gs.connection;
using gs.data;
using gs.log;
using gs.persist;
using gs.system;

namespace gs.state
{
    /// <summary>
    /// A device state manager whose state is kept by the game server too. The Bootstrap (gs.bootstrap.ServerBootstrap)
    /// attaches the server (AttachServer, with the version of the user's state there) and hands over the user's
    /// state (Bootstrap). From then on every request (each sync point that found a change, see DeviceStateManager)
    /// also sends the server what changed since the state it last took, as a delta (see gs.data.Data.ApplyDelta),
    /// or the whole state (the delta [["", state]]) when sendFullUpdate is set:
    ///   sync {"v": the version the delta applies to, "delta": [...]} -> {"r": {"v": the new version}}
    /// One sync is on its way at a time; changes made meanwhile go with the next one. The server refuses a delta
    /// made against another version than its own ({"error": {"error": 409}}: the state was changed from another
    /// device): OnStateException is raised with StateExceptionCodes.STATE_BRANCHING. When it cannot apply a delta
    /// ({"error": {"error": 422}}) it wants the whole state: OnStateFullUpdateRequested is raised and the whole
    /// state is sent. When the server cannot be reached the changes are sent with the next request.
    /// Without a server (not bootstrapped) a request only commits the state on the device.
    /// The device keeps with its state the server's version that state goes on from (under VERSION_KEY, {"v": ...}:
    /// the version a sync makes, from the moment it is sent), so that at the next start the device's state is kept,
    /// and what changed in it sent, unless the server's copy is newer: changes the server did not get before the game
    /// was left, or made while it could not be reached, are not lost.
    /// </summary>
    public class BootstrappableDeviceStateManager : DeviceStateManager
    {
        /// <summary>
        /// The server's codes under "error.error": 409 is a delta made against another version than
        /// the server's, and 422 is a delta the server could not apply.
        /// </summary>
        public const int STATE_BRANCHING = 409;
        public const int FULL_UPDATE_REQUIRED = 422;

        /// <summary>The persistence key of the server's version that the device's saved state goes on from.</summary>
        public const string VERSION_KEY = "gs.state.BootstrappableDeviceStateManager";

        private static readonly Logger logger = LoggerFactory.GetLogger<BootstrappableDeviceStateManager>();

        protected readonly Connection connection;

        /// <summary>Set when the next request must carry the whole state rather than a delta.</summary>
        protected bool sendFullUpdate;

        private ServerLink server;
        private IDictionary<string, object> syncedState;
        private long syncedVersion;
        private bool syncing;
        private bool syncAgain;

        public BootstrappableDeviceStateManager(Connection conn, SystemServices sys, gs.environment.Environment env, DeviceOnlyPersistence pers)
            : base(sys, env, pers)
        {
            this.connection = conn;
        }

        /// <summary>The version of the state the server holds, as far as this client knows.</summary>
        public long SyncedVersion
        {
            get { return syncedVersion; }
        }

        /// <summary>True while a sync is on its way or changes wait to be sent.</summary>
        public bool SyncPending
        {
            // Works out a whole delta each time it is read.
            get { return syncing || (server != null && (sendFullUpdate || Delta().Count > 0)); }
        }

        /// <summary>Links the state to the server, whose copy has version (called by the bootstrap before Bootstrap).</summary>
        public void AttachServer(ServerLink link, long version)
        {
            server = link;
            syncedVersion = version;
            // Until Bootstrap takes the user's state, the delta is measured against an empty map,
            // so every key of the state counts as changed.
            syncedState = new Dictionary<string, object>();
        }

        /// <summary>
        /// Takes the user's state from bsParams "u" (a map): it replaces the state, is saved, and OnStateChange is
        /// raised. Without a map under "u" (a new user) the device's state is kept and all of it is sent to the server;
        /// when the device's state goes on from the server's version (or a later one) it is kept and what changed is sent.
        /// </summary>
        public virtual void Bootstrap(IDictionary<string, object> bsParams)
        {
            IDictionary<string, object> userState = Data.Opt<IDictionary<string, object>>(bsParams, "u", null);
            if (userState == null)
            {
                logger.Info("Bootstrap without a user state; the device's state goes to the server");
                // syncedState stays empty here, so the whole device state goes in the next sync.
                sendFullUpdate = true;
                ScheduleRequest(0);
                return;
            }
            // The saved version is -1 when none was saved. Example: a sync sent at server version
            // 7 saved 8, so a server reporting 7 or 8 keeps the device's state, and one reporting
            // 9 replaces it.
            if (State != null && Data.Opt<long>(pers.Load(VERSION_KEY), "v", -1L) >= syncedVersion)
            {
                logger.Info("The device's state goes on from the server's version {0}; what changed goes to the server", syncedVersion);
                // Measuring against the server's copy makes the delta carry exactly what the
                // device changed.
                syncedState = Data.Clone(userState);
                ScheduleRequest(0);
                return;
            }
            State = userState;
            // A pending full update sends the whole state anyway, so the baseline is left as it
            // is.
            if (!sendFullUpdate)
            {
                syncedState = Data.Clone(userState);
            }
            PersistenceFlush(true);
            // Saved after the flush, so the stored version matches the state just stored.
            SaveVersion(syncedVersion);
            ScheduleRequest(0);
            RaiseStateChange();
        }

        /// <summary>Sends the server what changed, when attached to one, and commits the state on the device.</summary>
        protected override void SendRequest()
        {
            // Sync saves the version before base.SendRequest commits the state with it.
            if (server != null && State != null)
            {
                Sync();
            }
            base.SendRequest();
        }

        private void Sync()
        {
            if (syncing)
            {
                // OnSynced schedules a new request when the reply arrives, so changes made
                // meanwhile are not lost.
                syncAgain = true;
                return;
            }
            IList<object> delta = sendFullUpdate ? Data.Arr(Data.Arr("", Data.Clone(State))) : Delta();
            // Nothing changed: no sync goes out and syncing stays false.
            if (delta.Count == 0)
            {
                return;
            }
            // This snapshot becomes the baseline on success, so edits made while the sync is on
            // its way remain in the next delta.
            IDictionary<string, object> sent = Data.Clone(State);
            // Only the full update that succeeded clears the flag, even if it is set again
            // meanwhile.
            bool full = sendFullUpdate;
            syncing = true;
            PersistenceFlush(false);
            // Saved before the post (7 → 8), so a game left before the reply still keeps its state
            // at the next start.
            SaveVersion(syncedVersion + 1);
            server.PostAsync("sync", Data.Obj("v", syncedVersion, "delta", delta), true, 0,
                reply => OnSynced(reply, sent, full),
                error =>
                {
                    logger.Warn("State sync failed: {0}; the changes go with the next request", error.Message);
                    // No retry is scheduled. The baseline is unchanged, so the same changes go
                    // with the next request.
                    syncing = false;
                    syncAgain = false;
                },
                true);
        }

        private void OnSynced(IDictionary<string, object> reply, IDictionary<string, object> sent, bool full)
        {
            // Cleared first, so the request scheduled below can start a sync.
            syncing = false;
            int code = Data.Opt<int>(reply, "error.error", 0);
            // A reply with neither an error nor "r.v" falls to the last branch with code 0.
            if (code == 0 && Data.Has(reply, "r.v"))
            {
                syncedVersion = Data.Get<long>(reply, "r.v");
                // The baseline is the state as sent, not the current one.
                syncedState = sent;
                if (full)
                {
                    sendFullUpdate = false;
                }
            }
            else if (code == FULL_UPDATE_REQUIRED)
            {
                logger.Warn("The server wants the whole state: {0}", Data.Opt<string>(reply, "error.msg", ""));
                // The version and baseline stay. The next request sends the whole state.
                sendFullUpdate = true;
                syncAgain = true;
                RaiseFullUpdateRequested();
            }
            else
            {
                // Codes other than 409 are passed on as they are. No request is scheduled, and the
                // return skips the syncAgain step.
                logger.Error("The server refused the state: {0}", JSON.Stringify(Data.Opt<object>(reply, "error", null)));
                syncAgain = false;
                // Puts back the version saved before the post, so at the next start a server that
                // has moved on replaces the device's state.
                SaveVersion(syncedVersion);
                RaiseStateException(new StateExceptionArgs(code == STATE_BRANCHING ? StateExceptionCodes.STATE_BRANCHING : code,
                    Data.Opt<string>(reply, "error.msg", "state sync refused")));
                return;
            }
            if (syncAgain)
            {
                syncAgain = false;
                ScheduleRequest(0);
            }
        }

        /// <summary>Keeps with the device's state (committed with it) the server's version it goes on from.</summary>
        private void SaveVersion(long version)
        {
            pers.Save(VERSION_KEY, new SavedVersion(version), "version");
        }

        /// <summary>What changed since the state the server last took.</summary>
        private IList<object> Delta()
        {
            List<object> delta = new List<object>();
            // Only called with a server attached, so syncedState is set.
            Diff(syncedState, State, string.Empty, delta);
            return delta;
        }

        /// <summary>Adds to delta the changes that turn map from into map to; path is their place in the state.</summary>
        private static void Diff(IDictionary<string, object> from, IDictionary<string, object> to, string path, List<object> delta)
        {
            foreach (KeyValuePair<string, object> kvp in from)
            {
                // Null counts as absent: a key is removed ([path]) only when its old value was not
                // null.
                if (!to.ContainsKey(kvp.Key) || to[kvp.Key] == null)
                {
                    if (kvp.Value != null)
                    {
                        if (!Nameable(kvp.Key))
                        {
                            // Entries already added for this map stay ahead of the whole-map
                            // entry. At the root they are cleared.
                            AddWholeMap(to, path, delta);
                            return;
                        }
                        delta.Add(Data.Arr(path + kvp.Key));
                    }
                }
            }
            foreach (KeyValuePair<string, object> kvp in to)
            {
                if (kvp.Value == null)
                {
                    continue;
                }
                object old;
                from.TryGetValue(kvp.Key, out old);
                IDictionary<string, object> oldMap = old as IDictionary<string, object>;
                IDictionary<string, object> newMap = kvp.Value as IDictionary<string, object>;
                // Recurses only when both sides are maps. Otherwise the value is set whole, e.g.
                // ["a.b", 4] for a.b going from 3 to 4.
                if (oldMap != null && newMap != null && Nameable(kvp.Key))
                {
                    Diff(oldMap, newMap, path + kvp.Key + ".", delta);
                }
                else if (!Nameable(kvp.Key))
                {
                    AddWholeMap(to, path, delta);
                    return;
                }
                else if (JSON.Stringify(old) != JSON.Stringify(kvp.Value))
                {
                    delta.Add(Data.Arr(path + kvp.Key, Data.Clone(kvp.Value)));
                }
            }
        }

        /// <summary>Whether a dotted path can name the key (it is not empty and holds no dot).</summary>
        private static bool Nameable(string key)
        {
            // "a.b" and "" cannot be named.
            return key.Length > 0 && key.IndexOf('.') < 0;
        }

        /// <summary>Adds to delta the whole map to, at path, in place of its changes: for a key that a dotted path
        /// cannot name. At the root, the whole state replaces every change.</summary>
        private static void AddWholeMap(IDictionary<string, object> to, string path, List<object> delta)
        {
            if (path.Length == 0)
            {
                // The same [["", state]] form as a full update.
                delta.Clear();
                delta.Add(Data.Arr("", Data.Clone(to)));
                return;
            }
            // Drops the trailing dot: "a.b." becomes "a.b".
            delta.Add(Data.Arr(path.Substring(0, path.Length - 1), Data.Clone(to)));
        }

        /// <summary>The saved form of a version: {"v": version}.</summary>
        private class SavedVersion : Persistable
        {
            private readonly long version;

            public SavedVersion(long version)
            {
                this.version = version;
            }

            public object persist(string reason)
            {
                // The {"v": ...} form that Bootstrap reads back.
                return Data.Obj("v", version);
            }
        }
    }
}
