using System;
using System.Collections.Generic;
using System.Reflection;
using gs.api;
using gs.data;
using gs.debug;
using gs.di;
using gs.log;

namespace gs
{
    /// <summary>
    /// The library's entry point. GS.Init(descriptor, callback) starts a Client (GS.Api) from a descriptor:
    /// - "di": service type name → implementation class name, over the defaults below; every service named
    ///   whose type exists is built by a DefaultInjector (PriorityService ones first) and started;
    /// - "assemblyPaths": names of assemblies to load before the types are looked up;
    /// - "config0" / "state0": the game's configuration and the first state of a new player;
    /// - "sm.update": milliseconds between the state manager's saves (60000 by default); "http.url": the
    ///   server, empty offline; the rest is read by the services that need it (StartupInfo).
    /// Online, "gs.bootstrap.Bootstrap" (gs.bootstrap.ServerBootstrap) logs the device's user in to the server at
    /// "http.url" while the services start (Init waits for the server's answer, at most the descriptor's "timeout"
    /// ms); async ops then go over HTTP (gs.asyncop.HttpAsyncOpTransport) and the state manager sends the state's
    /// changes to the server (gs.state.BootstrappableDeviceStateManager).
    /// Init completes, and calls callback, before it returns. When it fails
    /// the error is logged, GetAPI() is null and callback is still called. GS.Reset() disposes the client and its
    /// services; the next Init starts again from the store on disk.
    /// </summary>
    public static class GS
    {
        private static readonly Logger logger = LoggerFactory.GetLogger("gs.GS");

        private static readonly Dictionary<string, string> DEFAULT_SERVICES = new Dictionary<string, string>
        {
            { "gs.store.Store", "gs.store.FileStore" },
            { "gs.persist.DeviceOnlyPersistence", "gs.persist.StorePersistence" },
            { "gs.state.StateManager", "gs.state.DeviceStateManager" },
            { "gs.util.GSGameObjectFactory", "gs.util.UnityGameObjectFactory" },
            { "gs.clan.ClanManager", "gs.clan.AsyncOpClanManager" },
            { "gs.chat.ChatManager", "gs.chat.DefaultChatManager" },
            { "gs.chat.ChatTransport", "gs.chat.HttpChatTransport" },
            { "gs.quest.QuestManager", "gs.quest.DefaultQuestManager" },
            { "gs.security.Authentication", "gs.security.HMACAuthentication" },
            { "gs.asyncop.AsyncOpTransport", "gs.asyncop.HttpAsyncOpTransport" },
            { "gs.crm.CRMAdapter", "gs.crm.ConfigCRMAdapter" },
            { "gs.popup.PopupFactory", "gs.popup.UnityPopupFactory" },
        };

        private static ConcreteAPI api;
        private static string gameId;

        /// <summary>The running client, or null.</summary>
        public static Client Api { get { return api; } }

        /// <summary>The running client, or null; with a game id, only if it was started with that "gameId".</summary>
        public static Client GetAPI(string id = null)
        {
            if (id != null && id != gameId)
            {
                return null;
            }
            return api;
        }

        public static void Init(IDictionary<string, object> descriptor, Action callback)
        {
            if (api != null)
            {
                logger.Warn("GS.Init while a client is running; resetting it first");
                Reset();
            }
            DefaultInjector injector = null;
            try
            {
                foreach (string assemblyName in Data.Opt<IList<string>>(descriptor, "assemblyPaths", new string[0]))
                {
                    LoadAssembly(assemblyName);
                }
                Dictionary<string, object> services = new Dictionary<string, object>();
                foreach (KeyValuePair<string, string> kvp in DEFAULT_SERVICES)
                {
                    services[kvp.Key] = kvp.Value;
                }
                IDictionary<string, object> di = Data.Opt<IDictionary<string, object>>(descriptor, "di", null);
                if (di != null)
                {
                    foreach (KeyValuePair<string, object> kvp in di)
                    {
                        services[kvp.Key] = kvp.Value;
                    }
                }
                injector = new DefaultInjector(services);
                injector.Register(typeof(gs.environment.Environment), new gs.environment.Environment(descriptor));
                injector.StartAll();
                api = new ConcreteAPI(injector);
                gameId = Data.Opt<string>(descriptor, "gameId", null);
                logger.Info("Started client {0}", api.ClientId);
            }
            catch (Exception e)
            {
                logger.Error("GS.Init failed: {0}", e);
                if (injector != null)
                {
                    injector.Dispose();
                }
                api = null;
            }
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>Disposes the running client and its services (unsaved state changes are not written).</summary>
        public static void Reset()
        {
            if (api != null)
            {
                ConcreteAPI old = api;
                api = null;
                gameId = null;
                old.Dispose();
            }
        }

        /// <summary>Debug settings; LOGGING takes the log levels (see gs.log.Logger).</summary>
        public static void Debug(DebugFlags flag, object value)
        {
            switch (flag)
            {
                case DebugFlags.LOGGING:
                    IDictionary<string, object> levels = value as IDictionary<string, object>;
                    if (levels == null)
                    {
                        logger.Warn("GS.Debug(LOGGING) needs a map of levels; got {0}", value);
                        return;
                    }
                    Logger.SetLevels(levels);
                    break;
            }
        }

        private static void LoadAssembly(string name)
        {
            try
            {
                Assembly.Load(name);
            }
            catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException || e is ArgumentException)
            {
                logger.Warn("Cannot load assembly {0}: {1}", name, e.Message);
            }
        }
    }
}
