/*
 * Debug console commands that read or change the player's identity. The user-info command logs the
 * identity manager's current state as JSON. Each other command builds an async op from arguments
 * stored in the console properties identity-param-1 and identity-param-2, then passes it to
 * DoTask. DoTask logs the success dictionary or the failure exception. Those properties must be
 * set before a command runs, because each op captures their values when it is built.
 */
using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.Analytics;
using Kitty.Social.Identity.Ops;

namespace Kitty.DebugConsole
{
    /// <summary>
    /// Container for identity-related console methods
    /// </summary>
    public static class IdentityConsoleMethods
    {
        [DebugConsoleMethod("identity-dump-user-info")]
        public static void DumpUserInfo()
        {
            // Reads the four values in one pass and logs them as one JSON object, so they appear
            // together on one log line.
            UnityEngine.Debug.Log(JSON.Stringify(Data.Obj(
                "display-name", GS.Api.IdentityManager.DisplayName,
                "display-image", GS.Api.IdentityManager.DisplayImage,
                "connected", GS.Api.IdentityManager.Connected,
                "user-id", GS.Api.IdentityManager.UserId)));
        }

        [DebugConsoleMethod("identity-dump-friends")]
        public static void DumpFriends()
        {
            DoTask(new GetFriendsOp());
        }

        [DebugConsoleMethod("identity-change-display-name")]
        public static void ChangeDisplayName()
        {
            DoTask(new ChangeDisplayNameOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-change-display-image")]
        public static void ChangeDisplayImage()
        {
            DoTask(new ChangeDisplayImageOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-verify")]
        public static void Verify()
        {
            DoTask(new VerifyOp(GetParam(1)));
        }

        [DebugConsoleMethod("identity-create")]
        public static void Create()
        {
            // The first argument comes from identity-param-1 and the second from identity-param-2,
            // in the order the op's constructor takes them.
            DoTask(new CreateOp(GetParam(1), GetParam(2)));
        }

        [DebugConsoleMethod("identity-login")]
        public static void Login()
        {
            DoTask(new LoginOp(GetParam(1), GetParam(2)));
        }

        [DebugConsoleMethod("identity-logout")]
        public static void Logout()
        {
            DoTask(new LogoutOp());
        }

        [DebugConsoleMethod("identity-reset-password")]
        public static void ResetPassword()
        {
            DoTask(new ResetPasswordOp(GetParam(1)));
        }

        /// <summary>
        /// The handlers are subscribed before StartTask so that the task's outcome, whenever it is
        /// raised, is always logged.
        /// </summary>
        private static void DoTask(AsyncTasks.AsyncOpTask task)
        {
            task.OperationSucceeded += (IDictionary<string, object> obj) =>
                {
                    UnityEngine.Debug.Log(JSON.Stringify(obj));
                };
            // A failure is logged as an exception with its stack trace, not as JSON.
            task.OperationFailed += UnityEngine.Debug.LogException;
            task.StartTask();
        }

        private static string GetParam(int i)
        {
            // Builds the property name from the index, so GetParam(2) reads identity-param-2.
            return DebugConsole.Instance.GetPropertyValue($"identity-param-{i}");
        }
    }
}
