/*
 * Builds and keeps the clan members list. Init subscribes to the clan's OnChange and calls
 * RequestContactInfo, which cancels pending requests, starts a friends list request and a contact
 * info request for every clan player, and on completion stores the members and runs UpdateView.
 * UpdateView fills pooled ClanMemberItem rows by index, attaching each member's competition entry,
 * and installs CompareMemberItem as the layout's custom sort. Dispose stops the requests, unhooks
 * the clan and destroys every row; Hide and Dispose both put the layout back to forward sorting.
 */
using Core.AssetManager;
using Core.AsyncTasks;
using gs.clan;
using Kitty.Managers;
using Kitty.Social.Competitions;
using Kitty.Social.Contacts;
using Kitty.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Social
{
    public class ClanMemberList : IDisposable
    {
        /// <summary>
        /// Pool of rows that grows to the largest member count seen; surplus rows are hidden, not
        /// destroyed, until Dispose.
        /// </summary>
        private List<ClanMemberItem> memberItems = new List<ClanMemberItem>();
        /// <summary>
        /// Null until the first contact info request completes, and UpdateView does nothing until
        /// then.
        /// </summary>
        private List<Contact> members;
        private gs.clan.Clan clan;
        private ClanVH clanVH;
        private UILayout uiLayout;
        private ContactInfoRequest contactInfoRequest;
        private IFriendListRequest friendListRequest;

        public void Init(gs.clan.Clan clan, ClanVH clanVH, UILayout uiLayout)
        {
            this.clan = clan;
            this.clanVH = clanVH;
            this.uiLayout = uiLayout;

            clanVH.SetListsInactive();

            clan.OnChange += TargetClan_OnChange;

            RequestContactInfo();
        }

        private void RequestContactInfo()
        {
            if (contactInfoRequest != null)
            {
                contactInfoRequest.StopTask();
                contactInfoRequest = null;
            }

            if (friendListRequest != null)
            {
                friendListRequest.StopTask();
                friendListRequest = null;
            }

            // Rows are released here but stay in the pool, to be initialized again by the next
            // UpdateView.
            foreach (var item in memberItems)
            {
                item.Dispose();
            }

            friendListRequest = ContactsManager.CreateGetFriendsListRequest(false);
            friendListRequest.StartTask();

            contactInfoRequest = ContactsManager.CreateGetContactInfoRequest(clan.players.Keys.Select(ContactsManager.GetContactById), true);
            contactInfoRequest.TaskCompleted += (obj) =>
            {
                // A request with no results keeps the previous member list on screen.
                if (contactInfoRequest.Results == null)
                {
                    return;
                }
                members = contactInfoRequest.Results.Keys.ToList();
                UpdateView();
            };
            contactInfoRequest.StartTask();
        }

        public void Show()
        {
            UpdateView();
            clanVH.SetActiveList(uiLayout);
        }

        public void Hide()
        {
            foreach (var item in memberItems)
            {
                item.Hide();
            }
            uiLayout.sorting = UILayout.Sorting.Forward;
            uiLayout.onCustomSort = null;
        }

        public void UpdateView()
        {
            if (members == null)
            {
                return;
            }
            var scrollView = clanVH.GetListScrollView(uiLayout);
            // Rows mask their pictures one depth above the scroll view, so a panel depth of 5
            // gives masks at 6.
            var maskDepth = scrollView.GetComponent<UIPanel>().depth + 1;
            var insertIndex = 0;

            var compMGR = CompetitionDataManager.Instance;
            Dictionary<string, LeaderboardEntryVO> entriesByPlayerId = new Dictionary<string, LeaderboardEntryVO>();
            if(SocialGate.ClanCompFeatureEnabled)
            {
                // When the current leaderboard is empty the previous one is used; ToDictionary
                // throws if two entries share a UserId.
                var entries = compMGR.ClientClanLeaderboardVOs;
                if (entries.Count == 0)
                {
                    entries = compMGR.PreviousClientClanLeaderboardVOs;
                }
                entriesByPlayerId = entries.ToDictionary(x => x.playerContact.UserId, x => x);
            }

            foreach (var member in members)
            {
                ClanMemberItem item;

                // With 8 pooled rows and 10 members, rows 0 to 7 are reused and 2 are created;
                // with 5 members, rows 5 to 7 are hidden and disposed below.
                if (insertIndex < memberItems.Count)
                {
                    item = memberItems[insertIndex];
                }
                else
                {
                    item = AssetManager.Instance.Instantiate<GameObject>(ClanMemberItem.ASSET_ID).GetComponent<ClanMemberItem>();
                    // Repositioning is skipped for each row because repositionNow at the end lays
                    // the list out once.
                    clanVH.AddToList(item.transform, uiLayout, repositionLayout: false);
                    memberItems.Add(item);
                }

                LeaderboardEntryVO entry = null;
                if (SocialGate.ClanCompFeatureEnabled)
                {
                    entriesByPlayerId.TryGetValue(member.UserId, out entry);
                }

                item.Init(clanVH, member, clan, maskDepth, entry);
                insertIndex++;
            }

            for (var i = insertIndex; i < memberItems.Count; i++)
            {
                memberItems[i].Hide();
                memberItems[i].Dispose();
            }

            uiLayout.sorting = UILayout.Sorting.Custom;
            uiLayout.onCustomSort = CompareMemberItem;
            uiLayout.repositionNow = true;
        }

        public void Dispose()
        {
            clan.OnChange -= TargetClan_OnChange;
            if (contactInfoRequest != null)
            {
                contactInfoRequest.StopTask();
            }
            if (friendListRequest != null)
            {
                friendListRequest.StopTask();
            }
            foreach (var item in memberItems)
            {
                item.Dispose();
                GameObject.Destroy(item.gameObject);
            }

            memberItems.Clear();
            uiLayout.sorting = UILayout.Sorting.Forward;
            uiLayout.onCustomSort = null;
            clan = null;
            clanVH = null;
        }

        private void TargetClan_OnChange(object sender, ClanEventArgs e)
        {
            RequestContactInfo();
        }

        /// <summary>
        /// Orders rows by ascending GSRank, then puts a friend before a non-friend, then compares
        /// display names by current culture. For example ranks 1 and 3 give -1, so the rank 1 row
        /// comes first; two rows of equal rank where both or neither are friends fall back to their
        /// names.
        /// </summary>
        private int CompareMemberItem(Transform x, Transform y)
        {
            if (x == y)
            {
                return 0;
            }

            var member1 = x.GetComponent<ClanMemberItem>();
            var member2 = y.GetComponent<ClanMemberItem>();

            if (member1.MemberRole.GSRank != member2.MemberRole.GSRank)
            {
                return member1.MemberRole.GSRank >= member2.MemberRole.GSRank ? 1 : -1;
            }

            var foundFriends = friendListRequest.Friends.Where((contact) =>
            {
                return contact.UserId == member1.Contact.UserId || contact.UserId == member2.Contact.UserId;
            });

            // Exactly one match means only one of the pair is a friend, and that one sorts first.
            if (foundFriends.Count() == 1)
            {
                if(foundFriends.First().UserId == member1.Contact.UserId)
                {
                    return -1;
                }

                return 1;
            }

            return StringComparer.CurrentCulture.Compare(member1.Contact.Info.DisplayInfo.Name, member2.Contact.Info.DisplayInfo.Name);
        }
    }
}
