using System.Collections.Generic;

namespace gs.chat
{
    /// <summary>
    /// What a ChatTransport reports for an open channel: the connection going up or down, and messages received.
    /// Thread-safe: DefaultChatManager takes the reports on its next frame update.
    /// </summary>
    public class ChatLink
    {
        private readonly object sync = new object();
        private readonly List<ChatMessage> received = new List<ChatMessage>();
        private bool? connected;

        public void SetConnected(bool value)
        {
            lock (sync)
            {
                connected = value;
            }
        }

        public void Receive(IEnumerable<ChatMessage> messages)
        {
            lock (sync)
            {
                received.AddRange(messages);
            }
        }

        /// <summary>The reports since the last call: the last connection change (or null) and the messages.</summary>
        internal List<ChatMessage> Take(out bool? connectedChange)
        {
            lock (sync)
            {
                connectedChange = connected;
                connected = null;
                List<ChatMessage> messages = new List<ChatMessage>(received);
                received.Clear();
                return messages;
            }
        }
    }
}
