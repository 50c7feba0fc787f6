using Kitty.Social.Requests;

namespace Kitty.Social.Contacts
{
    /// <summary>Removes Contact from the player's friends.</summary>
    public interface IRemoveFriendRequest : IErrorRequest
    {
        Contact Contact { get; }
    }
}
