/*
 * API error for world requests, using the "msg" entry of the error data as its message.
 */
using gs;
using gs.data;

namespace Kitty.Social.World.Exceptions
{
    public class WorldException : APIError
    {
        public WorldException(object errorData) : base(errorData.Opt<string>("msg"))
        {
        }
    }
}
