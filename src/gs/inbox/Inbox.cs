using System;
using System.Collections.Generic;
using gs.asyncop;
using gs.data;

namespace gs.inbox
{
    /// <summary>
    /// The player's inbox on the server (Client.inbox): messages other players, clans and the game's admins sent
    /// to the player. A message is {"id", "type", "subject", "from", "params", "createdAt"}. The calls go through
    /// async ops and answer with an error message (null or empty on success):
    ///   inbox.send {"to": playerId or [playerIds], "type", "subject", "params"} -> {}
    ///   inbox.list {"clear", "offset", "max"}  -> {"messages": [message, ...]}  ("clear": also mark them read)
    ///   inbox.del  {"ids": messageId or [messageIds]} -> {}
    /// Offline every call fails (see gs.asyncop.OfflineError).
    /// </summary>
    public class Inbox
    {
        private readonly AsyncOpManager ops;

        public Inbox(AsyncOpManager ops)
        {
            this.ops = ops;
        }

        /// <summary>Sends a message to target (a player id or a list of them); callback gets null or the error.</summary>
        public void Send(object target, string type, string subject, IDictionary<string, object> parameters, Action<string> callback)
        {
            ops.Send("inbox.send", Data.Obj(
                    "to", target,
                    "type", type,
                    "subject", subject,
                    "params", parameters ?? new Dictionary<string, object>()),
                _ => callback(null),
                error => callback(error.Message));
        }

        /// <summary>Lists the player's messages: callback gets the list (null on error) and the error (null on success).</summary>
        public void List(Action<IList<object>, string> callback, bool clear = false, int offset = 0, int max = 0)
        {
            ops.Send("inbox.list", Data.Obj("clear", clear, "offset", (long)offset, "max", (long)max),
                response => callback(Data.Opt<IList<object>>(response, "messages", new List<object>()), null),
                error => callback(null, error.Message));
        }

        /// <summary>Deletes messages by id (an id or a list of them); callback gets null or the error.</summary>
        public void Del(object ids, Action<string> callback)
        {
            ops.Send("inbox.del", Data.Obj("ids", ids),
                _ => callback(null),
                error => callback(error.Message));
        }
    }
}
