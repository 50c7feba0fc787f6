/*
 * Builds the game's client facade from services taken out of the dependency injector, failing
 * construction if any service other than the CRM client is missing. Reads, updates and events are
 * mostly forwarded to those services: state and frame updates to the state manager, storage
 * warnings to the store, and connection status to the connection. The client and social ids live
 * in one map that is loaded from the store at construction and written back whole after each
 * change. A client id is generated on first use and then kept across runs through the store.
 * Dispose hands cleanup to the injector.
 */
using System;
using System.Collections.Generic;
using gs.asyncop;
using gs.chat;
using gs.clan;
using gs.configuration;
using gs.connection;
using gs.data;
using gs.di;
using gs.inbox;
using gs.quest;
using gs.state;
using gs.store;

namespace gs.api
{
    /// <summary>
    /// The Client that GS.Init builds. Its parts come from the injector: the Store (ids), the Configuration
    /// (Config), the StateManager (State, Update and the state events) and the Connection (connection events); the
    /// ClanManager, ChatManager, QuestManager, IdentityManager, Inbox and CRM services are handed out as they are.
    /// The ids are kept in the store under "gs.api.ConcreteAPI" as {"clientId": ..., "socialId": ...}.
    /// </summary>
    public class ConcreteAPI : Client, IDisposable
    {
        private const string STORE_KEY = "gs.api.ConcreteAPI";
        private const string CLIENT_ID_KEY = "clientId";
        private const string SOCIAL_ID_KEY = "socialId";

        private readonly DefaultInjector injector;
        private readonly Store store;
        private readonly Configuration configuration;
        private readonly StateManager stateManager;
        private readonly Connection connection;
        private readonly AsyncOpManager asyncOps;
        /// <summary>
        /// The live ids map that ClientId and SocialId read from. SaveIds writes it back whole, so
        /// every change goes through this one instance.
        /// </summary>
        private readonly IDictionary<string, object> ids;

        public ConcreteAPI(DefaultInjector injector)
        {
            this.injector = injector;
            // Require throws an InvalidOperationException naming the service. A missing service
            // therefore stops construction here rather than causing a null reference later.
            store = Require(injector.GetService<Store>(), "gs.store.Store");
            configuration = Require(injector.GetService<Configuration>(), "gs.configuration.Configuration");
            stateManager = Require(injector.GetService<StateManager>(), "gs.state.StateManager");
            connection = Require(injector.GetService<Connection>(), "gs.connection.Connection");
            asyncOps = Require(injector.GetService<AsyncOpManager>(), "gs.asyncop.AsyncOpManager");
            ClanManager = Require(injector.GetService<ClanManager>(), "gs.clan.ClanManager");
            ChatManager = Require(injector.GetService<ChatManager>(), "gs.chat.ChatManager");
            QuestManager = Require(injector.GetService<QuestManager>(), "gs.quest.QuestManager");
            inbox = Require(injector.GetService<Inbox>(), "gs.inbox.Inbox");
            // The CRM client is fetched without Require, so CRM may be null.
            CRM = injector.GetService<gs.crm.CRMClient>();
            IdentityManager = Require(injector.GetService<gs.identity.IdentityManager>(), "gs.identity.IdentityManager");

            // A missing entry, or one that is not a map, starts the ids from an empty dictionary.
            ids = store.Get(STORE_KEY) as IDictionary<string, object> ?? new Dictionary<string, object>();
            // This runs only when there is no client id yet. The "N" format gives 32 hex digits
            // with no hyphens, and saving at once means later constructions find the id and keep
            // it.
            if (string.IsNullOrEmpty(Data.Opt<string>(ids, CLIENT_ID_KEY, null)))
            {
                Data.Set(ids, CLIENT_ID_KEY, Guid.NewGuid().ToString("N"));
                SaveIds();
            }
        }

        public IDictionary<string, object> Config { get { return configuration.data; } }

        public IDictionary<string, object> State { get { return stateManager.State; } }

        public gs.crm.CRMClient CRM { get; private set; }

        public ClanManager ClanManager { get; private set; }

        public ChatManager ChatManager { get; private set; }

        public QuestManager QuestManager { get; private set; }

        public gs.identity.IdentityManager IdentityManager { get; private set; }

        public Inbox inbox { get; private set; }

        public string ClientId { get { return Data.Opt<string>(ids, CLIENT_ID_KEY, null); } }

        public string SocialId
        {
            get { return Data.Opt<string>(ids, SOCIAL_ID_KEY, null); }
            set
            {
                // Setting the current value, including null when there is none, returns here
                // without saving or notifying the state manager.
                if (value == SocialId)
                {
                    return;
                }
                // Null deletes the key instead of storing null, so the getter falls back to its
                // null default.
                if (value == null)
                {
                    Data.Del(ids, SOCIAL_ID_KEY);
                }
                else
                {
                    Data.Set(ids, SOCIAL_ID_KEY, value);
                }
                // The new id is committed to the store before the state manager is told of the
                // change.
                SaveIds();
                stateManager.OnSocialIdChange(value);
            }
        }

        public void Update()
        {
            stateManager.Update();
        }

        public void SendAsyncOp(string name, IDictionary<string, object> request, Action<IDictionary<string, object>> onResponse, Action<APIError> onError)
        {
            asyncOps.Send(name, request, onResponse, onError);
        }

        /// <summary>
        /// These accessors forward handlers straight to the state manager, so a subscription made
        /// here is held on the state manager itself.
        /// </summary>
        public event EventHandler OnStateChange
        {
            add { stateManager.OnStateChange += value; }
            remove { stateManager.OnStateChange -= value; }
        }

        public event EventHandler OnStateException
        {
            add { stateManager.OnStateException += value; }
            remove { stateManager.OnStateException -= value; }
        }

        public event EventHandler OnStateFullUpdateRequested
        {
            add { stateManager.OnStateFullUpdateRequested += value; }
            remove { stateManager.OnStateFullUpdateRequested -= value; }
        }

        /// <summary>Raised when the server sends a new configuration (online only).</summary>
        public event EventHandler OnConfigChange;

        public event EventHandler OnStorageLow
        {
            add { store.OnStorageLow += value; }
            remove { store.OnStorageLow -= value; }
        }

        /// <summary>Raised with gs.connection.checker.ConnectionStatusEventArgs when the server becomes reachable or not.</summary>
        public event EventHandler OnConnectionStatusChange
        {
            // Handlers are attached to the connection's status event, which sends
            // gs.connection.checker.ConnectionStatusEventArgs.
            add { connection.OnStatusChange += value; }
            remove { connection.OnStatusChange -= value; }
        }

        /// <summary>Disposes the services (GS.Reset).</summary>
        public void Dispose()
        {
            // Only the injector is disposed here; the fields of this object still refer to its
            // services afterwards.
            injector.Dispose();
        }

        private void SaveIds()
        {
            // The whole map is written under STORE_KEY and committed right away, so each id change
            // is committed on its own.
            store.Set(STORE_KEY, ids);
            store.Commit();
        }

        /// <summary>
        /// Returns its argument unchanged, so a field can be assigned and checked for null in one
        /// expression.
        /// </summary>
        private static T Require<T>(T service, string name) where T : class
        {
            if (service == null)
            {
                throw new InvalidOperationException("GS needs a " + name + " service");
            }
            return service;
        }
    }
}
