namespace gs.chat
{
    /// <summary>What a chat message is: TEXT a player wrote, SYSTEM a notice from the chat server (joins, leaves ...).</summary>
    public enum ChatMessageType
    {
        TEXT = 0,
        SYSTEM = 1,
    }
}
