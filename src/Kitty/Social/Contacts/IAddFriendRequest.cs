using System.Collections.Generic;
using Kitty.Social.Requests;

namespace Kitty.Social.Contacts
{
    /// <summary>Makes Contact the player's friend; Result is the new friend entry the server keeps.</summary>
    public interface IAddFriendRequest : IErrorRequest
    {
        Contact Contact { get; }

        IDictionary<string, object> Result { get; }
    }
}
