/*
 * Drives a four-tab clan panel: the player's own clan, its member list, clan search with
 * friend-based recommendations, and incoming join requests. InitContent must run first, because it
 * stores the view holder, hooks button events, the CLAN_TAB_CLICKED event, clan-manager
 * connect/disconnect and clan-request notifications, and starts a friend-list request;
 * DisposeContent unhooks all of it. Async work (clan ops, searches, contact fetches, clan updates)
 * mostly just sets the updateView flag, so the view is rebuilt on the next Update through
 * UpdateContent and UpdateForTab. Search and request rows are pooled and reused by index, and
 * surplus rows are only disposed until DisposeContent destroys them.
 */
using System;
using System.Collections.Generic;
using Core.AssetManager;
using Core.AsyncTasks;
using Core;
using gs;
using gs.data;
using Kitty.Analytics;
using Kitty.Audio;
using Kitty.DataModel.Clans;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Clans.Ops;
using Kitty.Social.Contacts;
using Kitty.UI.Popup;
using Kitty.Utils;
using UnityEngine;
using System.Linq;
using gs.clan;
using Kitty.AsyncTasks;

namespace Kitty.Social
{
    /// <summary>
    /// Implementing IEventHandler routes CLAN_TAB_CLICKED to HandleEvent, and implementing
    /// ISocialNotificationListener routes clan-request counts to OnNotificationUpdate.
    /// </summary>
    public class ClanContentController : IClanContentController, IEventHandler, ISocialNotificationListener
    {
        gs.log.Logger logger = gs.LoggerFactory.GetLogger<ClanContentController>();

        /// <summary>
        /// Null before InitContent and after DisposeContent; late async callbacks check it so they
        /// do nothing once the panel is torn down.
        /// </summary>
        ClanVH clanVH = null;
        /// <summary>
        /// Non-null only while the player is in a clan, and most branches treat null as "no clan".
        /// It is set in InitContent or on connect, and cleared on disconnect or after a successful
        /// leave.
        /// </summary>
        private ClanProxy clanProxy;

        private CreateEditClanUI createEditUI;
        /// <summary>
        /// A second ClanVH, loaded lazily, that shows another clan's details when a search result
        /// is opened.
        /// </summary>
        private ClanVH clanInfo;

        /// <summary>
        /// Dirty flag that Update consumes, so several async completions between calls cause a
        /// single rebuild.
        /// </summary>
        private bool updateView = false;
        /// <summary>
        /// These indices are compared with TabContainer.CurrentTab and passed to SelectTab,
        /// SetTabActive and SetTabBadge.
        /// </summary>
        public const int GUILD_TAB = 0;
        public const int GUILD_MEMBER_TAB = 1;
        public const int SEARCH_TAB = 2;
        public const int GUILD_REQUEST_TAB = 3;

        /// <summary>
        /// Cooldown deadlines for the two kinds of search. DateTime.MinValue means a search may run
        /// now, and each search kind resets the other's deadline.
        /// </summary>
        private DateTime nextAllowableRecommendedSearchTime = DateTime.MinValue;
        private DateTime nextAllowableDirectSearchTime = DateTime.MinValue;
        /// <summary>
        /// Lets the direct-search cooldown block only a repeat of the same term, so a new term
        /// searches at once.
        /// </summary>
        private string lastSearchTerm;
        /// <summary>
        /// Clan ids shown in the search tab, with friends' clans first. An empty array makes the
        /// tab show the no-results label.
        /// </summary>
        private string[] searchedClans = new string[0];
        /// <summary>
        /// Paging offset for recommended searches, advanced in steps of SuggestLimitTotal.
        /// </summary>
        private int currentSuggestOffset;
        private List<ClanSearchItem> clanSearchItems = new List<ClanSearchItem>();

        /// <summary>
        /// Its Friends stay null until the request completes. Search rendering and recommendations
        /// both read them.
        /// </summary>
        private Contacts.PopulatedFriendListRequest friendListRequest;
        /// <summary>
        /// The request tab lists join requests only once this exists, so FetchJoinRequestContacts
        /// must have run for the current pending set.
        /// </summary>
        private Contacts.ContactInfoRequest joinRequestContactRequest;
        /// <summary>
        /// Contacts asked for in the last fetch. OnFetchJoinRequestComplete declines those without
        /// info and then clears this list so it is not processed twice.
        /// </summary>
        private List<Contact> requestedContacts;
        private List<ClanRequestItem> clanRequestItems = new List<ClanRequestItem>();

