/*
 * Each message row is filled by one of two initializers, one for a player sender and one for a
 * clan. Each sets Message first, shows the matching sender renderer through SetSender, fills the
 * sender name and then calls UpdateMessage. UpdateMessage reads Message, so Message must be set
 * before it runs. The action button credits any gift with a positive quantity to the inventory,
 * under the sender's id, and then raises ActionClicked whether or not a gift was credited.
 */
using System;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Contacts;
using Kitty.Social.Inbox;
using Kitty.Social.UI;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Social.Inbox
{
    /// <summary>
    /// One message in the social hub's inbox: the sender (a player or the game team: ContactRenderer; a clan: its
    /// badge and name), the text, and for a gift its item and quantity (states "Gift", "Message"). Its action
    /// button takes the gift into the inventory, if any, and raises ActionClicked (the inbox then deletes it).
    /// </summary>
    public class InboxMessageUIController : MonoBehaviour
    {
        private const string GIFT_STATE = "Gift";
        private const string MESSAGE_STATE = "Message";

        [SerializeField]
        private ContactRenderer contactRenderer;
        [SerializeField]
        private ClanBadgeRenderer clanBadgeRenderer;
        [SerializeField]
        private TextMeshPro senderNameLabel;
        [SerializeField]
        private TextMeshPro messageLabel;
        [SerializeField]
        private UIStateController messageSC;
        [SerializeField]
        private UIAsyncTexture giftIcon;
        [SerializeField]
        private TextMeshPro giftQuantityLabel;

        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check even when
        /// nothing subscribes.
        /// </summary>
        public event EventHandler ActionClicked = delegate { };

        public InboxMessage Message { get; private set; }

        public void InitializeWithContact(InboxMessage message, Contact sender)
        {
            Message = message;
            SetSender(true);
            contactRenderer.Contact = sender;
            if (senderNameLabel != null)
            {
                senderNameLabel.text = ContactsManager.ConstructPlayerName(sender);
            }
            UpdateMessage();
        }

        public void InitializeWithClan(InboxMessage message, string clanId)
        {
            Message = message;
            SetSender(false);
            // An empty or null clan id skips the lookup, so the badge gets a null proxy and the
            // name label is left empty.
            ClanProxy clanProxy = string.IsNullOrEmpty(clanId) ? null : ClientClanManager.GetClanProxy(clanId);
            if (clanBadgeRenderer != null)
            {
                clanBadgeRenderer.ClanProxy = clanProxy;
            }
            if (senderNameLabel != null)
            {
                senderNameLabel.text = clanProxy != null && clanProxy.Clan != null ? clanProxy.Clan.displayName : string.Empty;
            }
            UpdateMessage();
        }

        public void OnActionButtonClicked()
        {
            if (Message == null)
            {
                return;
            }
            Gift gift = Message.Gift;
            // A gift with zero quantity adds nothing but still raises ActionClicked, and the
            // quantity is narrowed to int for the inventory call.
            if (gift != null && gift.Quantity > 0)
            {
                // The inventory call returns a delta, and Apply commits it.
                InventoryManager.AddGiftInventoryItem(gift.Type, (int)gift.Quantity, Message.Sender.Id).Apply();
            }
            ActionClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passing true shows the contact renderer and hides the clan badge, and passing false does
        /// the reverse.
        /// </summary>
        private void SetSender(bool player)
        {
            if (contactRenderer != null)
            {
                contactRenderer.gameObject.SetActive(player);
            }
            if (clanBadgeRenderer != null)
            {
                clanBadgeRenderer.gameObject.SetActive(!player);
            }
        }

        private void UpdateMessage()
        {
            string text = Message.Subject ?? string.Empty;
            // A subject that is a known localization key is shown translated; any other subject is
            // shown as written, and a null subject is shown as empty text.
            messageLabel.text = LocalizationUtils.Has(text) ? LocalizationUtils.Get(text) : text;

            Gift gift = Message.Gift;
            if (messageSC != null)
            {
                // The state depends only on whether a gift exists, so a gift with zero quantity
                // still shows the Gift state.
                messageSC.ChangeState(gift != null ? GIFT_STATE : MESSAGE_STATE);
            }
            if (gift != null)
            {
                if (giftIcon != null)
                {
                    // The icon texture is set by asset key, and that key is derived from the
                    // gift's item type.
                    giftIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(gift.Type));
                }
                if (giftQuantityLabel != null)
                {
                    giftQuantityLabel.text = gift.Quantity.ToString();
                }
            }
        }
    }
}
