using System;

namespace gs.chat
{
    /// <summary>
    /// Carries a chat channel to and from the chat server at the descriptor's "chat.url" (HttpChatTransport, which
    /// the injector's config maps "gs.chat.ChatTransport" to). It may answer from any thread.
    /// </summary>
    public interface ChatTransport
    {
        /// <summary>Connects to channel; reports through link.SetConnected and link.Receive.</summary>
        void Open(string url, string channel, ChatLink link);

        /// <summary>
        /// It takes no channel, so it ends whatever Open started on this transport.
        /// </summary>
        void Close();

        /// <summary>Posts a message; calls onError if it could not be posted.</summary>
        void Send(string channel, string text, ChatMessageType type, Action<APIError> onError);
    }
}
