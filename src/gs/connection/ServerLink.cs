using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using gs.data;
using gs.log;
using gs.oob;
using gs.security;
using gs.system;

namespace gs.connection
{
    /// <summary>
    /// Talks to the game server at the descriptor's "http.url" over HTTP: each request is a POST of a JSON map to
    /// url + path ("register", "bootstrap", "sync", "op"), with the out-of-band map (OOBManager.BuildRequest) under
    /// "oob" and, once the user's credentials are set, signed by the Authentication. Every reply is a JSON map:
    ///   {"r": the answer} or {"error": {"error": code, "msg": message}}, with the server's out-of-band map under
    ///   "oob" (e.g. {"ts": server time in ms}).
    /// The out-of-band map of each reply goes to the OOBManager, and whether the server answered to the Connection,
    /// on the thread that runs the frame updates (at once for Post, on the next frame update for PostAsync).
    /// A reply that never comes (no server, timeout, not JSON) is an APIError.
    /// Signed requests sent with PostAsync before the credentials are set wait until Ready() is called.
    /// Dispose lets the requests on their way reach the server (waiting at most SENDING_WAIT ms), as a device does
    /// with what a game sent as it was left; their replies are not handled.
    /// </summary>
    public class ServerLink : IDisposable
    {
        private const int DEFAULT_TIMEOUT = 60000;
        private const int SENDING_WAIT = 5000;

        private static readonly Logger logger = LoggerFactory.GetLogger<ServerLink>();

        private readonly Connection connection;
        private readonly SystemServices sys;
        private readonly OOBManager oob;
        private readonly Authentication auth;
        private readonly HttpClient http;
        private readonly int defaultTimeout;
        private readonly List<Action> mainThread = new List<Action>();
        private readonly List<Action> waitingForReady = new List<Action>();
        private readonly List<Task> sending = new List<Task>();
        private bool ready;
        private bool disposed;

        public ServerLink(Connection connection, SystemServices sys, OOBManager oob, gs.environment.Environment env, Authentication auth = null)
        {
            this.connection = connection;
            this.sys = sys;
            this.oob = oob;
            this.auth = auth;
            this.defaultTimeout = Data.Opt<int>(env.StartupInfo, "timeout", DEFAULT_TIMEOUT);
            http = new HttpClient();
            http.Timeout = Timeout.InfiniteTimeSpan;
            sys.OnUpdate += Tick;
        }

        /// <summary>True when there is a server to talk to.</summary>
        public bool Online
        {
            get { return !string.IsNullOrEmpty(connection.Url); }
        }

        public Authentication Authentication
        {
            get { return auth; }
        }

        /// <summary>The credentials are set: signed requests held back by PostAsync are sent now.</summary>
        public void Ready()
        {
            List<Action> held;
            lock (waitingForReady)
            {
                ready = true;
                held = new List<Action>(waitingForReady);
                waitingForReady.Clear();
            }
            foreach (Action send in held)
            {
                send();
            }
        }

        /// <summary>Sends body to path and waits for the reply (the caller's thread blocks); timeoutMs 0 is the descriptor's "timeout".</summary>
        public IDictionary<string, object> Post(string path, IDictionary<string, object> body, bool signed, int timeoutMs = 0)
        {
            HttpRequestMessage request = BuildRequest(path, body, signed);
            IDictionary<string, object> reply;
            try
            {
                using (CancellationTokenSource cancel = new CancellationTokenSource(timeoutMs > 0 ? timeoutMs : defaultTimeout))
                {
                    reply = ReadReply(path, http.Send(request, cancel.Token));
                }
            }
            catch (Exception e) when (!(e is APIError))
            {
                connection.Report(false);
                throw new APIError("No answer from the server to {0}: {1}", path, e.Message);
            }
            connection.Report(true);
            oob.ProcessResponse(Data.Opt<IDictionary<string, object>>(reply, "oob", null));
            return reply;
        }

        /// <summary>
        /// Sends body to path without waiting. onReply gets the reply map, onFail an APIError; both are called on
        /// the next frame update if onMainThread, else on the thread that got the reply.
        /// </summary>
        public void PostAsync(string path, IDictionary<string, object> body, bool signed, int timeoutMs,
            Action<IDictionary<string, object>> onReply, Action<APIError> onFail, bool onMainThread)
        {
            Action send = () => StartPost(path, body, signed, timeoutMs, onReply, onFail, onMainThread);
            lock (waitingForReady)
            {
                if (signed && !ready)
                {
                    waitingForReady.Add(send);
                    return;
                }
            }
            send();
        }

