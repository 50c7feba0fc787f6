namespace Kitty.Social.Inbox
{
    /// <summary>The sender of an inbox message: its kind and its id (a player's user id, a clan's id, or "admin").</summary>
    public class MessageSender
    {
        public MessageSender(SenderType type, string id)
        {
            Type = type;
            Id = id;
        }

        public SenderType Type { get; private set; }

        public string Id { get; private set; }
    }
}
