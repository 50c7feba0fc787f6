using UnityEngine;

namespace Kitty.Social.Requests
{
    /// <summary>Fetches a display image (a player's portrait, a clan's image): RetrievedTexture once it completes.</summary>
    public interface IDisplayImageRequest : IErrorRequest
    {
        Texture RetrievedTexture { get; }
    }
}
