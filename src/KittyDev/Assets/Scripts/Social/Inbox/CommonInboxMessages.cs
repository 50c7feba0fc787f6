using System;
using System.Collections.Generic;
using Core.AsyncTasks;
using gs.data;
using Kitty.Social.Inbox.Ops;

namespace Kitty.Social.Inbox
{
	/// <summary>
	/// Contains methods used to compose common in-game messages.
	/// </summary>
    public static class CommonInboxMessages
    {
		/// <summary>
		/// Create an async task to send a gift to a single recipient. Use the returned task to dispatch the request.
		/// </summary>
		/// <returns>The send gift request.</returns>
		/// <param name="recipient">Recipient.</param>
		/// <param name="message">Message.</param>
		/// <param name="gift">Gift.</param>
        public static IAsyncTask CreateSendGiftRequest(string recipient, string message, Gift gift)
        {
            // An empty string is rejected along with null, both as ArgumentNullException.
            if (string.IsNullOrEmpty(recipient))
            {
                throw new ArgumentNullException("recipient");
            }

            return CreateSendGiftRequest(new string[] { recipient }, message, gift);
        }

		/// <summary>
		/// Create an async task to send a gift to a group of recipients.Use the returned task to dispatch the request.
		/// </summary>
		/// <returns>The send gift request.</returns>
		/// <param name="recipients">Recipients.</param>
		/// <param name="message">Message.</param>
		/// <param name="gift">Gift.</param>
        public static IAsyncTask CreateSendGiftRequest(string[] recipients, string message, Gift gift)
        {
            // An empty array is rejected the same way as null.
            if (recipients == null || recipients.Length == 0)
            {
                throw new ArgumentNullException("recipients");
            }

            if (gift == null)
            {
                throw new ArgumentNullException("gift");
            }

            // A single recipient uses the single-string SendOp overload. The single-recipient
            // overload above relies on this path.
            return recipients.Length == 1 ?
                new SendOp(recipients[0], "gift", message, gift.ToJson()) :
                new SendOp(recipients, "gift", message, gift.ToJson());
        }

		/// <summary>
		/// Creates a clan message request. Use the returned task to dispatch the request.
		/// </summary>
		/// <returns>The clan message request.</returns>
		/// <param name="recipient">Recipient.</param>
		/// <param name="messageType">Message type.</param>
		/// <param name="message">Message.</param>
        public static IAsyncTask CreateClanMessageRequest(string recipient, string messageType, string message)
        {
            if (string.IsNullOrEmpty(recipient))
            {
                throw new ArgumentNullException("recipient");
            }

            return CreateClanMessageRequest(new string[] { recipient }, messageType, message);
        }

		/// <summary>
		/// Creates a clan message request to a group of recipients. Use the returned task to dispatch the request.
		/// </summary>
		/// <returns>The clan message request.</returns>
		/// <param name="recipients">Recipients.</param>
		/// <param name="messageType">Message type.</param>
		/// <param name="message">Message.</param>
        public static IAsyncTask CreateClanMessageRequest(string[] recipients, string messageType, string message)
        {
            if (recipients == null || recipients.Length == 0)
            {
                throw new ArgumentNullException("recipients");
            }

            if (string.IsNullOrEmpty(messageType))
            {
                throw new ArgumentNullException("messageType");
            }

            // Only message types whose sender type is Clan may be sent through this method.
            if (MessageTypes.GetSenderTypeForMessageType(messageType) != SenderType.Clan)
            {
                throw new ArgumentException(string.Format("Message type {0} is not a valid type for a message dispatched by a clan", messageType));
            }

            // Argument checks come first, so bad arguments are reported even when the player has
            // no clan.
            if (gs.GS.Api.ClanManager.currentClan == null)
            {
                throw new InvalidOperationException("Cannot send a message from this user's clan when they do not belong to a clan");
            }

            // The sending clan is identified by attaching the current clan's id as the message
            // data.
            Dictionary<string, object> messageData = Data.Obj("clanId", gs.GS.Api.ClanManager.currentClan.id);

            return recipients.Length == 1 ?
                new SendOp(recipients[0], messageType, message, messageData) :
                new SendOp(recipients, messageType, message, messageData);
        }
    }
}
