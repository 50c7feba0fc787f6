namespace Kitty.Social.Requests
{
    /// <summary>Fetches a display name (a player's, a clan's): RetrievedName once it completes.</summary>
    public interface IDisplayNameRequest : IErrorRequest
    {
        string RetrievedName { get; }
    }
}
