using System;
using System.Collections.Generic;
using Core.AsyncTasks;
using gs.data;
using Kitty.Social.Contacts;

namespace Kitty.Social.Inbox
{
    /// <summary>
    /// A message in the player's inbox, as the server keeps it (gs.inbox):
    /// {"id", "type" (MessageTypes), "subject", "from" (the sending player), "params", "createdAt" (ms)}.
    /// Its Sender follows from the type (MessageTypes.GetSenderTypeForMessageType): a player's messages come from
    /// "from", a clan's from the clan named in params.clanId, an admin's from the admin contact. A gift message
    /// carries its Gift in params.
    /// </summary>
    public class InboxMessage
    {
        private const string ID_PATH = "id";
        private const string TYPE_PATH = "type";
        private const string SUBJECT_PATH = "subject";
        private const string FROM_PATH = "from";
        private const string PARAMS_PATH = "params";
        private const string CREATED_AT_PATH = "createdAt";
        private const string CLAN_ID_PATH = "clanId";

        public string Id { get; private set; }

        /// <summary>The message type (MessageTypes: p2pMessage, gift, adminMessage, adminGift, clanAccepted).</summary>
        public string Type { get; private set; }

        /// <summary>The message's text.</summary>
        public string Subject { get; private set; }

        public MessageSender Sender { get; private set; }

        public IDictionary<string, object> Params { get; private set; }

        /// <summary>The attached gift, or null.</summary>
        public Gift Gift { get; private set; }

        public DateTime CreatedAt { get; private set; }

        /// <summary>A request that deletes this message from the inbox.</summary>
        public IAsyncTask CreateDeleteRequest()
        {
            return InboxManager.CreateDeleteRequest(new[] { this });
        }

        public static InboxMessage FromJson(object json)
        {
            try
            {
                InboxMessage message = new InboxMessage();
                message.Id = Data.Get<string>(json, ID_PATH);
                message.Type = Data.Opt<string>(json, TYPE_PATH, string.Empty);
                message.Subject = Data.Opt<string>(json, SUBJECT_PATH, string.Empty);
                message.Params = Data.Opt<IDictionary<string, object>>(json, PARAMS_PATH, null) ?? new Dictionary<string, object>();
                message.Gift = Gift.FromJson(message.Params);
                message.CreatedAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Data.Opt<long>(json, CREATED_AT_PATH, 0L));

                SenderType senderType = MessageTypes.GetSenderTypeForMessageType(message.Type);
                string senderId;
                switch (senderType)
                {
                    case SenderType.Clan:
                        senderId = Data.Opt<string>(message.Params, CLAN_ID_PATH, null);
                        break;
                    case SenderType.Admin:
                        senderId = ContactsManager.ADMIN_USER_ID;
                        break;
                    default:
                        senderId = Data.Opt<string>(json, FROM_PATH, null);
                        break;
                }
                message.Sender = new MessageSender(senderType, senderId);
                return message;
            }
            catch (DataError e)
            {
                throw new ArgumentException("Invalid JSON", "json", e);
            }
        }
    }
}
