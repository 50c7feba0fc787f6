/*
 * Drives the clan info screen for one target clan. InitContent reads the clan id from the view's
 * data, fetches its proxy and subscribes to proxy updates, the join and report buttons and the
 * global CLAN_TAB_CLICKED event; proxy updates and tab clicks lead to UpdateContent redrawing the
 * current tab. Joining goes through OnJoinPressed, then either straight to SendJoinRequest for
 * auto-join clans or through a ClanJoinRequest panel that calls SendJoinRequest back.
 * DisposeContent undoes the subscriptions and releases the member list and join panel, and it
 * reads clanVH, so it has to run before clanVH is dropped.
 */
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using gs;
using gs.clan;
using gs.data;
using Kitty.Analytics;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Clans.Ops;
using Kitty.Social.Contacts;
using Kitty.UI;
using Kitty.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Social
{
    public class ClanInfoContentController : IClanContentController, IEventHandler
    {
        private ClanVH clanVH;
        /// <summary>
        /// Set in InitContent and cleared in DisposeContent; the methods that read it only work
        /// between those two calls.
        /// </summary>
        private ClanProxy targetClanProxy;
        /// <summary>
        /// Created lazily the first time the members tab is shown and reused on later visits to
        /// that tab.
        /// </summary>
        private ClanMemberList clanMemberList;
        /// <summary>
        /// Join message panel, created on the first join press for a PENDING clan and destroyed in
        /// DisposeContent.
        /// </summary>
        private ClanJoinRequest joinRequest;

        public void InitContent(ClanVH vh)
        {
            clanVH = vh;

            string clanid;
            if (!vh.Data.TryGet("clanid", out clanid))
            {
                vh.Hide();
            }

            targetClanProxy = ClientClanManager.GetClanProxy(clanid);
            targetClanProxy.OnUpdate += UpdateContent;

            clanVH.ClanContentVH.RequestToJoinPressed += OnJoinPressed;
            clanVH.ClanContentVH.ReportPressed += OnReportPressed;

            GlobalEventDispatcher.Subscribe("CLAN_TAB_CLICKED", this);
        }

        public void DisposeContent()
        {
            if(targetClanProxy != null)
            {
                // Unsubscribing keeps proxy updates from calling UpdateContent after clanVH is set
                // to null below.
                targetClanProxy.OnUpdate -= UpdateContent;
                targetClanProxy = null;
            }

            if(clanMemberList != null)
            {
                clanMemberList.Dispose();
                clanMemberList = null;
            }

            if (joinRequest != null)
            {
                joinRequest.Dispose();
                GameObject.Destroy(joinRequest.gameObject);
                joinRequest = null;
            }

            GlobalEventDispatcher.Unsubscribe("CLAN_TAB_CLICKED", this);
            clanVH.ClanContentVH.ReportPressed -= OnReportPressed;
            clanVH.ClanContentVH.RequestToJoinPressed -= OnJoinPressed;

            clanVH = null;
        }

        public void UpdateContent()
        {
            clanVH.HideAllContent();
            clanVH.SetHeaderText(targetClanProxy.Clan.displayName);

            UpdateForTab(clanVH.TabContainer.CurrentTab);
        }

        public void Update()
        {
            
        }

        public void UpdateForTab(int tabIndex)
        {
            // Without an initialized proxy there is no clan data to show, so nothing is drawn
            // until a later UpdateContent call.
            if (!targetClanProxy.Initialized)
            {
                return;
            }

            // Tab 0 shows clan info and tab 1 the member list; any other index leaves the content
            // that UpdateContent just hid still hidden.
            switch(tabIndex)
            {
                case 0:
                    clanVH.ClanContentVH.Show();
                    clanVH.ClanContentVH.SetContentState("ClanInfo");
                    clanVH.ClanContentVH.UpdateClanView(targetClanProxy);
                    break;

                case 1:

                    if (clanMemberList == null)
                    {
                        clanMemberList = new ClanMemberList();
                        // The member list is bound to the Clan object the proxy holds at this
                        // moment and keeps it until disposed.
                        clanMemberList.Init(targetClanProxy.Clan, clanVH, clanVH.LongList);
                    }

                    clanMemberList.Show();
                    break;
            }           
        }

        public void SendJoinRequest(string joinMessage)
        {
            // The id is copied before the asynchronous join so the callbacks do not depend on
            // targetClanProxy, which DisposeContent sets to null.
            var clanId = targetClanProxy.ClanId;
            clanVH.ShowLoadingPanel();

            var joinOp = new JoinClanOp(targetClanProxy.Clan, new Dictionary<string, object>() { {"joinMessage", joinMessage } });
            joinOp.OperationSucceeded += (IDictionary<string, object> obj) =>
            {
                ClientClanManager.UpdateClanProxy(clanId, null, null);

                var status = Data.Opt<string>((object)obj, "status", null);
                clanVH.Hide();
                clanVH.HideLoadingPanel();

                // A requested status means the clan must approve, so the application is tracked
                // and logged and the player gets a popup; any other status is tracked as an
                // automatic approval.
                if (status == "requested")
                {
                    AnalyticsManager.TrackEvent(new TeamMemberEventHook(clanId, "Apply"));
                    ClanDataManager.LogJoinRequest(clanId);

                    PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
                        "numButtons", 1,
                        "titleText", LocalizationUtils.Get("clan-request-sent"),
                        "bodyText", LocalizationUtils.Get("clan-request-sent"),
                        "button1Text", LocalizationUtils.Get("ok")
                    ));
                }
                else
                {                  
                    AnalyticsManager.TrackEvent(new TeamMemberEventHook(clanId, "Approve", "Auto", ServerIdentityManager.ClientIdentity));
                }
                
            };
            joinOp.OperationFailed += (APIError error) =>
            {
                clanVH.HideLoadingPanel();
                ClanContentVH.ShowClanError(error, clanVH.Hide);
                
            };
            joinOp.StartTask();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "CLAN_TAB_CLICKED")
            {
                UpdateContent();
            }
        }

        private void OnJoinPressed()
        {
            InvalidActionParams invalidAction;
            // CanJoinClan fills invalidAction when the player may not join, and that action is
            // then shown anchored at the join button.
            if(ClanDataManager.CanJoinClan(targetClanProxy.Clan, out invalidAction))
            {
                // Only AUTO and PENDING clans respond to the press; any other join permission does
                // nothing here.
                if (targetClanProxy.Clan.joinPermission == JoinPermission.AUTO)
                {
                    SendJoinRequest(string.Empty);
                }
                else if (targetClanProxy.Clan.joinPermission == JoinPermission.PENDING)
                {
                    if (joinRequest == null)
                    {
                        joinRequest = AssetManager.Instance.Instantiate<GameObject>(ClanJoinRequest.ASSET_ID).GetComponent<ClanJoinRequest>();
                        // Passing false keeps the prefab's local position and scale relative to
                        // the clan view.
                        joinRequest.transform.SetParent(clanVH.transform, false);
                        joinRequest.Init(this);
                    }

                    joinRequest.Show();
                }
            }
            else
            {
                invalidAction.UIPosition = clanVH.ClanContentVH.JoinClanButton.transform.position;
                WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidAction);
            }
        }

        private void OnReportPressed()
        {
            AnalyticsManager.TrackEvent(new TeamMemberEventHook(targetClanProxy.ClanId, "Report"));
        }
    }
}
