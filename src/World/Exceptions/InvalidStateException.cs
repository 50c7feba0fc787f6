namespace Kitty.Social.World.Exceptions
{
    /// <summary>
    /// Documented in `get_state` DSM.
    /// </summary>
    public class InvalidStateException : WorldException
    {
        /// <summary>
        /// GetFilteredStateOp raises this for error code 2.
        /// </summary>
        public InvalidStateException(object errorData) : base(errorData)
        {
        }
    }
}
