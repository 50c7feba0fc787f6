namespace Kitty.Social.World.Exceptions
{
    /// <summary>
    /// Documented in `get_state` DSM.
    /// </summary>
    public class InvalidUserException : WorldException
    {
        /// <summary>
        /// GetFilteredStateOp raises this for error code 1.
        /// </summary>
        public InvalidUserException(object errorData) : base(errorData)
        {
        }
    }
}
