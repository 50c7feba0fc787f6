/*
 * Keeps the chat state on the main thread. Join and Leave open and close one ChatLink through the
 * transport. Errors from Send and the link's reports can arrive from any thread; they are queued
 * and drained by Tick on each frame update. Every change to Connected goes through SetConnected,
 * which raises OnConnectionChange only when the value really changes.
 */
using System;
using System.Collections.Generic;
using gs.data;
using gs.log;
using gs.system;

namespace gs.chat
{
    /// <summary>
    /// The ChatManager that talks to the chat server at the descriptor's "chat.url" through a ChatTransport.
    /// Join opens the link to the channel: connected from then on, until the transport reports it down (a poll that
    /// fails) or up again. With no url, or no transport, it never connects: Join only remembers the channel and Send
    /// fails with an APIError saying the chat is offline. Reports from the transport are handled on frame updates
    /// (SystemServices.OnUpdate), so OnMessages and OnConnectionChange are raised on the main thread.
    /// </summary>
    public class DefaultChatManager : ChatManager, IDisposable
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<DefaultChatManager>();

        private readonly SystemServices sys;
        private readonly ChatTransport transport;
        private readonly string url;
        /// <summary>
        /// pendingErrors and pendingErrorCallbacks are parallel lists, kept in step under the lock
        /// on pendingErrors: entry i of one belongs to entry i of the other, and a null onError is
        /// still added so the indexes stay aligned.
        /// </summary>
        private readonly List<APIError> pendingErrors = new List<APIError>();
        private readonly List<Action<APIError>> pendingErrorCallbacks = new List<Action<APIError>>();
        private ChatLink link;

        public DefaultChatManager(SystemServices sys, gs.environment.Environment env, ChatTransport transport = null)
        {
            this.sys = sys;
            this.transport = transport;
            this.url = Data.Opt<string>(env.StartupInfo, "chat.url", null);
            sys.OnUpdate += Tick;
        }

        public bool Connected { get; private set; }

        public string Channel { get; private set; }

        public event EventHandler OnConnectionChange;

        public event Action<IList<ChatMessage>> OnMessages;

        private bool CanConnect
        {
            get { return transport != null && !string.IsNullOrEmpty(url); }
        }

        public void Join(string channel)
        {
            // Joining the channel already joined does nothing, so the link is not reopened; this
            // also makes Join(null) a no-op when no channel is joined.
            if (channel == Channel)
            {
                return;
            }
            // Leave closes the old link and clears Channel; the new channel is set after it, so it
            // is remembered even when the chat is offline.
            Leave();
            Channel = channel;
            if (channel == null || !CanConnect)
            {
                logger.Debug("Chat channel {0}: the chat is offline", channel);
                return;
            }
            link = new ChatLink();
            transport.Open(url, channel, link);
            // Connected goes up as soon as the transport is opened, before any answer; a later
            // down report from the link, read in Tick, can turn it off again.
            SetConnected(true);
        }

        public void Leave()
        {
            if (link != null)
            {
                transport.Close();
                link = null;
            }
            Channel = null;
            SetConnected(false);
        }

        public void Send(string text, ChatMessageType type, Action<APIError> onError)
        {
            // Offline failures are queued like transport errors rather than reported at once, so
            // onError runs on a frame update and never inside Send.
            if (!Connected)
            {
                lock (pendingErrors)
                {
                    pendingErrors.Add(new APIError("Cannot send to chat channel {0}: the chat is offline", Channel));
                    pendingErrorCallbacks.Add(onError);
                }
                return;
            }
            transport.Send(Channel, text, type, error =>
            {
                lock (pendingErrors)
                {
                    pendingErrors.Add(error);
                    pendingErrorCallbacks.Add(onError);
                }
            });
        }

        public void Dispose()
        {
            sys.OnUpdate -= Tick;
            Leave();
        }

        private void Tick(long deltaMs)
        {
            List<APIError> errors;
            List<Action<APIError>> callbacks;
            // Copy and clear under the lock, then call back outside it, so transport threads
            // adding errors are not held up by callbacks; an error queued by a callback waits for
            // the next frame.
            lock (pendingErrors)
            {
                errors = new List<APIError>(pendingErrors);
                callbacks = new List<Action<APIError>>(pendingErrorCallbacks);
                pendingErrors.Clear();
                pendingErrorCallbacks.Clear();
            }
            for (int i = 0; i < errors.Count; i++)
            {
                if (callbacks[i] != null)
                {
                    callbacks[i](errors[i]);
                }
            }
            if (link == null)
            {
                return;
            }
            bool? connected;
            // Take empties the link, so messages taken while nothing is subscribed to OnMessages
            // are dropped, not kept for later.
            List<ChatMessage> messages = link.Take(out connected);
            if (connected.HasValue)
            {
                SetConnected(connected.Value);
            }
            if (messages.Count > 0 && OnMessages != null)
            {
                OnMessages(messages);
            }
        }

        private void SetConnected(bool value)
        {
            // Only a real change is stored and announced, so Leave while already offline, or
            // repeated up reports from the link, raise nothing.
            if (value == Connected)
            {
                return;
            }
            Connected = value;
            EventHandler handler = OnConnectionChange;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
