using System.Collections.Generic;
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.AsyncTasks;
using Kitty.Social.Inbox;
using Kitty.Social.Inbox.Ops;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// Contains debug commands related to sending inbox messages
	/// </summary>
    public static class InboxConsoleMethods
    {
        /// <summary>
        /// Send a message or gift to the specified recipients, from the current player.
        /// 
        /// Reads console parameters to determine what the recipients should be, what message to send,
        /// and if there should be a gift attachment.
        /// </summary>
        [DebugConsoleMethod("inbox-send-p2p")]
        public static void SendP2P()
        {
            // Recipients are split on commas with no trimming, so "a, b" gives "a" and " b".
            string[] recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            string message = DebugConsole.Instance.GetPropertyValue("inbox-message");
            Gift gift = GetGift();

            // A gift goes out as a "gift" message carrying the gift's JSON. Without one, a plain
            // "p2pMessage" goes out with an empty data object.
            SendOp task = gift != null ?
                new SendOp(recipients, "gift", message, gift.ToJson()) :
                new SendOp(recipients, "p2pMessage", message, Data.Obj());

            RunOp(task);
        }

        /// <summary>
        /// Send a message or gift to the specified recipients, from an admin.
        /// 
        /// Reads console parameters to determine what the recipients should be, what message to send,
        /// and if there should be a gift attachment.
        /// </summary>
        [DebugConsoleMethod("inbox-send-admin")]
        public static void SendAdmin()
        {
            string[] recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            string message = DebugConsole.Instance.GetPropertyValue("inbox-message");
            Gift gift = GetGift();

            // Same rule as the player send, using the admin message types "adminGift" and
            // "adminMessage".
            SendOp task = gift != null ?
                new SendOp(recipients, "adminGift", message, gift.ToJson()) :
                new SendOp(recipients, "adminMessage", message, Data.Obj());

            RunOp(task);
        }

        /// <summary>
        /// Send the specified messages as a clan message.
        /// 
        /// Reads console parameters to determine what the recipients should be and what message to send.
        /// </summary>
        [DebugConsoleMethod("inbox-send-clan-accept")]
        public static void SendClanAccept()
        {
            string[] recipients = DebugConsole.Instance.GetPropertyValue("inbox-recipients").Split(',');
            string message = DebugConsole.Instance.GetPropertyValue("inbox-message");

            // CreateClanMessageRequest throws if the player has no current clan or "clanAccepted"
            // is not a clan sender type, so this command can fail before any task starts.
            RunGeneric(CommonInboxMessages.CreateClanMessageRequest(recipients, "clanAccepted", message));
        }

        /// <summary>
        /// Dump the current player's IDs
        /// </summary>
        [DebugConsoleMethod("inbox-dump-my-ids")]
        public static void DumpMyIds()
        {
            UnityEngine.Debug.Log("Client ID: " + GS.Api.ClientId);
            UnityEngine.Debug.Log("Social ID: " + GS.Api.SocialId);
        }

        // Extract gift info from parameters
        private static Gift GetGift()
        {
            string giftType = DebugConsole.Instance.GetPropertyValue("inbox-gift-type");
            // An unset quantity defaults to 0, which means no gift.
            int giftQuantity = DebugConsole.Instance.GetConsoleInt("inbox-gift-quantity", 0);

            // A gift is built only when both a type and a positive quantity are set. Otherwise the
            // send carries no attachment.
            if (!string.IsNullOrEmpty(giftType) && giftQuantity > 0)
            {
                return new Gift(giftType, giftQuantity);
            }

            return null;
        }

        // Sets up task to log result, then runs it
        private static void RunOp(AsyncOpTask task)
        {
            // Handlers are attached before StartTask so an immediate completion is still logged.
            task.OperationSucceeded += (IDictionary<string, object> r) => UnityEngine.Debug.Log("Success: " + JSON.Stringify(r));
            task.OperationFailed += UnityEngine.Debug.LogException;
            task.StartTask();
        }

        // Sets up task to log result, the runs it
        private static void RunGeneric(IAsyncTask task)
        {
            // Both handlers log the captured task rather than their argument.
            task.TaskCompleted += (IAsyncTask t) => UnityEngine.Debug.Log(string.Format("Task {0} succeeded", task));
            task.TaskError += (IAsyncTask t) => UnityEngine.Debug.Log(string.Format("Task {0} failed", task));
            task.StartTask();
        }
	}
}
