/*
 * Shows a contact's name, portrait, level, clan badge and, when enabled, clan rank on UI elements
 * set in the inspector, skipping any element left unassigned. Setting Contact swaps the clan proxy
 * subscription and asks the clan manager for data the proxy does not have yet. Clan updates then
 * trigger a Refresh, and the proxy is dropped when the contact is no longer in that clan. Portrait
 * images load asynchronously, one request at a time, with the prefab's texture shown until the
 * image arrives.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using Kitty.Social.Clans;
using Kitty.Social.Contacts;
using Kitty.Social.Requests;
using Kitty.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Kitty.Social.UI {
    public class ContactRenderer : MonoBehaviour {
        #region Inspector Assignments
        [SerializeField, Tooltip("Text that's changed to the player's name")]
        protected TextMeshPro playerNameText;

        [Tooltip("Localization key to use for the player's level")]
        [SerializeField] protected string playerLevelLocKey = "player-lvl";

        [Tooltip("Text that's changed to the player's level")]
        [SerializeField] protected TextMeshPro playerLevelText;

        [Tooltip("Texture that's changed to the player's display image")]
        [SerializeField] protected UITexture playerPortrait;

        [Tooltip("Container for the clan badge icon")]
        [SerializeField] protected GameObject clanBadgeContainer;

        [SerializeField, Tooltip("Clan Badge Renderer that's changed to the clan's badge, if applicable")]
        protected ClanBadgeRenderer clanBadgeRenderer;

        [Tooltip("Optional Label to render ClanMember rank")]
        [SerializeField]
        protected TextMeshPro clanRankLabel;
        #endregion
        
        #region Data
        /// <summary>
        /// Captured in Awake from the prefab and shown while each new portrait request is in
        /// flight.
        /// </summary>
        private Texture defaultPlayerImage;
        #endregion

        #region Properties
        private Contact contact;
        public Contact Contact {
            get {
                return contact;
            }
            set {
                // The old proxy is detached first so updates for a previous contact's clan can no
                // longer trigger Refresh.
                contact = value;

                if (contactClanProxy != null) {
                    contactClanProxy.OnUpdate -= OnProxyUpdate;
                    contactClanProxy = null;
                }
                
                // A null contact or one with no Info still clears the proxy, but Refresh is
                // skipped and the displayed values stay as they were.
                if (contact != null && contact.Info != null) {
                    string clanId = contact.Info.ClanId;
                    if (!string.IsNullOrEmpty(contact.Info.ClanId)) {
                        contactClanProxy = ClientClanManager.GetClanProxy(clanId);
                        contactClanProxy.OnUpdate += OnProxyUpdate;
                        // A proxy with no clan loaded yet is sent for an update; OnProxyUpdate
                        // refreshes the display when it arrives.
                        if(contactClanProxy.Clan == null) {
                            ClientClanManager.UpdateClanProxy(contactClanProxy.ClanId);
                        }
                    }
                    Refresh();
                }
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// With shouldRefresh false the new setting only takes effect on the next Refresh.
        /// </summary>
        public void SetShowClanRank(bool showRank, bool shouldRefresh) {
            showClanRank = showRank;
            if(shouldRefresh && contact != null) {
                Refresh();
            }
        }
        #endregion

        #region Unity Lifecycle

        private void Awake() {
            // Grab the default textures from what's in the prefab, if they're set.
            if (playerPortrait != null) {
                defaultPlayerImage = playerPortrait.mainTexture;
            }
        }
        #endregion

        #region Private Members
        private ClanProxy contactClanProxy;
        private IDisplayImageRequest currentPortraitRequest;
        /// <summary>
        /// False by default, so the rank label is left alone until SetShowClanRank turns it on.
        /// </summary>
        private bool showClanRank;

        /// <summary>
        /// Expects contact to be set. Callers here only reach it after checking that it is
        /// non-null.
        /// </summary>
        protected void Refresh() {
            if (contact.Info != null) {
                if (contact.Info.DisplayInfo != null) {
                    if (playerNameText != null) {
                        playerNameText.text = ContactsManager.ConstructPlayerName(contact);
                    }

                    if (playerPortrait != null) {
                        // Resets to the default image so a previous contact's portrait is not
                        // shown while the new one loads.
                        playerPortrait.mainTexture = defaultPlayerImage;
                        if (currentPortraitRequest != null) {
                            // Detaching the old request stops a late result from overwriting the
                            // portrait of the current contact.
                            currentPortraitRequest.TaskCompleted -= OnPortraitRequestSucceeded;
                        }
                        currentPortraitRequest = ContactsManager.CreateDisplayImageRequest(contact.Info.DisplayInfo.ImageUri);
                        currentPortraitRequest.TaskCompleted += OnPortraitRequestSucceeded;
                        currentPortraitRequest.StartTask();
                    }
                }

                if (contact.Info.PlayerInfo != null) {
                    if (playerLevelText != null) {
                        playerLevelText.text = LocalizationUtils.Get(playerLevelLocKey, new Dictionary<string, string> { { "{LEVEL}", contact.Info.PlayerInfo.PlayerLevel.ToString() } });
                    }
                }

                if(clanBadgeContainer != null) {
                    // The badge is hidden until the clan data is loaded, and it appears on a later
                    // Refresh from OnProxyUpdate.
                    if(clanBadgeRenderer == null || contactClanProxy == null || contactClanProxy.Clan == null) {
                        clanBadgeContainer.SetActive(false);
                    } else {
                        clanBadgeContainer.SetActive(true);
                        clanBadgeRenderer.ClanProxy = contactClanProxy;
                    }
                }

                if(clanRankLabel != null && showClanRank) {
                    if (contactClanProxy != null && contactClanProxy.Clan != null) {
                        // Members may be keyed by either id form, so the raw UserId is used if
                        // present and SanitizedUserId otherwise.
                        string lookupId = contactClanProxy.Clan.players.ContainsKey(contact.UserId) ? contact.UserId : contact.SanitizedUserId;
                        Kitty.DataModel.Clans.ClanRoleDef clanRoleDef = Kitty.Managers.ClanDataManager.GetClanRoleDef(contactClanProxy.Clan, lookupId);
                        // With no role found the label keeps its previous text and color.
                        if (clanRoleDef != null) {
                            clanRankLabel.text = LocalizationUtils.Get(clanRoleDef.DisplayId);
                            clanRankLabel.color = clanRoleDef.Color;
                        }
                    }
                }
            }
        }

        private void OnProxyUpdate() {
            // The proxy is dropped when the clan is gone or neither form of the contact's id is a
            // member, so the next Refresh hides the badge.
            if (contactClanProxy.Clan == null || (!contactClanProxy.Clan.players.ContainsKey(contact.UserId) && !contactClanProxy.Clan.players.ContainsKey(contact.SanitizedUserId))) {
                contactClanProxy.OnUpdate -= OnProxyUpdate;
                contactClanProxy = null;
            }
            Refresh();
        }

        private void OnPortraitRequestSucceeded(IAsyncTask task) {
            // Clears the request after applying its texture, so the next Refresh starts a new one
            // without detaching anything.
            currentPortraitRequest.TaskCompleted -= OnPortraitRequestSucceeded;
            playerPortrait.mainTexture = currentPortraitRequest.RetrievedTexture;
            currentPortraitRequest = null;
        }
        #endregion
    }
}
