using System;
using System.Collections.Generic;

namespace gs.chat
{
    /// <summary>
    /// The chat (Client.ChatManager): one channel at a time (the game uses its clan's id). Join connects to the
    /// channel; the channel's recent messages and then each new one arrive through OnMessages, on frame updates.
    /// Send posts a text; the server echoes it back to the channel (the sender gets it through OnMessages too).
    /// Connected and OnConnectionChange follow the link to the chat server.
    /// </summary>
    public interface ChatManager
    {
        bool Connected { get; }

        /// <summary>The channel joined, or null.</summary>
        string Channel { get; }

        event EventHandler OnConnectionChange;

        event Action<IList<ChatMessage>> OnMessages;

        void Join(string channel);

        void Leave();

        /// <summary>Posts text to the channel; onError is called (on a frame update) if it cannot be sent.</summary>
        void Send(string text, ChatMessageType type, Action<APIError> onError);
    }
}