        /// <summary>
        /// Built the first time the member tab is shown with a clan, and dropped on disconnect so a
        /// new clan gets a fresh list.
        /// </summary>
        private ClanMemberList clanMemberList;

        public void InitContent(ClanVH vh)
        {
            clanVH = vh;
            clanVH.ClanContentVH.FindClanPressed += OnFindClanPressed;
            clanVH.ClanContentVH.CreateClanPressed += OnCreateEditPressed;
            clanVH.ClanContentVH.EditPressed += OnCreateEditPressed;
            clanVH.ClanContentVH.SearchPressed += OnSearchPressed;
            clanVH.ClanContentVH.ClearPressed += OnClearPressed;
            clanVH.ClanContentVH.LeavePressed += OnLeavePressed;
            clanVH.ClanContentVH.ViewMembersPressed += OnViewMembersPressed;
            clanVH.ClanContentVH.GetMorePressed += OnGetMorePressed;
            // OnSearchPressed treats a term equal to this placeholder as empty.
            clanVH.ClanContentVH.SearchTermLabel.DefaultText = LocalizationUtils.Get("enter-search-term");

            GlobalEventDispatcher.Subscribe("CLAN_TAB_CLICKED", this);
            GS.Api.ClanManager.OnConnect += ClanManagerOnConnect;
            GS.Api.ClanManager.OnDisconnect += ClanManagerOnDisconnect;
            // Picks up a clan the player already belongs to; otherwise clanProxy stays null until
            // ClanManagerOnConnect.
            if (GS.Api.ClanManager.currentClan != null)
            {
                clanProxy = ClientClanManager.ClientClanProxy();
                clanProxy.OnUpdate += OnClanChanged;
            }

            SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanRequest, this, true);

            friendListRequest = ContactsManager.CreateGetPopulateFriendListRequest(true);
            // The request can finish after DisposeContent, hence the clanVH check before
            // re-rendering with friend data.
            friendListRequest.TaskCompleted += (IAsyncTask _) =>
            {
                if (clanVH != null)
                {
                    UpdateContent();
                }
            };
            friendListRequest.StartTask();
        }

        /// <summary>
        /// Reverses InitContent and also destroys pooled rows and child UIs. It dereferences
        /// clanVH, so it needs a prior InitContent.
        /// </summary>
        public void DisposeContent()
        {
            clanVH.ClanContentVH.ReturnSearchListButton();
            searchedClans = null;
            // Only here are pooled rows destroyed; elsewhere surplus rows are merely disposed so
            // they can be reused.
            for (int i=0;i< clanSearchItems.Count; ++i)
            {
                clanSearchItems[i].Dispose();
                UnityEngine.Object.Destroy(clanSearchItems[i].gameObject);
            }
            clanSearchItems.Clear();
            for(int i=0;i<clanRequestItems.Count; ++i)
            {
                clanRequestItems[i].Dispose();
                UnityEngine.Object.Destroy(clanRequestItems[i].gameObject);
            }
            clanRequestItems.Clear();
            
            clanVH.ClanContentVH.GetMorePressed -= OnGetMorePressed;
            clanVH.ClanContentVH.ViewMembersPressed -= OnViewMembersPressed;
            clanVH.ClanContentVH.LeavePressed -= OnLeavePressed;
            clanVH.ClanContentVH.ClearPressed -= OnClearPressed;
            clanVH.ClanContentVH.SearchPressed -= OnSearchPressed;
            clanVH.ClanContentVH.EditPressed -= OnCreateEditPressed;
            clanVH.ClanContentVH.CreateClanPressed -= OnCreateEditPressed;
            clanVH.ClanContentVH.FindClanPressed -= OnFindClanPressed;

            GlobalEventDispatcher.Unsubscribe("CLAN_TAB_CLICKED", this);

            GS.Api.ClanManager.OnConnect -= ClanManagerOnConnect;
            GS.Api.ClanManager.OnDisconnect -= ClanManagerOnDisconnect;

            if (clanMemberList != null)
            {
                clanMemberList.Dispose();
                clanMemberList = null;
            }
            
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= OnClanChanged;
            }

            SocialNotificationCenter.Instance.Deregister(SocialNotificationType.ClanRequest, this);

            if (clanInfo != null)
            {
                clanInfo.Dispose();
                clanInfo = null;
            }

            // Unity's bool conversion on the component is also false for an already destroyed
            // object, so a popup destroyed elsewhere is skipped.
            if (createEditUI)
            {
                createEditUI.Dispose();
                UnityEngine.GameObject.Destroy(createEditUI.gameObject);
                createEditUI = null;
            }