        public void Dispose()
        {
            Task[] onTheirWay;
            lock (sending)
            {
                onTheirWay = sending.ToArray();
            }
            try
            {
                Task.WaitAll(onTheirWay, SENDING_WAIT);
            }
            catch (AggregateException)
            {
                // a request whose handling threw has ended too
            }
            disposed = true;
            sys.OnUpdate -= Tick;
            lock (mainThread)
            {
                mainThread.Clear();
            }
            lock (waitingForReady)
            {
                waitingForReady.Clear();
            }
            http.Dispose();
        }

        private void StartPost(string path, IDictionary<string, object> body, bool signed, int timeoutMs,
            Action<IDictionary<string, object>> onReply, Action<APIError> onFail, bool onMainThread)
        {
            HttpRequestMessage request;
            try
            {
                request = BuildRequest(path, body, signed);
            }
            catch (Exception e)
            {
                Answer(() => onFail(new APIError("Cannot send {0}: {1}", path, e.Message)), onMainThread);
                return;
            }
            Task post = Task.Run(async () =>
            {
                IDictionary<string, object> reply;
                try
                {
                    using (CancellationTokenSource cancel = new CancellationTokenSource(timeoutMs > 0 ? timeoutMs : defaultTimeout))
                    {
                        HttpResponseMessage response = await http.SendAsync(request, cancel.Token).ConfigureAwait(false);
                        await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                        reply = ReadReply(path, response);
                    }
                }
                catch (Exception e)
                {
                    if (disposed)
                    {
                        return;
                    }
                    APIError error = e as APIError ?? new APIError("No answer from the server to {0}: {1}", path, e.Message);
                    Queue(() => connection.Report(false));
                    Answer(() => onFail(error), onMainThread);
                    return;
                }
                Queue(() =>
                {
                    connection.Report(true);
                    oob.ProcessResponse(Data.Opt<IDictionary<string, object>>(reply, "oob", null));
                });
                Answer(() => onReply(reply), onMainThread);
            });
            lock (sending)
            {
                sending.RemoveAll(task => task.IsCompleted);
                sending.Add(post);
            }
        }

        private HttpRequestMessage BuildRequest(string path, IDictionary<string, object> body, bool signed)
        {
            if (!Online)
            {
                throw new APIError("Cannot send {0}: the client is offline (no http.url)", path);
            }
            Dictionary<string, object> envelope = new Dictionary<string, object>();
            if (body != null)
            {
                foreach (KeyValuePair<string, object> kvp in body)
                {
                    envelope[kvp.Key] = kvp.Value;
                }
            }
            envelope["oob"] = oob.BuildRequest();
            string json = JSON.Stringify(envelope);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, connection.Url.TrimEnd('/') + "/" + path);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            if (signed)
            {
                if (auth == null || !auth.HasCredentials)
                {
                    throw new APIError("Cannot sign {0}: no credentials", path);
                }
                foreach (KeyValuePair<string, string> header in auth.Sign(path, json))
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            return request;
        }

        private static IDictionary<string, object> ReadReply(string path, HttpResponseMessage response)
        {
            using (response)
            {
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                IDictionary<string, object> reply = JSON.Parse(text) as IDictionary<string, object>;
                if (reply == null)
                {
                    throw new APIError("The server's answer to {0} is not a JSON map (HTTP {1})", path, (int)response.StatusCode);
                }
                return reply;
            }
        }

        private void Answer(Action answer, bool onMainThread)
        {
            if (onMainThread)
            {
                Queue(answer);
            }
            else
            {
                answer();
            }
        }

        private void Queue(Action action)
        {
            lock (mainThread)
            {
                if (!disposed)
                {
                    mainThread.Add(action);
                }
            }
        }

        private void Tick(long deltaMs)
        {
            List<Action> actions;
            lock (mainThread)
            {
                if (mainThread.Count == 0)
                {
                    return;
                }
                actions = new List<Action>(mainThread);
                mainThread.Clear();
            }
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    logger.Error("Handling a server reply threw {0}", e);
                }
            }
        }
    }
}
