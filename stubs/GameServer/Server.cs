// Stand-in for the game's server: HTTP on 127.0.0.1, the gs client's requests (register, bootstrap, sync, op) and appstatus.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Listens on http://127.0.0.1:PORT/. Every POST body is a JSON map; every answer is {"r": result} or
    /// {"error": {"error": code, "msg": text}}, with {"oob": {"ts": server time in ms}}.
    ///   POST .../register  {}            -> {"userId", "secret"}  (a new player)
    ///   POST .../bootstrap {}            -> {"userId", "name", "image", "u": state or null, "v": version}
    ///   POST .../sync      {"v", "delta"} -> {"v": new version}; 409 when v is not the player's version, 422 when
    ///                                       the delta cannot be applied
    ///   POST .../op        {"op", "args"} -> the op's result (see Ops); 404 for an unknown op
    ///   GET  .../appstatus.json          -> the maintenance status (data "appstatus", else up)
    /// All but register must be signed: headers X-GS-User, X-GS-Time and X-GS-Signature, the lowercase hex
    /// HMAC-SHA256 keyed with the player's secret over "user\ntime\npath\nbody" (path: the last part of the url);
    /// a bad signature is error 401.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly GameData data;
        private readonly Ops ops;
        private Thread thread;

        public Server(int port, string dataFile)
        {
            Url = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/";
            listener.Prefixes.Add(Url);
            data = new GameData(dataFile);
            ops = new Ops(data);
        }

        public string Url { get; private set; }

        public GameData Data { get { return data; } }

        public Action<string> Log { get; set; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (context.Request.HttpMethod == "GET" && name == "appstatus.json")
                {
                    Reply(context, 200, Json.Write(data.AppStatus()));
                    return;
                }
                if (context.Request.HttpMethod != "POST")
                {
                    Reply(context, 404, Json.Write(Answer(null, Error(404, "no such page: " + path))));
                    return;
                }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Dictionary<string, object> request = Json.Parse(body) as Dictionary<string, object>;
                if (request == null)
                {
                    Reply(context, 400, Json.Write(Answer(null, Error(400, "the body is not a JSON map"))));
                    return;
                }
                object result = null;
                Dictionary<string, object> error = null;
                lock (data)
                {
                    try
                    {
                        result = Dispatch(name, request, body, context.Request.Headers);
                        data.Save();
                    }
                    catch (OpError e)
                    {
                        error = Error(e.Code, e.Message);
                    }
                }
                if (Log != null)
                {
                    string op = name == "op" ? " " + Tree.Str(request, "op") : string.Empty;
                    Log(name + op + (error == null ? " ok" : " error " + Json.Write(error)));
                }
                Reply(context, error != null && (long)error["error"] == 401 ? 401 : 200, Json.Write(Answer(result, error)));
            }
            catch (Exception e)
            {
                if (Log != null)
                {
                    Log("request failed: " + e);
                }
                try
                {
                    Reply(context, 500, Json.Write(Answer(null, Error(500, e.Message))));
                }
                catch (Exception)
                {
                }
            }
        }

        private object Dispatch(string name, Dictionary<string, object> request, string body, System.Collections.Specialized.NameValueCollection headers)
        {
            if (name == "register")
            {
                Dictionary<string, object> player = data.NewPlayer();
                return Tree.Obj("userId", player["id"], "secret", player["secret"]);
            }
            Dictionary<string, object> me = Authenticate(name, body, headers);
            switch (name)
            {
                case "bootstrap":
                    return Tree.Obj("userId", me["id"], "name", me["name"], "image", Tree.Str(me, "image", ""),
                        "u", me.ContainsKey("state") ? me["state"] : null, "v", Tree.Long(me, "v"));
                case "sync":
                    if (Tree.Long(request, "v", -1) != Tree.Long(me, "v"))
                    {
                        throw new OpError(409, "the state changed elsewhere: version " + Tree.Long(me, "v").ToString(CultureInfo.InvariantCulture));
                    }
                    Dictionary<string, object> state = Tree.ApplyDelta(Tree.Map(me, "state"), request.ContainsKey("delta") ? request["delta"] as IList<object> : null);
                    if (state == null)
                    {
                        throw new OpError(422, "the delta cannot be applied; send the whole state");
                    }
                    me["state"] = state;
                    me["v"] = Tree.Long(me, "v") + 1;
                    return Tree.Obj("v", me["v"]);
                case "op":
                    return ops.Run(me, Tree.Str(request, "op", ""), request.ContainsKey("args") ? request["args"] as Dictionary<string, object> : null);
                default:
                    throw new OpError(404, "no such request: " + name);
            }
        }

        private Dictionary<string, object> Authenticate(string path, string body, System.Collections.Specialized.NameValueCollection headers)
        {
            string user = headers["X-GS-User"];
            string time = headers["X-GS-Time"];
            string signature = headers["X-GS-Signature"];
            Dictionary<string, object> player = user == null ? null : data.Player(user);
            if (player == null || time == null || signature == null)
            {
                throw new OpError(401, "unknown user or unsigned request");
            }
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)player["secret"])))
            {
                string expected = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(user + "\n" + time + "\n" + path + "\n" + body))).ToLowerInvariant();
                if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(signature)))
                {
                    throw new OpError(401, "bad signature");
                }
            }
            return player;
        }

        private static Dictionary<string, object> Answer(object result, Dictionary<string, object> error)
        {
            Dictionary<string, object> answer = Tree.Obj("oob", Tree.Obj("ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            if (error != null)
            {
                answer["error"] = error;
            }
            else
            {
                answer["r"] = result;
            }
            return answer;
        }

        private static Dictionary<string, object> Error(long code, string message)
        {
            return Tree.Obj("error", code, "msg", message);
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>An op's refusal: the error map {"error": Code, "msg": Message}.</summary>
    public class OpError : Exception
    {
        public OpError(long code, string message)
            : base(message)
        {
            Code = code;
        }

        public long Code { get; private set; }
    }
}
