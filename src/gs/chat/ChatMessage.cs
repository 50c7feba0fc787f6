using System.Collections.Generic;
using gs.data;

namespace gs.chat
{
    /// <summary>
    /// One message of a chat channel, as the chat server sends it:
    /// {"id", "channel", "sender" (player id), "type" (ChatMessageType), "text", "ts" (ms since 1970)}.
    /// </summary>
    public class ChatMessage
    {
        public ChatMessage(string id, string channel, string sender, ChatMessageType type, string text, long timestamp)
        {
            this.Id = id;
            this.Channel = channel;
            this.Sender = sender;
            this.Type = type;
            this.Text = text;
            this.Timestamp = timestamp;
        }

        public string Id { get; private set; }

        public string Channel { get; private set; }

        /// <summary>The player id of the author; null for a SYSTEM message.</summary>
        public string Sender { get; private set; }

        public ChatMessageType Type { get; private set; }

        public string Text { get; private set; }

        /// <summary>When the server received it, in ms since 1970.</summary>
        public long Timestamp { get; private set; }

        public static ChatMessage FromMap(object data)
        {
            return new ChatMessage(
                Data.Opt<string>(data, "id", null),
                Data.Opt<string>(data, "channel", null),
                Data.Opt<string>(data, "sender", null),
                Data.Opt<ChatMessageType>(data, "type", ChatMessageType.TEXT),
                Data.Opt<string>(data, "text", string.Empty),
                Data.Opt<long>(data, "ts", 0L));
        }

        public IDictionary<string, object> ToMap()
        {
            return Data.Obj("id", Id, "channel", Channel, "sender", Sender, "type", (long)Type, "text", Text, "ts", Timestamp);
        }
    }
}
