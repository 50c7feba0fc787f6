using System.Collections.Generic;
using Kitty.Social.Requests;

namespace Kitty.Social.Inbox
{
    /// <summary>Fetches the player's inbox messages: Messages once it completes.</summary>
    public interface IGetInboxMessagesRequest : IErrorRequest
    {
        List<InboxMessage> Messages { get; }
    }
}
