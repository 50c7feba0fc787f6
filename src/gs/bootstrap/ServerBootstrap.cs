using System.Collections.Generic;
using gs.connection;
using gs.data;
using gs.di;
using gs.log;
using gs.state;
using gs.store;

namespace gs.bootstrap
{
    /// <summary>
    /// The Bootstrap of an online client. At startup (inside GS.Init, which waits for it) it logs the device's user
    /// in to the server, registering a new user first when the device has none:
    ///   register  {}          -> {"r": {"userId", "secret"}}       (unsigned; the credentials are kept in the
    ///                                                               store under STORE_KEY)
    ///   bootstrap {}          -> {"r": {"userId", "name", "image", "u": the user's state or null, "v": its version}}
    ///                            (signed; {"error": {"error": 401}} when the server does not know the credentials,
    ///                            and the user is registered afresh)
    /// Then the signed requests held back are sent (ServerLink.Ready) and the state manager gets
    /// Bootstrap({"u": state}) and the version to sync against; a new user (no "u") keeps the device's state and
    /// sends all of it. When the server cannot be reached, startup throws and GS.Init fails (GS.GetAPI() is null).
    /// </summary>
    public class ServerBootstrap : Bootstrap, Lifecycle
    {
        public const string STORE_KEY = "gs.bootstrap.ServerBootstrap";
        public const int AUTH_FAILED = 401;

        private static readonly Logger logger = LoggerFactory.GetLogger<ServerBootstrap>();

        private readonly ServerLink link;
        private readonly StateManager stateManager;
        private readonly Store store;

        public ServerBootstrap(ServerLink link, StateManager stateManager, Store store)
        {
            this.link = link;
            this.stateManager = stateManager;
            this.store = store;
        }

        public bool Connected { get; private set; }

        public string UserId { get; private set; }

        public string DisplayName { get; private set; }

        public string DisplayImage { get; private set; }

        public void OnStartup()
        {
            if (!link.Online)
            {
                logger.Warn("No server url; the user stays on the device");
                return;
            }
            if (link.Authentication == null)
            {
                throw new APIError("The server bootstrap needs a gs.security.Authentication");
            }
            IDictionary<string, object> reply = null;
            IDictionary<string, object> credentials = store.Get(STORE_KEY) as IDictionary<string, object>;
            string userId = Data.Opt<string>(credentials, "userId", null);
            string secret = Data.Opt<string>(credentials, "secret", null);
            if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(secret))
            {
                link.Authentication.SetCredentials(userId, secret);
                reply = link.Post("bootstrap", Data.Obj(), true);
                if (Data.Opt<int>(reply, "error.error", 0) == AUTH_FAILED)
                {
                    logger.Warn("The server does not know user {0}; registering a new user", userId);
                    link.Authentication.ClearCredentials();
                    reply = null;
                }
            }
            if (reply == null)
            {
                IDictionary<string, object> registered = Answer("register", link.Post("register", Data.Obj(), false));
                userId = Data.Get<string>(registered, "userId");
                secret = Data.Get<string>(registered, "secret");
                store.Set(STORE_KEY, Data.Obj("userId", userId, "secret", secret));
                store.Commit();
                link.Authentication.SetCredentials(userId, secret);
                logger.Info("Registered user {0}", userId);
                reply = link.Post("bootstrap", Data.Obj(), true);
            }
            IDictionary<string, object> user = Answer("bootstrap", reply);
            UserId = Data.Get<string>(user, "userId");
            DisplayName = Data.Opt<string>(user, "name", null);
            DisplayImage = Data.Opt<string>(user, "image", null);
            Connected = true;
            logger.Info("Logged in as user {0}", UserId);
            link.Ready();

            BootstrappableDeviceStateManager bootstrappable = stateManager as BootstrappableDeviceStateManager;
            if (bootstrappable == null)
            {
                logger.Warn("State manager {0} cannot take the server's state", stateManager.GetType().FullName);
                return;
            }
            bootstrappable.AttachServer(link, Data.Opt<long>(user, "v", 0L));
            bootstrappable.Bootstrap(Data.Obj("u", Data.Opt<object>(user, "u", null)));
        }

        private static IDictionary<string, object> Answer(string path, IDictionary<string, object> reply)
        {
            object error = Data.Opt<object>(reply, "error", null);
            if (error != null)
            {
                throw new gs.asyncop.AsyncOpError(path, error);
            }
            IDictionary<string, object> answer = Data.Opt<IDictionary<string, object>>(reply, "r", null);
            if (answer == null)
            {
                throw new APIError("The server's answer to {0} has no result", path);
            }
            return answer;
        }
    }
}
