/*
 * Renders one clan row in search results and keeps it in step with a shared clan proxy. Init first
 * unhooks any earlier proxy through Dispose, then subscribes UpdateView to the new proxy's update
 * event and draws at once. If the clan data is not loaded yet, it asks the clan manager for it.
 * While the clan is missing the row's container stays hidden; once it is present, UpdateView fills
 * name, badge, join permission, member count, league and friend portraits. Dispose must run before
 * the item is reused or dropped, and MoreInfoPressed hands the clan id to the caller's callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Kitty.Social.Contacts;
using Kitty.DataModel;
using Kitty.UI;
using Kitty.Social.UI;
using Kitty.Utils;
using Kitty.Managers;
using Kitty.Analytics;
using TMPro;
using System.Linq;
using gs.clan;
using Kitty.Social.Clans;

namespace Kitty.Social
{
    public class ClanSearchItem : MonoBehaviour
    {
        public const string ASSET_ID = "ClanSearchItem";

        [SerializeField]
        private GameObject container;
        [SerializeField]
        private TextMeshPro nameLabel;
        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;
        [SerializeField]
        private TextMeshPro permissionLabel;
        [SerializeField]
        private TextMeshPro rankLabel;
        [SerializeField]
        private TextMeshPro memberCountLabel;
        [SerializeField]
        private UILayout leftLayout;

        [SerializeField]
        private ContactRenderer[] friendPortraits;

        [SerializeField]
        private GameObject additionalFriendsGO;
        [SerializeField]
        private TextMeshPro additionalFriendsLabel;
        [SerializeField]
        private GameObject hasFriendsIcon;

        [SerializeField]
        private UIAsyncTexture leagueIcon;
        [SerializeField]
        private TextMeshPro leagueLabel;

        private ClanProxy clanProxy;
        private ICollection<Contact> friends;

        /// <summary>
        /// Receives the clan id when the row's more-info control is pressed; it may be null, in
        /// which case the press does nothing.
        /// </summary>
        Action<string> onMoreInfo;

        public void Init(string clanId, ICollection<Contact> friends, Action<string> onMoreInfo)
        {
            Dispose();

            gameObject.SetActive(true);

            clanProxy = ClientClanManager.GetClanProxy(clanId);
            this.friends = friends;
            this.onMoreInfo = onMoreInfo;
            clanProxy.OnUpdate += UpdateView;

            UpdateView();

            // The subscription above is already in place, so an update the proxy raises after this
            // fetch reaches UpdateView.
            if (clanProxy.Clan == null)
            {
              ClientClanManager.UpdateClanProxy(clanId, null, null);
            }
        }

        private void UpdateView()
        {
            if (clanProxy.Clan == null)
            {
                container.SetActive(false);
                return;
            }
            else
            {
                if (!container.activeSelf)
                    container.SetActive(true);
            }

            Clan clan = clanProxy.Clan;

            // A friend counts as a member if either their user id or their sanitized user id is a
            // key in the clan's player map.
            Contact[] friendsInClan = friends.Where(contact => clan.players.ContainsKey(contact.UserId) || clan.players.ContainsKey(contact.SanitizedUserId)).ToArray();

            nameLabel.text = clan.displayName;
            badgeRenderer.ClanProxy = clanProxy;
            permissionLabel.text = LocalizationUtils.Get(ClanDataManager.GetClanPermissionDef(clan.joinPermission).Description);

            if (rankLabel != null)
                rankLabel.text = "0";

            // The numerator is the current player count and the denominator the configured cap;
            // for example, 12 players against a cap of 30 give 12 and 30.
            memberCountLabel.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>()
            {
                { "{NUMERATOR}", clan.players.Keys.Count.ToString() },
                { "{DENOMINATOR}", ClanDataManager.ClanSettings.MaxMemberCount.ToString() }
            });

            bool hasFriends = friendsInClan.Length > 0;
            // The overflow marker is shown only when friends outnumber the portrait slots.
            bool hasMoreFriends = friendsInClan.Length > friendPortraits.Length;
            hasFriendsIcon.gameObject.SetActive(hasFriends);
            additionalFriendsGO.gameObject.SetActive(hasMoreFriends);
                
            if (SocialGate.ClanCompFeatureEnabled)
            {
                leagueIcon.gameObject.SetActive(true);
                leagueLabel.gameObject.SetActive(true);
                var compData = new Competitions.ClanCompetitionsData(clan);
                Competitions.LeagueDef leagueDef;

                // A clan without a stored league shows the first entry of the ordered league list.
                if (compData != null && !string.IsNullOrEmpty(compData.League))
                {
                    leagueDef = ClanDataManager.LeagueDefs[compData.League];
                }
                else
                {
                    leagueDef = ClanDataManager.OrderedLeagueDefs.First();
                }

                leagueIcon.SetTextureAssetId(leagueDef.LeagueIconId);
                leagueLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
            }
            else
            {
                leagueIcon.gameObject.SetActive(false);
                leagueLabel.gameObject.SetActive(false);
            }

            // One slot is held back for the overflow counter; for example, four portraits and five
            // friends give 5 - 3 = 2. The label text is set whenever there is a friend, but its
            // object is visible only under hasMoreFriends.
            int additionalFriendCount = friendsInClan.Length - (friendPortraits.Length - 1);
            if (hasFriends)
            {
                additionalFriendsLabel.text = "+" + additionalFriendCount.ToString();
            }

            for (int i = 0; i < friendPortraits.Length; i++)
            {
                // Slot Length-2 stays hidden whenever the count is non-zero. With four slots and
                // five friends, slots 0, 1 and 3 show friends 0, 1 and 3, slot 2 is hidden and the
                // label reads +2. With three friends the count is 0 and slots 0 to 2 show all of
                // them.
                if (i < friendsInClan.Length && (i != friendPortraits.Length-2 || additionalFriendCount == 0))
                {
                    friendPortraits[i].gameObject.SetActive(true);
                    friendPortraits[i].Contact = friendsInClan[i];
                }
                else
                {
                    friendPortraits[i].gameObject.SetActive(false);
                }
            }

            // Relayout is needed because portraits, labels and icons may have changed visibility
            // above.
            leftLayout.Reposition();
        }

        /// <summary>
        /// Detaches from the proxy, drops the friend list and hides the row; a second call is
        /// harmless because the proxy is checked for null.
        /// </summary>
        public void Dispose()
        {
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= UpdateView;
                clanProxy = null;
            }

            friends = null;

            gameObject.SetActive(false);
        }

        public void MoreInfoPressed()
        {
            if (onMoreInfo != null)
                onMoreInfo(clanProxy.ClanId);
        }
    }

}
