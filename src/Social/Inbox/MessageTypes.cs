/*
 * Maps inbox message type strings to the kind of sender. "gift" gives Player, "adminGift" gives
 * Admin, "clanAccepted" gives Clan, and any string not in the table gives Unknown.
 */
using System.Collections.Generic;

namespace Kitty.Social.Inbox
{
    /// <summary>
    /// Message types used in the `inbox` SDM.
    /// </summary>
    public static class MessageTypes
    {
        public const string P2P_MESSAGE = "p2pMessage";
        public const string GIFT = "gift";
        public const string ADMIN_MESSAGE = "adminMessage";
        public const string ADMIN_GIFT = "adminGift";
        public const string CLAN_ACCEPTED = "clanAccepted";

        private static readonly Dictionary<string, SenderType> SENDER_TYPE_MAP = new Dictionary<string, SenderType>
        {
            { P2P_MESSAGE, SenderType.Player },
            { GIFT, SenderType.Player },
            { ADMIN_MESSAGE, SenderType.Admin },
            { ADMIN_GIFT, SenderType.Admin },
            { CLAN_ACCEPTED, SenderType.Clan }
        };

        public static SenderType GetSenderTypeForMessageType(string messageType)
        {
            // A null type makes ContainsKey throw an ArgumentNullException instead of returning
            // Unknown.
            return SENDER_TYPE_MAP.ContainsKey(messageType) ? SENDER_TYPE_MAP[messageType] : SenderType.Unknown;
        }
    }
}
