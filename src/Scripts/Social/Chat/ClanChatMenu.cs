/*
 * Drives the clan chat panel: a window that slides in, lists messages in pooled entry widgets,
 * sends typed text and shows a tooltip for a clicked entry. Init caches the container, fits the
 * collider to the panel and pools the entries already in the container, and Start adds more
 * entries from a message template. Show subscribes to drag, new-message and back-button events and
 * plays the slide-in, whose animation event rebuilds the list, aligns to the first unread entry
 * and refreshes contact info. The slide-out event calls the close callback, and Hide undoes the
 * subscriptions and returns entries to the pool.
 */
using Kitty.Managers;
using Core;
using Core.AssetManager;
using gs;
using gs.log;
using gs.chat;
using Kitty.Social.Contacts;
using Kitty.GameStates.SocialStates;
using Kitty.Utils;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Kitty.Social.Chat
{
    public class ClanChatMenu : MonoBehaviour
    {
        public const string ASSET_ID = "ClanChatUI";
        public const string MESSAGE_TEMPLATE_ASSET_ID = "ClanChatUI_MessageTemplate";

        /// <summary>
        /// Clip names for Animation.Play. OnAnimationComplete also compares its event string with
        /// them to tell which slide finished.
        /// </summary>
        private const string ANIM_SLIDE_IN = "Chat_AnimIn";
        private const string ANIM_SLIDE_OUT = "Chat_AnimOut";

        private static Logger logger = LoggerFactory.GetLogger<ClanChatMenu>();

        [SerializeField]
        private UIScrollView scrollView;
        [SerializeField]
        private UILayout entryContainer;
        [SerializeField]
        private Animation animation;
        [SerializeField]
        private Transform entryPoolContainer;
        [SerializeField]
        private UIWidget backingWidget;
        [SerializeField]
        private GameObject loadingSpinner;
        [SerializeField]
        private TMP_InputFieldNGUI chatMessageLabel;
        /// <summary>
        /// Extra vertical offset that AlignToTargetMenuEntry adds unless the target is the newest
        /// entry.
        /// </summary>
        [SerializeField]
        private float newMessageBottomOffset;

        private Transform entryContainerTransform;

        /// <summary>
        /// Counts the entries placed since Show. Its parity decides the user-message flag in
        /// InitChatEntry, and it also numbers the entry names.
        /// </summary>
        private int currentEntryIndex;
        private ClanChatMenuEntry lastClickedMenuEntry;
        private ClanChatEntryTooltip entryTooltip;
        private AssetLoadProxy entryTooltipLoadProxy;
        private List<ClanChatMenuEntry> activeChatEntries = new List<ClanChatMenuEntry>();
        private List<ClanChatMenuEntry> chatEntryPool = new List<ClanChatMenuEntry>();
        private UIPanel uiPanel;

        /// <summary>
        /// Set by Hide so that a tooltip load finishing afterwards is ignored.
        /// </summary>
        private bool hidden;

        private System.Action closeCallback;

        /// <summary>
        /// Reads entryContainerTransform, which only Init assigns, so Init must run before the
        /// object is first enabled. Each template copy may hold several message children, and every
        /// child is moved into the container, hidden and pooled.
        /// </summary>
        public void Start()
        {
            //It is currently loaded in base state
            AssetManager.Instance.LoadAssetSync(MESSAGE_TEMPLATE_ASSET_ID);
            GameObject messageTemplate = null;
            AssetManager.Instance.TryGet(MESSAGE_TEMPLATE_ASSET_ID, out messageTemplate);

            if (messageTemplate != null)
            {
                //Init entry container
                UILayout localContainer = entryContainerTransform.GetComponentInChildren<UILayout>();

                if (entryContainerTransform != null)
                {
                    int currentIndex = 0;

                    // Makes twenty copies of the template. With, say, three children each, this
                    // pools sixty entries named Message_0 to Message_59.
                    for (int i = 0, count = 20; i < count; i++)
                    {
                        GameObject slot = Instantiate(messageTemplate);

                        while (slot.transform.childCount > 0)
                        {
                            Transform slotChild = slot.transform.GetChild(0);
                            slotChild.name = string.Format("Message_{0}", currentIndex++);
                            slotChild.SetParent(entryContainerTransform);
                            slotChild.transform.localScale = Vector3.one;
                            slotChild.gameObject.SetActive(false);
                            chatEntryPool.Add(slotChild.GetComponent<ClanChatMenuEntry>());
                        }
                    }
                }

                localContainer.Reposition();
            }
        }

        public void Init()
        {
            entryContainerTransform = entryContainer.transform;

            uiPanel = GetComponent<UIPanel>();
            if (uiPanel != null)
            {
                BoxCollider boxCollider = GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    boxCollider.size = uiPanel.GetWindowSize();
                }
            }
            chatMessageLabel.DefaultText = LocalizationUtils.Get("Chat-TapToEnter");

            // Entries already placed under the container are hidden and pooled, so the pool has
            // entries even before Start adds more.
            foreach (Transform item in entryContainer.transform)
            {
                item.gameObject.SetActive(false);
                chatEntryPool.Add(item.GetComponent<ClanChatMenuEntry>());
            }

            // Leaving the object inactive defers Start until it is next activated, normally by
            // Show.
            gameObject.SetActive(false);
        }

        public void Show(System.Action closeCallback)
        {
            // Kept for the slide-out animation event, which calls it once the window has animated
            // away.
            this.closeCallback = closeCallback;

            PanelManager.AddPanel(uiPanel);

            scrollView.onDragStarted += OnDragStarted;
            KittyChatManager.Instance.MessagesReceived += OnMessagesReceived;

            gameObject.SetActive(true);

            // Reset before the slide-in rebuild, so the alternation starts from zero each time the
            // menu opens.
            currentEntryIndex = 0;
            animation.Play(ANIM_SLIDE_IN);

            hidden = false;

            Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
        }

        public void Hide()
        {
            // Removes exactly what Show subscribed, so Show and Hide are meant to be called in
            // pairs.
            Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

            scrollView.onDragStarted -= OnDragStarted;
            KittyChatManager.Instance.MessagesReceived -= OnMessagesReceived;

            ClearClanChatMenuEntries();
            PanelManager.RemovePanel(uiPanel);
            DestroyEntryTooltip(true);

            hidden = true;

            gameObject.SetActive(false);
        }

        public void Dispose()
        {
            Hide();
        }

        private void OnBackButtonPressed(object sender, System.EventArgs e)
        {
            OnCloseButtonClicked();
        }

        private void ClearClanChatMenuEntries()
        {
            // Passes false because the whole active list is cleared right after. Removing inside
            // the loop would change the list being enumerated.
            foreach (ClanChatMenuEntry entry in activeChatEntries)
            {
                ReturnChatEntryToPool(entry, false);
            }

            activeChatEntries.Clear();
        }

        private ClanChatMenuEntry GetChatEntryFromPool()
        {
            // An empty pool returns null, and InitChatEntry then skips the message.
            if (chatEntryPool.Count == 0)
            {
                return null;
            }

            // Takes the first pooled entry and appends it to the active list, so the active list
            // keeps insertion order, oldest first.
            ClanChatMenuEntry entry = chatEntryPool[0];
            chatEntryPool.Remove(entry);

            activeChatEntries.Add(entry);

            return entry;
        }

        private void ReturnChatEntryToPool(ClanChatMenuEntry entry, bool removeFromActive)
        {
            if (entry != null)
            {
                entry.Dispose();

                entry.transform.SetParent(entryPoolContainer, false);
                entry.gameObject.SetActive(false);

                chatEntryPool.Add(entry);

                // removeFromActive is false only when the caller clears the active list itself.
                if (removeFromActive)
                {
                    activeChatEntries.Remove(entry);
                }
            }
        }

        private void InitChatEntry(ChatMessage message, bool canShowNewBadge, bool updateContactInfo)
        {
            // System messages get no entry, do not advance currentEntryIndex and are not marked as
            // read here.
            if (KittyChatManager.Instance.IsSystemMessage(message))
            {
                return;
            }

            // At the cache limit the oldest entry is recycled first. If the limit were 50 and 50
            // entries were shown, entry 0 would return to the pool and the new message would take
            // the last place.
            if (activeChatEntries.Count >= KittyChatManager.MAX_CACHED_MESSAGES)
            {
                ReturnChatEntryToPool(activeChatEntries[0], true);
            }

            ClanChatMenuEntry entry = GetChatEntryFromPool();
            if (entry == null)
            {
                return;
            }

            // Even positions count as user messages: the first entry after a reset is index 0 and
            // flagged true, the second false, and so on.
            bool isUserMessage = currentEntryIndex % 2 == 0;

            entry.transform.SetParent(entryContainerTransform, false);
            entry.gameObject.SetActive(true);
            entry.Init(message, isUserMessage, canShowNewBadge, updateContactInfo);
            // Assigned rather than added, so reusing a pooled entry replaces its old handler.
            entry.ClickedEvent = OnMenuEntryClicked;

            currentEntryIndex++;
            entry.name = "ChatMessage" + currentEntryIndex;

            KittyChatManager.Instance.MarkMessageAsRead(message);
        }

        /// <summary>
        /// With no tooltip yet, starts an asynchronous load and leaves building it to
        /// OnEntryTooltipLoaded. Otherwise it points the existing tooltip at the newly clicked
        /// entry.
        /// </summary>
        private void CreateEntryTooltip()
        {
            if (lastClickedMenuEntry == null)
            {
                return;
            }

            if (entryTooltip == null)
            {
                entryTooltipLoadProxy = AssetManager.Instance.LoadAssetAsync("ClanChatEntryTooltip", OnEntryTooltipLoaded);
            }
            else
            {
                entryTooltip.SetChatEntry(lastClickedMenuEntry);
                SetTooltipPosition();
            }
        }

        public void SendChatMessage()
        {
            // Skips empty input and the placeholder text that Init set as the field's default.
            if (string.IsNullOrEmpty(chatMessageLabel.text) || chatMessageLabel.IsDefaultText)
            {
                return;
            }

            KittyChatManager.Instance.SendMessage(chatMessageLabel.text, ChatMessageType.TEXT);

            chatMessageLabel.ResetTextField();

            DestroyEntryTooltip(true);
        }

        private void OnEntryTooltipLoaded(AssetLoadProxy loadProxy)
        {
            // Drops stale results: a proxy other than the latest request, a menu hidden since the
            // request was made, or no clicked entry.
            if (loadProxy == null || loadProxy != entryTooltipLoadProxy || hidden || lastClickedMenuEntry == null)
            {
                return;
            }

            GameObject entryTooltipObj = AssetManager.Instance.Instantiate<GameObject>("ClanChatEntryTooltip");
            if (entryTooltipObj == null)
            {
                return;
            }

            entryTooltip = entryTooltipObj.GetComponent<ClanChatEntryTooltip>();
            if (entryTooltip == null)
            {
                return;
            }

            entryTooltip.SetChatEntry(lastClickedMenuEntry);
            entryTooltip.transform.SetParent(transform, false);

            SetTooltipPosition();

            // The tooltip can scale the whole menu to zero and back through these callbacks;
            // DestroyEntryTooltip clears them.
            entryTooltip.ShowClanChatMenuEvent = OnShow;
            entryTooltip.HideClanChatMenuEvent = OnHide;
        }

        /// <summary>
        /// Only when unloadAsset is true are the asset released and the proxy forgotten. A load
        /// still in flight then fails the proxy check in OnEntryTooltipLoaded.
        /// </summary>
        private void DestroyEntryTooltip(bool unloadAsset)
        {
            if (entryTooltip != null)
            {
                entryTooltip.ShowClanChatMenuEvent = null;
                entryTooltip.HideClanChatMenuEvent = null;
                Destroy(entryTooltip.gameObject);
                entryTooltip = null;
            }

            if (unloadAsset && entryTooltipLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(entryTooltipLoadProxy.LoadId);
                entryTooltipLoadProxy = null;
            }
        }

        private void SetTooltipPosition()
        {
            if (entryTooltip == null || lastClickedMenuEntry == null)
            {
                return;
            }

            entryTooltip.ChangeNoseUIState("VisitOnlyCenter");

            Bounds tooltipBounds = NGUIMath.CalculateAbsoluteWidgetBounds(entryTooltip.transform);
            Bounds entryBounds = NGUIMath.CalculateAbsoluteWidgetBounds(lastClickedMenuEntry.transform);

            //nudge it off to the side for non-backing components
            Vector3 position = entryBounds.center;
            // Puts the tooltip flush against the entry's left edge, centred vertically. An entry
            // centred at x=0 with half-width 100 and a tooltip with half-width 40 puts the tooltip
            // centre at x=-140.
            position.x -= (entryBounds.extents.x + tooltipBounds.extents.x);
            entryTooltip.transform.position = position;
        }

        /// <summary>
        /// Returns the first unread entry in list order and falls back to the newest entry. Returns
        /// null when nothing is shown.
        /// </summary>
        private ClanChatMenuEntry GetTargetMenuEntry()
        {
            if (activeChatEntries.Count == 0)
            {
                return null;
            }

            foreach (ClanChatMenuEntry entry in activeChatEntries)
            {
                if (entry.IsUnreadMessage)
                {
                    return entry;
                }
            }

            return activeChatEntries[activeChatEntries.Count - 1];
        }

        private void AlignToTargetMenuEntry(ClanChatMenuEntry targetEntry)
        {
            // Resets the scroll view's vertical offset, then moves the container using the
            // target's height for every row. For example, height 100, padding 10 and index 3 give
            // y = -100 + 300 + 30 = 230, plus newMessageBottomOffset unless index 3 is the last
            // entry.
            int index = activeChatEntries.IndexOf(targetEntry);

            Vector3 position = scrollView.transform.localPosition;
            position.y = 0;
            scrollView.transform.localPosition = position;

            position = entryContainer.transform.localPosition;
            position.y = -targetEntry.UiWidget.height + (targetEntry.UiWidget.height * index) + (entryContainer.padding * index);

            if (index != activeChatEntries.Count - 1)
            {
                position.y += newMessageBottomOffset;
            }

            entryContainer.transform.localPosition = position;
        }

        private void OnMenuEntryClicked(ClanChatMenuEntry clickedEntry)
        {
            // Clicking the same entry again removes its tooltip without unloading the asset.
            // Clicking a different entry moves or creates the tooltip.
            bool tooltipCleared = lastClickedMenuEntry == clickedEntry;

            lastClickedMenuEntry = clickedEntry;

            if (tooltipCleared && entryTooltip != null && entryTooltip != null)
            {
                DestroyEntryTooltip(false);
            }
            else
            {
                CreateEntryTooltip();
            }
        }

        private void OnMessagesReceived(List<ChatMessage> messages)
        {
            bool isUsersOwnMessage = false;

            // Captured before adding, so an empty list triggers an alignment once the first
            // messages arrive.
            bool updateFirstChild = activeChatEntries.Count == 0;

            for (int i = 0; i < messages.Count; i++)
            {
                ChatMessage message = messages[i];
                // Received messages never show the new badge and do update contact info, unlike
                // the rebuild after the slide-in.
                InitChatEntry(message, false, true);

                if (KittyChatManager.Instance.IsUsersOwnMessage(message))
                {
                    isUsersOwnMessage = true;
                }
            }

            entryContainer.Reposition();

            //Align to last message
            if ((isUsersOwnMessage || updateFirstChild) && activeChatEntries.Count > 0)
            {
                AlignToTargetMenuEntry(activeChatEntries[activeChatEntries.Count - 1]);
            }
        }

        private void OnDragStarted()
        {
            // Dismisses the tooltip as soon as the list starts scrolling, keeping the asset
            // loaded.
            DestroyEntryTooltip(false);
        }

        public void OnCloseButtonClicked()
        {
            // Only starts the slide-out; the close callback runs when that animation's event
            // arrives.
            animation.Play(ANIM_SLIDE_OUT);

            DestroyEntryTooltip(true);
        }

        private void OnAnimationComplete(string eventData)
        {
            // After the slide-in, rebuilds the list from the chat manager's cached messages,
            // allowing new badges and skipping per-entry contact updates. It then aligns to the
            // first unread or newest entry.
            if (eventData == ANIM_SLIDE_IN)
            {
                loadingSpinner.SetActive(true);

                ClearClanChatMenuEntries();

                for (int i = 0; i < KittyChatManager.Instance.Messages.Count; i++)
                {
                    ChatMessage message = KittyChatManager.Instance.Messages[i];

                    InitChatEntry(message, true, false);
                }

                entryContainer.Reposition();

                UIWidget widget = entryContainer.GetComponent<UIWidget>();
                if (widget != null)
                {
                    widget.bottomAnchor.Set(0, 0);
                }

                ClanChatMenuEntry firstUnreadEntry = GetTargetMenuEntry();
                if (firstUnreadEntry != null)
                {
                    AlignToTargetMenuEntry(firstUnreadEntry);
                }

                loadingSpinner.SetActive(false);
                //Contacts need to be updated every time tabbing into chat to see if they have connected
                IEnumerable<Contact> contactsForUpdate = activeChatEntries.Where(x => x.Contact != null && !string.IsNullOrEmpty(x.Contact.UserId)).Select(x => x.Contact).Distinct();
                ContactInfoRequest request = ContactsManager.CreateGetContactInfoRequest(contactsForUpdate, false);
                request.TaskCompleted += (obj) =>
                {
                    foreach (ClanChatMenuEntry entry in activeChatEntries)
                    {
                        entry.UpdateView();
                    }
                };

                request.TaskError += (obj) =>
                {
                    logger.Error("Failed to update contact info!");
                };
                request.StartTask();
            }
            else if (eventData == ANIM_SLIDE_OUT)
            {
                if (closeCallback != null)
                {
                    closeCallback();
                }
            }
        }

        /// <summary>
        /// Hides the menu by scale rather than by deactivation, so subscriptions and entries stay
        /// in place while the tooltip has it hidden.
        /// </summary>
        private void OnShow()
        {
            transform.localScale = Vector3.one;
        }

        private void OnHide()
        {
            transform.localScale = Vector3.zero;
        }
    }
}
