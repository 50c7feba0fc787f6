/*
 * Drives the clan mates tab through a ContactInfoRequest. Show clears the earlier rows, then
 * either shows the NoClan state or starts a request for every clan member except the player. When
 * the request completes, one friend entry is cloned per contact, sorted, and handed to
 * ClanMemberListVH. Each entry's visit click is forwarded to SocialVH. Clear runs on Show, Hide
 * and Dispose: it detaches and stops the request and destroys the rows.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.clan;
using Kitty.GameStates.World.UI.Social.Friends;
using Kitty.Managers;
using Kitty.Social.Contacts;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// The social hub's clan mates tab (ClanMemberListVH): fetches the info of the other members of the player's
    /// clan and lists them, highest rank first, then by name; their visit buttons visit them.
    /// </summary>
    public class ClanMemberListUC : ISocialUC
    {
        /// <summary>
        /// Localization key passed to SocialVH.ShowError when the info request fails.
        /// </summary>
        private const string MEMBERS_FETCH_FAILURE_LOC_KEY = "clan-members-fetch-failure";

        private SocialVH socialVH;
        private ClanMemberListVH memberListVH;
        private ContactInfoRequest infoRequest;
        /// <summary>
        /// The rows made for the current list; Clear unsubscribes from each one and destroys it.
        /// </summary>
        private List<FriendEntryUIController> controllers = new List<FriendEntryUIController>();

        public void Init(SocialVH vh)
        {
            socialVH = vh;
            memberListVH = vh.ClanMemberList;
        }

        public void Dispose()
        {
            Clear();
            socialVH = null;
            memberListVH = null;
        }

        public void Show()
        {
            // Show can run again while a request is pending or rows exist; clearing first prevents
            // duplicate rows and a second live request.
            Clear();
            socialVH.SetActiveContent(memberListVH.gameObject);
            memberListVH.MemberEntryTemplate.gameObject.SetActive(false);

            // A missing GS.Api is treated like having no clan, so the NoClan state is shown.
            Clan clan = GS.Api != null ? GS.Api.ClanManager.currentClan : null;
            if (clan == null)
            {
                memberListVH.UpdateView(false, 0);
                return;
            }

            string self = ServerIdentityManager.ClientIdentity;
            // Member ids are the keys of clan.players, minus the player's own id, so a clan
            // holding only the player asks for no contacts.
            List<Contact> members = clan.players.Keys.Where(id => id != self).Select(ContactsManager.GetContactById).ToList();
            infoRequest = ContactsManager.CreateGetContactInfoRequest(members, false);
            // Handlers are attached before StartTask so that a result reported during the start is
            // not missed.
            infoRequest.TaskCompleted += OnInfoRequestComplete;
            infoRequest.TaskError += OnInfoRequestError;
            infoRequest.StartTask();
        }

        public void Hide()
        {
            Clear();
        }

        public void Update()
        {
        }

        public void UpdateView()
        {
        }

        private void OnInfoRequestComplete(IAsyncTask task)
        {
            // A request that Clear has already replaced or dropped may still report; only the
            // current one is used.
            if (task != infoRequest)
            {
                return;
            }
            // The clan is read again because it may have changed since Show. With no clan every
            // rank is 0, so the order is by name alone.
            Clan clan = GS.Api.ClanManager.currentClan;
            // Ascending GSRank first, then by player name. Example: ranks 1, 3 and 1 put the two
            // rank-1 members first in name order. Members without a role get int.MaxValue and come
            // last.
            IEnumerable<Contact> members = infoRequest.Results.Keys
                .OrderBy(contact => clan == null ? 0 : RankOf(clan, contact.UserId))
                .ThenBy(contact => ContactsManager.ConstructPlayerName(contact));
            foreach (Contact contact in members)
            {
                GameObject go = Object.Instantiate(memberListVH.MemberEntryTemplate.gameObject);
                FriendEntryUIController controller = go.GetComponent<FriendEntryUIController>();
                controller.Initialize(contact);
                controller.VisitClicked += OnMemberVisitClicked;
                memberListVH.AddToList(go);
                controllers.Add(controller);
            }
            // A count of zero gives the NoClanMembers state.
            memberListVH.UpdateView(true, controllers.Count);
            memberListVH.ResetScrollView();
        }

        private void OnInfoRequestError(IAsyncTask task)
        {
            if (task != infoRequest)
            {
                return;
            }
            // On failure the error is logged and shown, and the list stays empty.
            SocialVH.logger.Error(infoRequest.ErrorResult.Message);
            socialVH.ShowError(MEMBERS_FETCH_FAILURE_LOC_KEY);
        }

        private void OnMemberVisitClicked(object sender, FriendEntryUIController.VisitClickedEventArgs e)
        {
            socialVH.OnVisitPlayerClicked(e.Contact.UserId);
        }

        private static int RankOf(Clan clan, string userId)
        {
            // A member whose role definition is not found sorts after every member with a role.
            Kitty.DataModel.Clans.ClanRoleDef role = ClanDataManager.GetClanRoleDef(clan, userId);
            return role == null ? int.MaxValue : (int)role.GSRank;
        }

        private void Clear()
        {
            if (infoRequest != null)
            {
                // Handlers are removed before StopTask, so stopping the request cannot call back
                // into this controller.
                infoRequest.TaskCompleted -= OnInfoRequestComplete;
                infoRequest.TaskError -= OnInfoRequestError;
                infoRequest.StopTask();
                infoRequest = null;
            }
            foreach (FriendEntryUIController controller in controllers)
            {
                if (controller != null)
                {
                    controller.VisitClicked -= OnMemberVisitClicked;
                    // Deactivated first because Object.Destroy only takes effect at the end of the
                    // frame; this hides the row at once.
                    controller.gameObject.SetActive(false);
                    Object.Destroy(controller.gameObject);
                }
            }
            controllers.Clear();
        }
    }
}