            requestedContacts = null;
            // Unhooks the completion handler before stopping, so a late completion cannot run
            // OnFetchJoinRequestComplete against torn-down state.
            if(joinRequestContactRequest != null)
            {
                joinRequestContactRequest.TaskCompleted -= OnFetchJoinRequestComplete;
                joinRequestContactRequest.StopTask();
                joinRequestContactRequest = null;
            }

            clanVH = null;
        }

        /// <summary>
        /// Clears all content, then rebuilds the current tab. The member list is hidden, and
        /// request rows are disposed but kept pooled, when their tab is not the current one.
        /// </summary>
        public void UpdateContent()
        {
            clanVH.HideAllContent();
            clanVH.ClanContentVH.Show();

            if (clanVH.TabContainer.CurrentTab != GUILD_MEMBER_TAB && clanMemberList != null)
            {
                clanMemberList.Hide();
            }

            if (clanVH.TabContainer.CurrentTab != GUILD_REQUEST_TAB)
            {
                foreach (ClanRequestItem item in clanRequestItems)
                {
                    item.Dispose();
                }
            }

            UpdateForTab(clanVH.TabContainer.CurrentTab);
        }

        /// <summary>
        /// Applies the dirty flag set by async callbacks; nothing is redrawn here unless something
        /// changed.
        /// </summary>
        public void Update()
        {
            if(updateView)
            {
                UpdateContent();
                updateView = false;
            }
        }

        /// <summary>
        /// Each case may choose a content state string, which is applied once at the end; the
        /// member tab leaves it null, so the state is not changed there.
        /// </summary>
        public void UpdateForTab(int tabIndex)
        {
            string state = null;
            switch (tabIndex)
            {
                case GUILD_TAB:
                    if (clanProxy == null)
                    {
                        state = "NoClan";
                        clanVH.ClanContentVH.UpdateForNoClan();
                    }
                    else
                    {
                        clanVH.ClanContentVH.SetContentState("MyClan");
                        UpdateClanInfo();
                    }
                    break;
                case GUILD_MEMBER_TAB:
                    // The member tab clears other content before showing either the join prompt
                    // (no clan) or the member list.
                    clanVH.HideAllContent();
                    if (clanProxy == null)
                    {
                        clanVH.SetJoinClanActive(true);
                    }
                    else
                    {
                        if (clanMemberList == null)
                        {
                            clanMemberList = new ClanMemberList();
                            clanMemberList.Init(clanProxy.Clan, clanVH, clanVH.LongList);
                        }

                        clanMemberList.Show();
                    }
                    break;
                case SEARCH_TAB:
                    state = "FindClan";
                    bool hasSearchedClans = searchedClans.Length != 0;
                    clanVH.SetShortListActive(hasSearchedClans);
                    clanVH.ClanContentVH.NoResultsLabelGO.SetActive(!hasSearchedClans);
                    // Reuses pooled rows by index. For example, with 3 pooled rows and 5 results,
                    // rows 0 to 2 are re-initialised and 2 new rows are created; with 2 results,
                    // row 2 is disposed by the loop below.
                    for(int i=0;i<searchedClans.Length;++i)
                    {
                        ClanSearchItem searchItem;
                        if (i < clanSearchItems.Count)
                        {
                            searchItem = clanSearchItems[i];
                        }
                        else
                        {
                            searchItem = AssetManager.Instance.Instantiate<GameObject>("ClanSearchItem").GetComponent<ClanSearchItem>();
                            clanVH.AddToList(searchItem.transform, clanVH.ShortList, false);
                            clanSearchItems.Add(searchItem);
                        }

                        // Friends can still be null while the friend request runs, so an empty
                        // array stands in. OpenClanInfo is the row's click callback.
                        searchItem.Init(searchedClans[i], friendListRequest.Friends ?? new Contact[0], OpenClanInfo);
                    }
                    for(int i=searchedClans.Length;i<clanSearchItems.Count;++i)
                    {
                        clanSearchItems[i].Dispose();
                    }
                    GameObject more = clanVH.ClanContentVH.SearchListButtonParent.gameObject;
                    // The "more" button exists only in recommended mode and is moved to the end of
                    // the list. It shows only when the last page was full: with SuggestLimitTotal
                    // 10, 10 results show it and 7 hide it.
                    if (clanVH.ClanContentVH.RecommenedGuildLabelGO.activeSelf)
                    {
                        more.transform.SetAsLastSibling();
                        more.SetActive(searchedClans.Length == ClanDataManager.ClanSettings.SuggestLimitTotal);
                    }
                    else
                    {
                        more.SetActive(false);
                    }
                    clanVH.RepositionList(clanVH.ShortList);
                    break;
                case GUILD_REQUEST_TAB:
                    Clan clan = clanProxy.Clan;
                    // Rows are drawn only when the clan has pending requests and a contact fetch
                    // exists; otherwise the tab falls back to the NoClanRequest state.
                    if (clan != null && clan.pending.Count > 0 && null != joinRequestContactRequest)
                    {
                        state = "ClanRequest";
                        clanVH.SetLongListActive(true);

                        // Rows render one depth above the panel holding the long list.
                        int depth = clanVH.LongList.GetComponentInParent<UIPanel>().depth + 1;

                        int numRequests = 0;
                        // Contacts whose info did not load are skipped. OnFetchJoinRequestComplete
                        // declines them separately.
                        foreach (Contact contact in joinRequestContactRequest.Results.Keys)
                        {
                            if (contact.Info == null)
                            {
                                continue;
                            }
                            
                            ClanRequestItem requestInfo;
                            if(numRequests < clanRequestItems.Count)
                            {
                                requestInfo = clanRequestItems[numRequests];
                            }
                            else
                            {
                                requestInfo = AssetManager.Instance.Instantiate<GameObject>("ClanRequestItem").GetComponent<ClanRequestItem>();
                                clanVH.AddToList(requestInfo.transform, clanVH.LongList, false);
                                clanRequestItems.Add(requestInfo);
                            }
                            
                            requestInfo.Init(this, contact, depth);
                            ++numRequests;
                        }

                        for(int i=numRequests; i<clanRequestItems.Count; ++i)
                        {
                            clanRequestItems[i].Dispose();
                        }

                        // Every result may be skipped for missing info; with no visible rows the
                        // tab shows NoClanRequest and hides the list.
                        if (numRequests == 0)
                        {
                            state = "NoClanRequest";
                            clanVH.SetLongListActive(false);
                        }
                        // The flag passed is whether the content state is about to change,
                        // compared before SetContentState runs below.
                        clanVH.RepositionList(clanVH.LongList, state != clanVH.ClanContentVH.GetContentState());
                    }
                    else
                    {
                        state = "NoClanRequest";
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(state))
            {
                clanVH.ClanContentVH.SetContentState(state);
            }
        }

        /// <summary>
        /// Default success handler: only marks the view dirty, and the next Update redraws.
        /// </summary>
        private void ClanOpSucceeded(IDictionary<string, object> obj)
        {
            updateView = true;
        }

        private void ClanOpFailed(APIError error)
        {
            logger.Error(error.Message);
            ClanContentVH.ShowClanError(error, null);
        }

        /// <summary>
        /// Both default handlers are attached unless the caller opts out. Accept and decline pass
        /// false for success only, so on failure both their own handler and ClanOpFailed run.
        /// </summary>
        private void StartClanOp(AsyncOpTask op, bool assignSucceeded = true, bool assignFailed = true)
        {
            if (assignSucceeded)
            {
                op.OperationSucceeded += ClanOpSucceeded;
            }

            if (assignFailed)
            {
                op.OperationFailed += ClanOpFailed;
            }

            op.StartTask();
        }

        /// <summary>
        /// Used as the confirmation popup's callback from OnLeavePressed. It bails out with an
        /// error log if the panel is already disposed.
        /// </summary>
        private void LeaveClan(BasePopup basePopup = null)
        {
            if(clanVH == null)
            {
                logger.Error("ClanVH was null when trying to LeaveClan!");
                return;
            }

            // The id is read before clanProxy is nulled below, because the analytics event needs
            // it.
            string leftClanId = clanProxy.ClanId;
            LeaveClanOp op = new LeaveClanOp(clanProxy.Clan);
            clanVH.ShowLoadingPanel();
            op.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                clanVH.HideLoadingPanel();
                // The player's own contact entry now carries a stale clan, so its cache is
                // dropped.
                ContactsManager.InvalidateContactCache(ServerIdentityManager.ClientIdentity);

                //Clear CompetitionData once we've left a clan.
                CompetitionDataManager.Instance.ClearState();
                CompetitionDataManager.Instance.Dispose();
                
                //Clear all clan chat messages once we've left a clan.
                KittyChatManager.Instance.ClearAllMessages();
                
                AnalyticsManager.TrackEvent(new TeamMemberEventHook(leftClanId, "Leave"));
                // With the proxy gone, the refresh triggered by ClanOpSucceeded renders the
                // no-clan state.
                clanProxy = null;
                GlobalEventDispatcher.DispatchEvent("PLAYER_LEFT_CLAN");
            };
            op.OperationFailed += (APIError obj) =>
            {
                clanVH.HideLoadingPanel();
            };

            StartClanOp(op);
        }

        /// <summary>
        /// Called by a request row, which receives this controller in Init. An AlreadyInClanError
        /// turns into a decline so the request is cleared; any other failure still recycles the
        /// row.
        /// </summary>
        public void AcceptJoinRequest(ClanRequestItem clanRequestItem)
        {
            AcceptClanOp op = new AcceptClanOp(clanProxy.Clan, clanRequestItem.PlayerId, new Dictionary<string, object>());
            op.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                AnalyticsManager.TrackEvent(
                    new TeamMemberEventHook(
                        this.clanProxy.ClanId,
                        "Approve",
                        "Manual",
                        clanRequestItem.PlayerId
                ));
                OnRequestHandleSuccess(clanRequestItem);
            };
            op.OperationFailed += (APIError obj) =>
            {
                if (obj is AlreadyInClanError)
                {
                    DeclineJoinRequest(clanRequestItem);
                }
                else
                {
                    OnRequestHandleSuccess(clanRequestItem);
                }
            };
            StartClanOp(op, false);
        }

        /// <summary>
        /// The row is recycled whether the decline succeeds or fails, so a handled request never
        /// stays on screen.
        /// </summary>
        public void DeclineJoinRequest(ClanRequestItem clanRequestItem)
        {
            DeclineClanOp op = new DeclineClanOp(clanProxy.Clan, clanRequestItem.PlayerId);
            op.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                AnalyticsManager.TrackEvent(new TeamMemberEventHook(this.clanProxy.ClanId, "Deny", null, clanRequestItem.PlayerId));
                OnRequestHandleSuccess(clanRequestItem);
            };
            op.OperationFailed += (APIError obj) =>
            {
                OnRequestHandleSuccess(clanRequestItem);
            };
            StartClanOp(op, false);
        }

        /// <summary>
        /// Moves the handled row to the end of both the pool and the sibling order after disposing
        /// it. For example, handling A in [A,B,C] gives [B,C,A], and the remaining visible rows
        /// keep their order.
        /// </summary>
        private void OnRequestHandleSuccess(ClanRequestItem itemToRecycle)
        {
            clanRequestItems.Remove(itemToRecycle);
            itemToRecycle.Dispose();
            itemToRecycle.transform.SetAsLastSibling();
            clanRequestItems.Add(itemToRecycle);
            clanVH.RepositionList(clanVH.LongList, false);
        }

        /// <summary>
        /// Friends' clan ids take part of the page. With limit 10 and 3 friend clans, the server is
        /// asked for 7, and the results are the 3 friend ids followed by the found ids.
        /// </summary>
        private void StartSearchOp(IList<object> searchParams, int limit, int offset = 0, List<string> friendClanIds = null)
        {
            if (friendClanIds != null)
            {
                limit -= friendClanIds.Count;
            }

            SearchClanOp searchOp = new SearchClanOp(searchParams, limit, offset);
            searchOp.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                if (friendClanIds != null)
                {
                    searchedClans = friendClanIds.Concat(searchOp.FoundClanIds).ToArray();
                }
                else
                {
                    searchedClans = searchOp.FoundClanIds.ToArray();
                }
                // Rendering is deferred to Update rather than done inside the op callback.
                updateView = true;
            };
            searchOp.OperationFailed += ClanOpFailed;
            searchOp.StartTask();
        }

        /// <summary>
        /// Cancels any earlier fetch, then loads contacts for the newest pending requests, capped
        /// by the global max-club-join-requests setting (default 50).
        /// </summary>
        private void FetchJoinRequestContacts()
        {
            if (joinRequestContactRequest != null)
            {
                joinRequestContactRequest.TaskCompleted -= OnFetchJoinRequestComplete;
                joinRequestContactRequest.StopTask();
            }

            var pendingClanInfos = clanProxy.Clan.pending.ToList();
            pendingClanInfos.Sort((KeyValuePair<string, object> a, KeyValuePair<string, object> b) =>
            {
                // A request without requestedAt counts as 0, so it sorts as the oldest.
                long aRequestedAt = Data.Opt<long>(a.Value, "requestedAt", 0L);
                long bRequestedAt = Data.Opt<long>(b.Value, "requestedAt", 0L);

                // Descending order: a at 200 and b at 100 gives -1, so the newer request comes
                // first.
                return aRequestedAt > bRequestedAt ? -1 : bRequestedAt == aRequestedAt ? 0 : 1;
            });

            requestedContacts = pendingClanInfos
                .Take(GlobalsManager.Opt<int>("max-club-join-requests", 50))
                .Select(x => ContactsManager.GetContactById(x.Key))
                .ToList();
            joinRequestContactRequest = ContactsManager.CreateGetContactInfoRequest(requestedContacts);
            joinRequestContactRequest.TaskCompleted += OnFetchJoinRequestComplete;
            joinRequestContactRequest.StartTask();
        }

        /// <summary>
        /// Declines, without handlers, every requested contact that came back without info, then
        /// marks the view dirty so the request tab redraws.
        /// </summary>
        private void OnFetchJoinRequestComplete(IAsyncTask task)
        {
            if(requestedContacts != null)
            {
                Dictionary<Contact, ContactInfo> foundPendingContactsInfo = joinRequestContactRequest.Results;
                foreach (Contact contact in requestedContacts)
                {
                    if (foundPendingContactsInfo.ContainsKey(contact) && contact.Info != null)
                    {
                        continue;
                    }

                    //If we've failed to find a contactInfo for this contact, then this contact isn't valid anymore, and we should decline.
                    DeclineClanOp op = new DeclineClanOp(clanProxy.Clan, contact.SanitizedUserId);
                    op.StartTask();
                }
                requestedContacts = null;
            }
            updateView = true;
        }

        /// <summary>
        /// Opening the search tab restarts recommendations at offset 0. Opening the request tab
        /// with pending requests refetches their contacts. The view is then redrawn at once rather
        /// than through the dirty flag.
        /// </summary>
        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "CLAN_TAB_CLICKED")
            {
                if (clanVH.TabContainer.CurrentTab == SEARCH_TAB)
                {
                    currentSuggestOffset = 0;
                    SearchForRecommended();
                }
                else if (clanVH.TabContainer.CurrentTab == GUILD_REQUEST_TAB && clanProxy != null && clanProxy.Clan != null && clanProxy.Clan.pending.Count > 0)
                {
                    FetchJoinRequestContacts();
                }
                UpdateContent();
            }
        }

        /// <summary>
        /// The request tab is hidden when the count is 0 and otherwise badged with the count.
        /// </summary>
        public void OnNotificationUpdate(SocialNotificationType type, int value)
        {
            if (type == SocialNotificationType.ClanRequest)
            {
                clanVH.TabContainer.SetTabActive(GUILD_REQUEST_TAB, value > 0);
                clanVH.TabContainer.SetTabBadge(GUILD_REQUEST_TAB, value);
            }
        }

        /// <summary>
        /// A clan update clears both search cooldowns so the next search is not blocked.
        /// </summary>
        private void OnClanChanged()
        {
            updateView = true;
            nextAllowableRecommendedSearchTime = DateTime.MinValue;
            nextAllowableDirectSearchTime = DateTime.MinValue;
        }

        /// <summary>
        /// Drops the member list and proxy, then either switches to the clan tab or, if it is
        /// already selected, marks the view dirty to redraw it.
        /// </summary>
        private void ClanManagerOnDisconnect(object sender, ClanManagerEventArgs e)
        {
            if (clanMemberList != null)
            {
                clanMemberList.Dispose();
                clanMemberList = null;
            }
            
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= OnClanChanged;
            }
            clanProxy = null;
            
            if (clanVH.TabContainer.CurrentTab != GUILD_TAB)
            {
                clanVH.TabContainer.SelectTab(GUILD_TAB, true);
            }
            else
            {
                updateView = true;
            }
        }

        /// <summary>
        /// The proxy is looked up by the current clan's id and the clan is cached. The same tab
        /// handling as on disconnect then follows.
        /// </summary>
        private void ClanManagerOnConnect(object sender, ClanManagerEventArgs e)
        {
            clanProxy = ClientClanManager.GetClanProxy(GS.Api.ClanManager.currentClan.id);
            ClientClanManager.CacheClan(GS.Api.ClanManager.currentClan);
            clanProxy.OnUpdate += OnClanChanged;

            if (clanVH.TabContainer.CurrentTab != GUILD_TAB)
            {
                clanVH.TabContainer.SelectTab(GUILD_TAB, true);
            }
            else
            {
                updateView = true;
            }
        }
        
        private void OnFindClanPressed()
        {
            clanVH.TabContainer.SelectTab(SEARCH_TAB, true);
        }

        /// <summary>
        /// The same popup opens in Edit mode for a member and in Create mode otherwise.
        /// </summary>
        private void OnCreateEditPressed()
        {
            OpenCreateEditUI(clanProxy != null ? "Edit" : "Create");
        }

        /// <summary>
        /// Ignores an empty term or the placeholder text. Repeating the same term inside the
        /// cooldown does nothing, while a new term searches at once. Hiding the recommended label
        /// switches UpdateForTab out of recommended mode, which hides the "more" button.
        /// </summary>
        private void OnSearchPressed()
        {
            if (!string.IsNullOrEmpty(clanVH.ClanContentVH.CurrentSearchTerm) && clanVH.ClanContentVH.CurrentSearchTerm != clanVH.ClanContentVH.SearchTermLabel.DefaultText)
            {
                if (ServerTimestampManager.Now < nextAllowableDirectSearchTime && clanVH.ClanContentVH.CurrentSearchTerm == lastSearchTerm)
                {
                    return;
                }

                lastSearchTerm = clanVH.ClanContentVH.CurrentSearchTerm;

                nextAllowableDirectSearchTime = ServerTimestampManager.Now + ClanDataManager.ClanSettings.SearchCooldownDelay;
                nextAllowableRecommendedSearchTime = DateTime.MinValue;

                clanVH.ClanContentVH.RecommenedGuildLabelGO.SetActive(false);

                string clanId = clanProxy == null ? null : clanProxy.ClanId;
                StartSearchOp(SearchClanOp.CreateSearchFilters(clanVH.ClanContentVH.CurrentSearchTerm, clanId), ClanDataManager.ClanSettings.SearchLimit);
            }
        }
        
        private void OnClearPressed()
        {
            currentSuggestOffset = 0;
            SearchForRecommended();
        }
        
        /// <summary>
        /// When others remain in the clan, a plain member may not leave a clan with no member of
        /// Leader rank, and gets floating text instead. A player alone in the clan skips the check.
        /// Anyone else gets a confirmation popup.
        /// </summary>
        private void OnLeavePressed()
        {
            if (clanProxy.Clan.players.Count > 1)
            {
                ClanRoleDef roleDef = ClanDataManager.GetSelfRoleDef();
                bool containsLeader = false;

                foreach (string memberId in clanProxy.Clan.players.Keys)
                {
                    ClanRoleDef playerRoleDef = ClanDataManager.GetClanRoleDef(clanProxy.Clan, memberId);
                    if (playerRoleDef.GSRank == Rank.Leader)
                    {
                        containsLeader = true;
                        break;
                    }
                }

                if (roleDef.GSRank == Rank.Member && !containsLeader)
                {
                    InvalidActionParams invalidationParams = new InvalidActionParams()
                    {
                        Type = InvalidActionType.LeaveClan,
                        FloatingText = LocalizationUtils.Get("clan-cant-leave-floater"),
                        UIPosition = clanVH.ClanContentVH.LeaveClanButton.transform.position
                    };
                    WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidationParams);
                    return;
                }
            }

            // LeaveClan is the popup's callback.
            PopupManager.Queue.Push("generic", LeaveClan, null, new PropertyContainer(
                            "numButtons", 2,
                            "titleText", LocalizationUtils.Get("clan-leave-confirmation-header"),
                            "bodyText", LocalizationUtils.Get("clan-leave-confirmation-body"),
                            "button1Text", LocalizationUtils.Get("cta-yes"),
                            "button2Text", LocalizationUtils.Get("cta-no")));
        }
        
        private void OnViewMembersPressed()
        {
            clanVH.TabContainer.SelectTab(GUILD_MEMBER_TAB, true);
        }
        
        /// <summary>
        /// In recommended mode this pages forward (with SuggestLimitTotal 10, offsets go 0, 10,
        /// 20); after a direct search it restarts recommendations from 0.
        /// </summary>
        private void OnGetMorePressed()
        {
            if (clanVH.ClanContentVH.RecommenedGuildLabelGO.activeSelf)
            {
                currentSuggestOffset += ClanDataManager.ClanSettings.SuggestLimitTotal;
            }
            else
            {
                currentSuggestOffset = 0;
            }
            SearchForRecommended();
        }

        /// <summary>
        /// Switches to recommended mode: shows the label, clears the term and keeps the "more"
        /// button inside the short list. If friends are not loaded yet, it adds a completion
        /// handler that retries and returns. The recommended cooldown then limits how often this
        /// runs.
        /// </summary>
        private void SearchForRecommended()
        {
            if(!clanVH.ClanContentVH.RecommenedGuildLabelGO.activeSelf)
            {
                clanVH.ClanContentVH.RecommenedGuildLabelGO.SetActive(true);
            }
            clanVH.ClanContentVH.SearchTermLabel.ResetTextField();

            if(clanVH.ClanContentVH.SearchListButtonParent.transform.parent != clanVH.ShortList.transform)
            {
                clanVH.ClanContentVH.ReparentSearchListButton(clanVH.ShortList.transform);
            }

            if (friendListRequest.Friends == null)
            {
                friendListRequest.TaskCompleted += (IAsyncTask obj) =>
                {
                    if (clanVH != null)
                    {
                        SearchForRecommended();
                    }
                };
                return;
            }

            if (ServerTimestampManager.Now < nextAllowableRecommendedSearchTime)
            {
                return;
            }

            nextAllowableRecommendedSearchTime = ServerTimestampManager.Now + ClanDataManager.ClanSettings.SearchCooldownDelay;
            nextAllowableDirectSearchTime = DateTime.MinValue;
            
            List<string> refinedSearchList = new List<string>();
            IEnumerable<string> friendIds = friendListRequest.Friends.Select(contact => contact.UserId);
            // Only the first page prepends friends' clans, ranked by how many friends belong to
            // each. For example, friends in clans X, X and Y give [X, Y], capped at
            // SuggestLimitTotal.
            if (currentSuggestOffset == 0)
            {
                string[] recommendedClans = friendListRequest.Friends
                .Select(contact => contact.Info.ClanId)
                .Where(clanId => !string.IsNullOrEmpty(clanId))
                .GroupBy(id => id)
                .OrderByDescending(Enumerable.Count)
                .Select(Enumerable.First)
                .Take(ClanDataManager.ClanSettings.SuggestLimitTotal)
                .ToArray();

                // currentSuggestOffset is 0 inside this branch, so every recommended id is copied.
                for (int i = currentSuggestOffset; i < recommendedClans.Length; ++i)
                {
                    refinedSearchList.Add(recommendedClans[i]);
                }
            }

            string clanId = clanProxy == null ? null : clanProxy.ClanId;
            // Friends' user ids go into the recommended filters, and the current clan id (null
            // without a clan) goes in alongside them.
            StartSearchOp(SearchClanOp.CreateRecommendedFilters(clanId, friendIds), ClanDataManager.ClanSettings.SuggestLimitTotal, currentSuggestOffset, refinedSearchList);
        }

        public void OnVisitPressed(string userId)
        {
            clanVH.OnVisitPlayerClicked(userId);
        }

        private void UpdateClanInfo()
        {
            clanVH.ClanContentVH.UpdateClanView(clanProxy);
        }

        /// <summary>
        /// The popup is parented to the panel, and CloseCreateEditPopup is its close callback.
        /// </summary>
        private void OpenCreateEditUI(string state)
        {
            createEditUI = AssetManager.Instance.Instantiate<GameObject>("CreateEditClanUI").GetComponent<CreateEditClanUI>();
            createEditUI.transform.SetParent(clanVH.transform, false);

            createEditUI.Init(state, CloseCreateEditPopup);
        }

        /// <summary>
        /// Destroys the popup and marks the view dirty so edits or a new clan show on the next
        /// Update.
        /// </summary>
        private void CloseCreateEditPopup()
        {
            if (createEditUI)
            {
                createEditUI.Dispose();
                UnityEngine.GameObject.Destroy(createEditUI.gameObject);
                createEditUI = null;
            }

            updateView = true;
        }
        
        /// <summary>
        /// Tab-click handling is paused while another clan's info is shown and resumed in
        /// OnClanInfoClosed. The info view is loaded lazily under the panel's parent, and nothing
        /// is shown if loading fails.
        /// </summary>
        private void OpenClanInfo(string clanId)
        {
            GlobalEventDispatcher.Unsubscribe("CLAN_TAB_CLICKED", this);

            PropertyContainer data = new PropertyContainer();
            data.Add("clanid", clanId);

            if (clanInfo == null)
            {
                clanInfo = WorldUI.Instance.TryLoadClanVH(clanVH.transform.parent);
            }

            if (clanInfo != null)
            {
                clanInfo.Show(ClanVH.ClanVHStates.ClanInfo, 0, data, OnClanInfoClosed, clanVH.OnVisit);
            }
        }

        /// <summary>
        /// Destroys the info view, reactivates the panel's GameObject and resubscribes to tab
        /// clicks.
        /// </summary>
        private void OnClanInfoClosed()
        {
            clanInfo.Dispose();
            UnityEngine.Object.Destroy(clanInfo.gameObject);
            clanInfo = null;
            clanVH.gameObject.SetActive(true);
            GlobalEventDispatcher.Subscribe("CLAN_TAB_CLICKED", this);
        }
    }
}
