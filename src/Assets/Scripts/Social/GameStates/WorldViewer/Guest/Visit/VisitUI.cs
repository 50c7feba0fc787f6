using System;
using UnityEngine;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using Kitty.GameStates.World;
using Kitty.UI;

namespace Kitty.GameStates.Visit {
    /// <summary>
    /// Visit HUD for another player's world. Every doober target maps to one placeholder receiver,
    /// the loading panel is a no-op, and the storage and shop badge hooks do nothing.
    /// </summary>
    public class VisitUI : WorldViewerUI {
        /// <summary>
        /// Fires when the exit button is pressed.
        /// </summary>
        public const string EXIT_VISIT_EVENT = "exit_visit_event";

        /// <summary>
        /// Fires when the report button is pressed to report the viewed player for misconduct.
        /// </summary>
        public const string REPORT_VISIT_EVENT = "report_visit_event";

        /// <summary>
        /// Fires when the add friend button is pressed to befriend the viewed player.
        /// </summary>
        public const string ADD_FRIEND_VISIT_EVENT = "add_friend_visit_event";

        /// <summary>
        /// Fires when the remove friend button is pressed to unfriend the viewed player.
        /// </summary>
        public const string REMOVE_FRIEND_VISIT_EVENT = "remove_friend_visit_event";

        /// <summary>
        /// This enumerates the possible ways that a viewed player (or NPC) can be acted upon.
        /// 
        /// None: The viewed player isn't allowed to be acted upon at all. This only applies to
        /// NPCs outside of the testing environment.
        /// 
        /// Friendable: The viewed player isn't in the player's friends list and can't be
        /// reported.
        /// 
        /// Unfriendable: The viewed player is in the player's friends list and can't be
        /// reported.
        /// </summary>
        public enum Friendability {
            None,
            Friendable,
            Unfriendable
        }

        #region Inspector Assignments

        [SerializeField, Tooltip("Container that's enabled or disabled if the viewed player " +
                                 "can be friended or not, respectively")]
        private GameObject friendableContainer;

        [SerializeField, Tooltip("Container that's enabled or disabled if the viewed player " +
                                 "can be unfriended or not, respectively")]
        private GameObject unfriendableContainer;

        [SerializeField, Tooltip("Container that's enabled or disabled if the viewed player " +
                                 "can be reported or not, respectively")]
        private GameObject reportableContainer;

        [Tooltip("Container that owns all the visited player's displayed information")]
        [SerializeField] private GameObject playerInfoContainer;

        [SerializeField, Tooltip("Controller for the contact (player) info")]
        private ContactRenderer contactRenderer;

        [Tooltip("Panel for foreground elements")]
        [SerializeField] private UIPanel foregroundPanel;

        [SerializeField, Tooltip("Veil panel")]
        private UIPanel veilPanel;

        [Tooltip("Manager for invalid action popups")]
        [SerializeField]
        private InvalidActionManager invalidActionManager;

        [Tooltip("Placeholder receiver for all doobers")]
        [SerializeField]
        private PlaceholderDooberReceiver placeholderDooberReceiver;

        #endregion

        private Contact contact;
        /// <summary>
        /// Starting at None keeps both friend containers hidden until a value is assigned.
        /// </summary>
        private Friendability contactFriendability = Friendability.None;

        public Contact Contact {
            get {
                return contact;
            }

            // The contact is forwarded to the renderer before Refresh. Refresh uses the inspector
            // containers, so they must be assigned.
            set {
                contact = value;
                contactRenderer.Contact = value;
                Refresh();
            }
        }

        public Friendability ContactFriendability {
            get {
                return contactFriendability;
            }

            set {
                contactFriendability = value;
                Refresh();
            }
        }

        public override InvalidActionManager InvalidActionManager { get { return invalidActionManager; } }

        /// <summary>
        /// All doober kinds (XP, both currencies, storage, shop) fly to the same placeholder
        /// receiver.
        /// </summary>
        public override IDooberReceiver XpDooberReceiver { get { return placeholderDooberReceiver; } }

        public override IDooberReceiver PremiumCurrencyDooberReceiver { get { return placeholderDooberReceiver; } }

        public override IDooberReceiver SoftCurrencyDooberReceiver { get { return placeholderDooberReceiver; } }

        public override IDooberReceiver GoodsStorageDooberReceiver { get { return placeholderDooberReceiver; } }

        public override IDooberReceiver BuildingMaterialsStorageDooberReceiver { get { return placeholderDooberReceiver; } }

		public override IDooberReceiver HudShopButtonDooberReceiver { get { return placeholderDooberReceiver; } }

        /// <summary>
        /// Callers can still wrap work in using and dispose the result. Nothing is shown.
        /// </summary>
        public override IDisposable ShowLoadingPanel() {
            return new NullDisposable();
        }

        public override void ShowBuildingMaterialsStorageIcon(bool showWarningFullAnim = false) {
        }
        public override void UpdatePlaceableShopBadge() {
        }
        public override void ShowGoodsStorageIcon(bool showWarningFullAnim = false) {}

        /// <summary>
        /// The background panel is the UIPanel on this same GameObject.
        /// </summary>
        public override UIPanel BackgroundPanel { get { return GetComponent<UIPanel>(); } }

        public override UIPanel ForegroundPanel { get { return foregroundPanel; } }

        public override UIPanel VeilPanel { get { return veilPanel; } }

        public override void Begin() {
            base.Begin();

            Refresh();
        }

        public void OnExitButtonClicked() {
            DispatchEvent(EXIT_VISIT_EVENT);
        }

        public void OnReportButtonClicked() {
            DispatchEvent(REPORT_VISIT_EVENT);
        }

        public void OnAddFriendButtonClicked() {
            DispatchEvent(ADD_FRIEND_VISIT_EVENT);
        }

        public void OnRemoveFriendButtonClicked() {
            DispatchEvent(REMOVE_FRIEND_VISIT_EVENT);
        }

        private void Refresh() {
            // Player info is shown only while a contact is set.
            playerInfoContainer.SetActive(contact != null);

            switch (ContactFriendability) {
                case Friendability.None:
                    friendableContainer.SetActive(false);
                    unfriendableContainer.SetActive(false);
                    break;
                case Friendability.Friendable:
                    friendableContainer.SetActive(true);
                    unfriendableContainer.SetActive(false);
                    break;
                case Friendability.Unfriendable:
                    friendableContainer.SetActive(false);
                    unfriendableContainer.SetActive(true);
                    break;
                // An unknown value leaves both friend containers as they were.
                default: break;
            }

            // The report container is hidden on every refresh, whatever the friendability.
            reportableContainer.SetActive(false);
        }

        private class NullDisposable : IDisposable {
            public void Dispose() { }
        }
    }
}
