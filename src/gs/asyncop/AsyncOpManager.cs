using System;
using System.Collections.Generic;
using gs.connection;
using gs.data;
using gs.log;
using gs.system;

namespace gs.asyncop
{
    /// <summary>
    /// Sends the game's async ops (Client.SendAsyncOp): a request map sent to the game server under an op name
    /// ("Ping", "GetClans", "competitions.StartTask" ...), answered later with a response map or an error.
    /// - Exactly one of onResponse and onError is called, on a frame update after Send returned (never inside it),
    ///   on the thread that runs the frame updates.
    /// - Offline (the descriptor has no "http.url") every op fails with an OfflineError.
    /// - Online the op goes to the AsyncOpTransport; without one it fails with an APIError saying so. The server's
    ///   error answers come as AsyncOpError (ErrorData is the server's error map); an op unanswered within its
    ///   timeout (AsyncOpSettings) fails with an AsyncOpTimeoutError.
    /// Dispose drops the ops still waiting: their callbacks are not called.
    /// </summary>
    public class AsyncOpManager : IDisposable
    {
        private const int DEFAULT_TIMEOUT = 60000;

        private static readonly Logger logger = LoggerFactory.GetLogger<AsyncOpManager>();

        private readonly Connection connection;
        private readonly SystemServices sys;
        private readonly IDictionary<string, object> startupInfo;
        private readonly AsyncOpTransport transport;
        private readonly List<AsyncOpCall> waiting = new List<AsyncOpCall>();

        public AsyncOpManager(Connection connection, SystemServices sys, gs.environment.Environment env, AsyncOpTransport transport = null)
        {
            this.connection = connection;
            this.sys = sys;
            this.startupInfo = env.StartupInfo;
            this.transport = transport;
            sys.OnUpdate += Tick;
        }

        /// <summary>True when ops go to a server (the descriptor has an "http.url").</summary>
        public bool Online
        {
            get { return !string.IsNullOrEmpty(connection.Url); }
        }

        /// <summary>The number of ops sent and not yet answered to their caller.</summary>
        public int WaitingCount
        {
            get { return waiting.Count; }
        }

        public AsyncOpSettings GetSettings(string name)
        {
            int defaultTimeout = Data.Opt<int>(startupInfo, "asyncOp.defaultTimeout", DEFAULT_TIMEOUT);
            IDictionary<string, object> ops = Data.Opt<IDictionary<string, object>>(startupInfo, "asyncOps", null);
            object opSettings = null;
            if (ops != null)
            {
                ops.TryGetValue(name, out opSettings);
            }
            return new AsyncOpSettings(Data.Opt<int>(opSettings, "timeout", defaultTimeout),
                Data.Opt<bool>(opSettings, "alwaysImmediate", false));
        }

        public void Send(string name, IDictionary<string, object> request,
            Action<IDictionary<string, object>> onResponse, Action<APIError> onError)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An async op needs a name", "name");
            }
            AsyncOpCall call = new AsyncOpCall(name, request, GetSettings(name), onResponse, onError);
            waiting.Add(call);
            if (!Online)
            {
                logger.Debug("Async op {0}: offline", name);
                call.Fail(new OfflineError(name));
                return;
            }
            if (transport == null)
            {
                call.Fail(new APIError("Async op {0} cannot be sent: no transport to {1}", name, connection.Url));
                return;
            }
            logger.Debug("Async op {0} sent: {1}", name, JSON.Stringify(request));
            try
            {
                transport.Send(call);
            }
            catch (Exception e)
            {
                call.Fail(new APIError("Async op {0} could not be sent: {1}", name, e.Message));
            }
        }

        public void Dispose()
        {
            sys.OnUpdate -= Tick;
            waiting.Clear();
        }

        /// <summary>Delivers the answers that came in and times out the ops that waited too long.</summary>
        private void Tick(long deltaMs)
        {
            if (waiting.Count == 0)
            {
                return;
            }
            List<AsyncOpCall> calls = new List<AsyncOpCall>(waiting);
            foreach (AsyncOpCall call in calls)
            {
                IDictionary<string, object> response;
                APIError error;
                if (!call.TryTakeAnswer(out response, out error))
                {
                    call.Elapsed += deltaMs;
                    if (call.Elapsed < call.Settings.TimeoutMs || !call.TryClose(new AsyncOpTimeoutError(call.Name, call.Settings.TimeoutMs)))
                    {
                        continue;
                    }
                    call.TryTakeAnswer(out response, out error);
                }
                if (!waiting.Remove(call))
                {
                    continue;
                }
                Deliver(call, response, error);
            }
        }

        private static void Deliver(AsyncOpCall call, IDictionary<string, object> response, APIError error)
        {
            try
            {
                if (error != null)
                {
                    logger.Debug("Async op {0} failed: {1}", call.Name, error.Message);
                    if (call.OnError != null)
                    {
                        call.OnError(error);
                    }
                }
                else if (call.OnResponse != null)
                {
                    call.OnResponse(response);
                }
            }
            catch (Exception e)
            {
                logger.Error("Async op {0}: the caller's callback threw {1}", call.Name, e);
            }
        }
    }
}
