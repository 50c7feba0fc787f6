using System;

namespace gs
{
    /// <summary>Sent with Client.OnStateException: what went wrong with the player's state.</summary>
    public class StateExceptionArgs : EventArgs
    {
        public StateExceptionArgs(int errorCode, string errorMessage)
        {
            this.ErrorCode = errorCode;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>One of StateExceptionCodes.</summary>
        public int ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
