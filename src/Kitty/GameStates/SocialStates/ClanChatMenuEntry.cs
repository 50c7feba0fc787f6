/*
 * Init stores the message, looks up its author, decides whether the unread badge shows and sets
 * the row's look; UpdateView then fills the labels from those properties. With updateContactInfo
 * it also starts a contact info request, and when that completes the row is drawn again. Dispose
 * stops the request and clears the handlers and the message, leaving an empty row.
 */
using System;
using System.Collections.Generic;
using Core;
using gs.chat;
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using Kitty.UI.State;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.SocialStates
{
    /// <summary>
    /// One message in the clan chat window: who wrote it (ContactRenderer), the text and when, a "new" badge for
    /// an unread message. alternate picks the row's other look ("Alternate" / "Normal" states). Clicking it calls
    /// ClickedEvent (the window shows the author's tooltip).
    /// </summary>
    public class ClanChatMenuEntry : MonoBehaviour
    {
        private const string NORMAL_STATE = "Normal";
        private const string ALTERNATE_STATE = "Alternate";

        [SerializeField]
        private ContactRenderer contactRenderer;
        [SerializeField]
        private TextMeshPro messageLabel;
        [SerializeField]
        private TextMeshPro timeLabel;
        [SerializeField]
        private GameObject newBadge;
        [SerializeField]
        private UIWidget uiWidget;
        [SerializeField]
        private UIStateController rowSC;

        /// <summary>
        /// The pending contact info request; null when none is running, and cleared on completion
        /// and by Dispose.
        /// </summary>
        private ContactInfoRequest infoRequest;

        public Action<ClanChatMenuEntry> ClickedEvent;

        public ChatMessage Message { get; private set; }

        /// <summary>The author, or null for a message without one.</summary>
        public Contact Contact { get; private set; }

        public bool IsUnreadMessage { get; private set; }

        public UIWidget UiWidget
        {
            // Falls back to the UIWidget on the same object when the field has not been set.
            get { return uiWidget != null ? uiWidget : GetComponent<UIWidget>(); }
        }

        public void Init(ChatMessage message, bool alternate, bool canShowNewBadge, bool updateContactInfo)
        {
            Message = message;
            // A message whose sender is null or empty has no author, and then no contact info is
            // requested.
            Contact = string.IsNullOrEmpty(message.Sender) ? null : ContactsManager.GetContactById(message.Sender);
            // The badge needs both the caller's permission and the chat manager's unread mark;
            // with canShowNewBadge false, even an unread message shows none.
            IsUnreadMessage = canShowNewBadge && KittyChatManager.Instance.IsUnread(message);
            if (rowSC != null)
            {
                rowSC.ChangeState(alternate ? ALTERNATE_STATE : NORMAL_STATE);
            }
            UpdateView();

            if (updateContactInfo && Contact != null)
            {
                infoRequest = ContactsManager.CreateGetContactInfoRequest(new[] { Contact }, false);
                infoRequest.TaskCompleted += OnContactInfo;
                infoRequest.StartTask();
            }
        }

        public void UpdateView()
        {
            // Before Init or after Dispose there is no message, and the row is left as it is.
            if (Message == null)
            {
                return;
            }
            if (contactRenderer != null)
            {
                contactRenderer.Contact = Contact;
            }
            messageLabel.text = Message.Text;
            if (timeLabel != null)
            {
                // The timestamp is in milliseconds and is shown in the device's local time in the
                // culture's short time format, such as "14:05" or "2:05 PM".
                timeLabel.text = DateUtils.FromTimestampMS(Message.Timestamp).ToLocalTime().ToString("t");
            }
            if (newBadge != null)
            {
                newBadge.SetActive(IsUnreadMessage);
            }
        }

        public void Dispose()
        {
            if (infoRequest != null)
            {
                // Detaching before stopping keeps a late completion from redrawing the row after
                // it has been cleared.
                infoRequest.TaskCompleted -= OnContactInfo;
                infoRequest.StopTask();
                infoRequest = null;
            }
            if (contactRenderer != null)
            {
                contactRenderer.Contact = null;
            }
            // Removes every subscriber, so a click does nothing until a handler is added again.
            ClickedEvent = null;
            Message = null;
            Contact = null;
            IsUnreadMessage = false;
        }

        public void OnClicked()
        {
            if (ClickedEvent != null)
            {
                ClickedEvent(this);
            }
        }

        private void OnContactInfo(Core.AsyncTasks.IAsyncTask task)
        {
            // Only completion is handled here; an error leaves the row as it was first drawn.
            infoRequest = null;
            UpdateView();
        }
    }
}
