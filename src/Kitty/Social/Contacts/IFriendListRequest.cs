using System.Collections.Generic;
using Kitty.Social.Requests;

namespace Kitty.Social.Contacts
{
    /// <summary>Fetches a list of the player's friends: Friends once it completes.</summary>
    public interface IFriendListRequest : IErrorRequest
    {
        ICollection<Contact> Friends { get; }
    }
}
