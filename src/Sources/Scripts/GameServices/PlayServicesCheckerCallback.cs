/*
 * Receives the result of the native Play Services check as a string message and turns it into a
 * typed ReceivedResult event. Create builds a fresh GameObject whose name is not found in the
 * scene, so the native side can address that one object by name. OnCheckResult parses the message
 * into a ResultCode and raises the event. Because the event starts with an empty delegate, raising
 * it with no subscribers does nothing.
 */
namespace Kitty.GameServices
{
    using System;
    using UnityEngine;

    public class PlayServicesCheckerCallback : MonoBehaviour
    {
        public class ReceivedResultEventArgs : EventArgs
        {
            public ReceivedResultEventArgs(ResultCode resultCode)
            {
                ResultCode = resultCode;
            }

            public ResultCode ResultCode { get; private set; }
        }

        // To be used in the native plugin. This should not be modified.
        public const string CALLBACK_METHOD_NAME = "OnCheckResult";

        public enum ResultCode
        {
            Success = 0,
            Ignored = 1,
            Unsupported = 2
        }

        public event EventHandler<ReceivedResultEventArgs> ReceivedResult = delegate { };

        public static PlayServicesCheckerCallback Create()
        {
            var gameObject = new GameObject(GetUniqueName());
            return gameObject.AddComponent<PlayServicesCheckerCallback>();
        }

        /// <summary>
        /// Text that is not an integer becomes Ignored; an integer outside the enum is cast
        /// unchanged, e.g. "7" becomes ResultCode 7, which callers treat as not Success.
        /// </summary>
        public void OnCheckResult(string resultStr)
        {
            int result;
            if (!Int32.TryParse(resultStr, out result))
            {
                result = (int)ResultCode.Ignored;
            }
            ReceivedResult(this, new ReceivedResultEventArgs((ResultCode)result));
        }

        /// <summary>
        /// Keeps drawing random numbers until GameObject.Find returns null for the generated name.
        /// </summary>
        private static string GetUniqueName()
        {
            var random = new System.Random();
            string name = null;
            while (name == null)
            {
                string tmpName = String.Format("PlayServicesChecker_{0}", random.Next());
                if (GameObject.Find(tmpName) == null)
                {
                    name = tmpName;
                }
            }
            return name;
        }
    }
}
