using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.chat;
using gs.clan;
using gs.data;
using gs.log;
using Kitty.Social;

namespace Kitty.Managers
{
    /// <summary>
    /// The clan chat as the game sees it: joins the chat channel of the player's clan (gs.chat.ChatManager, the
    /// clan's id as the channel) and leaves it with the clan, keeps the last MAX_CACHED_MESSAGES messages, and
    /// counts the unread ones (other players' messages newer than the time the player last opened the chat, kept
    /// in the player's state at "chat.lastread") for the ClanChat badge. MessagesReceived gives each batch of new
    /// messages. Without a chat server (offline) it never connects and the chat button stays hidden.
    /// </summary>
    public class KittyChatManager
    {
        public const int MAX_CACHED_MESSAGES = 50;

        private const string LAST_READ_PATH = "chat.lastread";

        private static readonly Logger logger = LoggerFactory.GetLogger<KittyChatManager>();
        private static KittyChatManager instance;

        private readonly List<ChatMessage> messages = new List<ChatMessage>();
        private readonly HashSet<string> readIds = new HashSet<string>();
        private ChatManager chat;
        private ClanManager clans;

        public static KittyChatManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new KittyChatManager();
                }
                instance.Attach();
                return instance;
            }
        }

        public event Action<List<ChatMessage>> MessagesReceived;

        /// <summary>The cached messages, oldest first.</summary>
        public List<ChatMessage> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Whether the chat of the player's clan is connected. The HUD asks as the player founds or joins a clan, before
        /// OnClanChange is told of it, so the clan's channel is joined first.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (chat != null)
                {
                    JoinClanChannel();
                }
                return chat != null && chat.Connected;
            }
        }

        public int UnreadMessageCount
        {
            get { return messages.Count(IsUnread); }
        }

        public void SendMessage(string text, ChatMessageType type)
        {
            if (chat == null || string.IsNullOrEmpty(text))
            {
                return;
            }
            chat.Send(text, type, error => logger.Warn("Chat message not sent: {0}", error.Message));
        }

        public bool IsSystemMessage(ChatMessage message)
        {
            return message.Type == ChatMessageType.SYSTEM;
        }

        public bool IsUsersOwnMessage(ChatMessage message)
        {
            return message.Sender == ServerIdentityManager.ClientIdentity;
        }

        /// <summary>Another player's message the player has not seen yet.</summary>
        public bool IsUnread(ChatMessage message)
        {
            return !IsSystemMessage(message) && !IsUsersOwnMessage(message) && message.Timestamp > LastReadTimestamp
                && (message.Id == null || !readIds.Contains(message.Id));
        }

        public void MarkMessageAsRead(ChatMessage message)
        {
            if (message.Id != null && readIds.Add(message.Id))
            {
                UpdateBadge();
            }
        }

        /// <summary>The player opened the chat: everything received so far is read.</summary>
        public void UpdateLastMessageTimestamp()
        {
            long newest = messages.Count > 0 ? messages.Max(message => message.Timestamp) : 0L;
            if (newest > LastReadTimestamp && GS.Api != null)
            {
                Data.Set(GS.Api.State, LAST_READ_PATH, newest);
            }
            UpdateBadge();
        }

        public void ClearAllMessages()
        {
            messages.Clear();
            readIds.Clear();
            UpdateBadge();
        }

        private long LastReadTimestamp
        {
            get { return GS.Api != null ? Data.Opt<long>(GS.Api.State, LAST_READ_PATH, 0L) : 0L; }
        }

        /// <summary>Follows the running client's chat and clan (again after a restart of gs).</summary>
        private void Attach()
        {
            Client api = GS.Api;
            if (api == null || (chat == api.ChatManager && clans == api.ClanManager))
            {
                return;
            }
            Detach();
            chat = api.ChatManager;
            clans = api.ClanManager;
            chat.OnMessages += OnMessages;
            chat.OnConnectionChange += OnChatConnectionChange;
            clans.OnConnect += OnClanChange;
            clans.OnDisconnect += OnClanChange;
            JoinClanChannel();
        }

        private void Detach()
        {
            if (chat != null)
            {
                chat.OnMessages -= OnMessages;
                chat.OnConnectionChange -= OnChatConnectionChange;
            }
            if (clans != null)
            {
                clans.OnConnect -= OnClanChange;
                clans.OnDisconnect -= OnClanChange;
            }
            chat = null;
            clans = null;
            messages.Clear();
            readIds.Clear();
        }

        private void JoinClanChannel()
        {
            Clan clan = clans.currentClan;
            if (clan == null)
            {
                chat.Leave();
                ClearAllMessages();
            }
            else if (chat.Channel != clan.id)
            {
                ClearAllMessages();
                chat.Join(clan.id);
            }
        }

        private void OnClanChange(object sender, ClanManagerEventArgs e)
        {
            JoinClanChannel();
        }

        private void OnChatConnectionChange(object sender, EventArgs e)
        {
            logger.Info("Clan chat {0}", chat.Connected ? "connected" : "disconnected");
        }

        private void OnMessages(IList<ChatMessage> received)
        {
            List<ChatMessage> fresh = received
                .Where(message => message.Channel == null || message.Channel == chat.Channel)
                .Where(message => message.Id == null || messages.All(known => known.Id != message.Id))
                .ToList();
            if (fresh.Count == 0)
            {
                return;
            }
            messages.AddRange(fresh);
            messages.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));
            if (messages.Count > MAX_CACHED_MESSAGES)
            {
                messages.RemoveRange(0, messages.Count - MAX_CACHED_MESSAGES);
            }
            UpdateBadge();
            if (MessagesReceived != null)
            {
                MessagesReceived(fresh);
            }
        }

        private void UpdateBadge()
        {
            SocialNotificationCenter.Instance.SetNotificationCount(SocialNotificationType.ClanChat, UnreadMessageCount);
        }
    }
}
