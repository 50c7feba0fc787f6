using System.Collections.Generic;
using gs.connection;
using gs.data;

namespace gs.asyncop
{
    /// <summary>
    /// Carries async ops to the game server through the ServerLink: a signed POST to url + "op" of
    /// {"op": name, "args": request map or null}. The server's {"r": response map} answers the op with Respond, its
    /// {"error": error map} with RespondError; no answer within the op's timeout is a Fail. Ops sent before the
    /// user's credentials are set (during GS.Init) leave once the bootstrap has logged the user in.
    /// </summary>
    public class HttpAsyncOpTransport : AsyncOpTransport
    {
        private readonly ServerLink link;

        public HttpAsyncOpTransport(ServerLink link)
        {
            this.link = link;
        }

        public void Send(AsyncOpCall call)
        {
            link.PostAsync("op", Data.Obj("op", call.Name, "args", call.Request), true, call.Settings.TimeoutMs,
                reply =>
                {
                    object error = Data.Opt<object>(reply, "error", null);
                    if (error != null)
                    {
                        call.RespondError(error);
                    }
                    else
                    {
                        call.Respond(Data.Opt<IDictionary<string, object>>(reply, "r", null));
                    }
                },
                call.Fail, false);
        }
    }
}
