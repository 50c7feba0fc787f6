/*
 * Polls one channel at a time through the server's op endpoint and hands the results to the
 * ChatLink given to the latest Open. Tick counts down untilPoll on each frame and keeps at most
 * one chat.list in flight, guarded by polling. Each answer is checked against the link that was
 * current when its poll left, so a reply for a closed or replaced channel is not mixed into the
 * new one.
 */
using System;
using System.Collections.Generic;
using gs.connection;
using gs.data;
using gs.system;

namespace gs.chat
{
    /// <summary>
    /// Carries a chat channel over the game server's ServerLink as async ops: "chat.list" {"channel", "since": ts}
    /// polled every POLL_MS of frame updates (the messages after the newest one seen; the first good answer is the
    /// connection going up, a failed one it going down), and "chat.post" {"channel", "text", "type"} to send. The
    /// server's messages are {"id", "from" (player id), "text", "type", "ts"}. Replies come on the frame updates.
    /// </summary>
    public class HttpChatTransport : ChatTransport, IDisposable
    {
        private const int POLL_MS = 1000;

        private readonly ServerLink server;
        private readonly SystemServices sys;
        private string channel;
        private ChatLink link;
        private long since;
        private bool polling;
        private long untilPoll;

        public HttpChatTransport(ServerLink server, SystemServices sys)
        {
            this.server = server;
            this.sys = sys;
            sys.OnUpdate += Tick;
        }

        public void Open(string url, string channel, ChatLink link)
        {
            Close();
            this.channel = channel;
            this.link = link;
            // since 0 makes the first poll ask for the channel's recent messages, and untilPoll 0
            // lets the next frame poll at once.
            since = 0L;
            untilPoll = 0L;
        }

        public void Close()
        {
            channel = null;
            link = null;
            // Clearing polling lets a newly opened link poll without waiting for an answer still
            // in flight; that answer is then dropped by the to != link check in Tick.
            polling = false;
        }

        public void Send(string channel, string text, ChatMessageType type, Action<APIError> onError)
        {
            // The reply is ignored: the server echoes the posted message back, and the sender
            // receives it in a later chat.list poll.
            Op("chat.post", Data.Obj("channel", channel, "text", text, "type", (long)type), reply => { }, onError);
        }

        public void Dispose()
        {
            sys.OnUpdate -= Tick;
            Close();
        }

        private void Tick(long deltaMs)
        {
            // The countdown runs on every frame, even while a poll is out, and is reset when a
            // poll is sent; an answer that takes 1500 ms leaves it at -500, so the next frame
            // polls again at once.
            untilPoll -= deltaMs;
            if (link == null || polling || untilPoll > 0)
            {
                return;
            }
            untilPoll = POLL_MS;
            polling = true;
            // channel and link are captured because Open or Close may replace them before the
            // answer comes.
            string polled = channel;
            ChatLink to = link;
            Op("chat.list", Data.Obj("channel", polled, "since", since), reply =>
            {
                List<ChatMessage> received = new List<ChatMessage>();
                foreach (object message in Data.Opt<IList<object>>(reply, "messages", new List<object>()))
                {
                    received.Add(new ChatMessage(Data.Opt<string>(message, "id", null), polled,
                        Data.Opt<string>(message, "from", null), Data.Opt<ChatMessageType>(message, "type", ChatMessageType.TEXT),
                        Data.Opt<string>(message, "text", string.Empty), Data.Opt<long>(message, "ts", 0L)));
                }
                if (to != link)
                {
                    return;
                }
                polling = false;
                foreach (ChatMessage message in received)
                {
                    // since only moves forward to the newest timestamp received, so the next poll
                    // asks only for later messages.
                    since = Math.Max(since, message.Timestamp);
                }
                to.SetConnected(true);
                to.Receive(received);
            }, error =>
            {
                if (to == link)
                {
                    polling = false;
                }
                // A failed poll reports down on the link it was sent for, even if that link is no
                // longer current; the polling flag is reset only for the current link.
                to.SetConnected(false);
            });
        }

        private void Op(string name, IDictionary<string, object> args, Action<IDictionary<string, object>> onReply, Action<APIError> onError)
        {
            server.PostAsync("op", Data.Obj("op", name, "args", args), true, 0, reply =>
            {
                object error = Data.Opt<object>(reply, "error", null);
                if (error != null)
                {
                    if (onError != null)
                    {
                        onError(new APIError("Chat op {0} failed: {1}", name, error.Stringify()));
                    }
                    return;
                }
                // A reply with no "r" becomes an empty map, so onReply never gets null and
                // chat.list then sees no messages.
                onReply(Data.Opt<IDictionary<string, object>>(reply, "r", new Dictionary<string, object>()));
            }, error =>
            {
                if (onError != null)
                {
                    onError(error);
                }
            }, true);
        }
    }
}
