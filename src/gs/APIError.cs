using System;

namespace gs
{
    /// <summary>An error reported by the library or by a server operation; Message says what went wrong.</summary>
    public class APIError : Exception
    {
        public APIError()
        {
        }

        /// <summary>
        /// The message is used as given. Braces in it are not read as format items, unlike in the
        /// params overload.
        /// </summary>
        public APIError(string message)
            : base(message)
        {
        }

        /// <summary>A message made with string.Format(format, args).</summary>
        public APIError(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
