/*
 * Lets a clan member pick a new rank for another member, or remove them from the clan, from a
 * panel opened with Init and closed with Hide. The member's current rank becomes a position in
 * ClanDataManager.ClanRoles, where index 0 is the leader and higher indices are lower roles.
 * Promote and Demote step that position locally, and UpdatePromotionView refreshes the labels and
 * buttons after each step. OnClose sends a single promote or demote request only if the position
 * changed. Kicking and handing over leadership go to the server at once, each after a confirmation
 * popup.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using gs;
using gs.clan;
using gs.data;
using Kitty.Analytics;
using Kitty.AsyncTasks;
using Kitty.DataModel.Clans;
using Kitty.Managers;
using Kitty.Social.Clans.Ops;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using Kitty.UI.Popup;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
	public class ClanPromoteUI : MonoBehaviour
	{
		public const string ASSET_ID = "ClanPromotionUI";
		
		[SerializeField] private ContactRenderer contactRenderer;
		[SerializeField] private TextMeshPro currentRankLabel;
		
		[SerializeField] private GameObject promoteButtonGO;
		[SerializeField] private TextMeshPro promoteButtonLabel;
		
		[SerializeField] private GameObject demoteButtonGO;
		[SerializeField] private TextMeshPro demoteButtonLabel;
		
		[SerializeField] private GameObject kickButtonGO;
		
		
		private Clan clan;
		
		/// <summary>
		/// Both index ClanRoles: startRoleIndex is the member's role when the panel opened, and
		/// currentRoleIndex is the pending choice, sent only from OnClose.
		/// </summary>
		private int startRoleIndex;
		private int currentRoleIndex;
		
		public void Init(Contact contact, Clan clan)
		{
			this.clan = clan;
			
			gameObject.SetActive(true);
			PanelManager.AddPanel(GetComponent<UIPanel>(), true);
			
			//Determine the proper starting role.
			int rankIntValue = Data.Opt<int>(((IDictionary<string, object>)clan.players)[clan.players.ContainsKey(contact.UserId) ? contact.UserId : contact.SanitizedUserId], "rank", 3);
			startRoleIndex = ClanDataManager.ClanRoles.IndexOf(ClanDataManager.GetClanRoleDef((Rank)rankIntValue));
			currentRoleIndex = startRoleIndex;
			
			//Update UI.
			contactRenderer.Contact = contact;
			contactRenderer.SetShowClanRank(false, true);
			UpdatePromotionView();
		}
		
		/// <summary>
		/// Clears clan and the rendered contact, so any callback running after this must not read
		/// them.
		/// </summary>
		public void Hide()
		{
			contactRenderer.Contact = null;
			clan = null;
			
			PanelManager.RemovePanel(GetComponent<UIPanel>());
			gameObject.SetActive(false);
		}
		
		
		private void UpdatePromotionView()
		{
			List<ClanRoleDef> clanRoles = ClanDataManager.ClanRoles;
			// Clamping keeps the index usable even if the role list changed since Init.
			currentRoleIndex = Mathf.Clamp(currentRoleIndex, 0, clanRoles.Count - 1);
			
			currentRankLabel.text = LocalizationUtils.Get(clanRoles[currentRoleIndex].DisplayId);
			
			//Leader cannot be promoted.
			if(currentRoleIndex == 0)
				promoteButtonGO.SetActive(false);
			else
			{
				promoteButtonGO.SetActive(true);
				promoteButtonLabel.text = PromoteText;
			}
			//The lowest role cannot be demoted.
			if(currentRoleIndex == clanRoles.Count - 1)
				demoteButtonGO.SetActive(false);
			else
			{
				demoteButtonGO.SetActive(true);
				demoteButtonLabel.text = DemoteText;
			}
			
			// Visibility follows the viewer's own role, not the role shown for the member.
			kickButtonGO.SetActive(ClanDataManager.GetSelfRoleDef().CanKick);
		}
		
		private string PromoteText
		{
			get
			{
				List<ClanRoleDef> clanRoles = ClanDataManager.ClanRoles;
				// A lower index is a higher role. With four roles and currentRoleIndex 2, the
				// label names role 1; at index 0 there is nothing above, so the text is empty.
				int nextIndex = currentRoleIndex - 1;
				if(nextIndex < 0) return string.Empty;
				return LocalizationUtils.Get("clan-promote-btn", new Dictionary<string, string> { { "{ROLE}", LocalizationUtils.Get(clanRoles[nextIndex].DisplayId) } });
			}
		}
		
		private string DemoteText
		{
			get
			{
				List<ClanRoleDef> clanRoles = ClanDataManager.ClanRoles;
				// With four roles and currentRoleIndex 2, the label names role 3; at the last
				// index the text is empty.
				int nextIndex = currentRoleIndex + 1;
				if(nextIndex >= clanRoles.Count) return string.Empty;
				return LocalizationUtils.Get("clan-demote-btn", new Dictionary<string, string> { { "{ROLE}", LocalizationUtils.Get(clanRoles[nextIndex].DisplayId) } });
			}
		}
		
		
		public void Dispose() { PanelManager.RemovePanel(GetComponent<UIPanel>()); }
		
		public void OnClose()
		{
			if(currentRoleIndex != startRoleIndex) //If we didn't change the role, just hide and save ourselves the server request.
			{
				string actionId;
				Rank newRank = ClanDataManager.ClanRoles[currentRoleIndex].GSRank;
				// Copied into locals because Hide below nulls clan and the contact before the
				// request finishes, while the callbacks still need these values.
				string clanId = clan.id;
				string userId = contactRenderer.Contact.UserId;
				
				GsApiTask<string, Rank> task;
				// A smaller index than at the start means a higher role, so this is a promotion.
				if(currentRoleIndex < startRoleIndex)
				{
					task = new PromoteClanOp(clan, userId, newRank);
					actionId = "Promote";
				}
				else
				{
					task = new DemoteClanOp(clan, userId, newRank);
					actionId = "Demote";
				}
				
				task.OperationSucceeded += delegate
				{
					AnalyticsManager.TrackEvent(new TeamMemberEventHook(clanId, actionId, Enum.GetName(typeof(Rank), newRank), userId));
					Hide();
				};
				task.OperationFailed += delegate(APIError obj) { Debug.LogError(obj.Message); };
				// The panel closes without waiting for the server; the success handler calls Hide
				// a second time.
				Hide();
				task.StartTask();
			}
			else
				Hide();
		}
		
		public void OnKick()
		{
			PopupManager.Queue.Push("generic", Kick, null, new PropertyContainer(new object[] {
				"numButtons", 2,
				"titleText", LocalizationUtils.Get("clan-confirm-kick-header"),
				"bodyText", LocalizationUtils.Get("clan-confirm-kick-body"),
				"button1Text", LocalizationUtils.Get("ok"),
				"button2Text", LocalizationUtils.Get("cancel")
			}));
		}
		
		private void Kick(BasePopup popup)
		{
			KickClanOp op = new KickClanOp(clan, contactRenderer.Contact.UserId);
			op.OperationSucceeded += delegate
			{
				//Update contact info.
				contactRenderer.Contact.Info.ClanId = string.Empty;
				// clan.id and the contact are read before Hide, which nulls both.
				AnalyticsManager.TrackEvent(new TeamMemberEventHook(clan.id, "Kick", null, contactRenderer.Contact.UserId));
				
				Hide();
			};
			op.OperationFailed += delegate(APIError obj) { Debug.LogError(obj.Message); };
			op.StartTask();
		}
		
		private void ShowOnConfirm(Action<BasePopup> onConfirm, string bodyText)
		{
			PopupManager.Queue.Push("generic", onConfirm, null, new PropertyContainer(new object[] {
				"numButtons", 2,
				"titleText", LocalizationUtils.Get("clan-confirm-promotion-header"),
				"bodyText", bodyText,
				"button1Text", LocalizationUtils.Get("yes"),
				"button2Text", LocalizationUtils.Get("no")
			}));
		}
		
		public void OnPromote() { ShowOnConfirm(Promote, PromoteText); }
		
		/// <summary>
		/// Only moves the pending choice; the server is told in OnClose.
		/// </summary>
		private void Promote(BasePopup a = null)
		{
			// Index 1 means the next step up is the leader slot, so the leadership-transfer prompt
			// replaces the local step and the index is left unchanged.
			if(currentRoleIndex == 1) //If leader, show additional prompt to take leadership position.
			{
				PopupManager.Queue.Push("generic", SwapLeaders, null, new PropertyContainer(new object[] {
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("clan-confirm-leader-promotion-header"),
					"bodyText", LocalizationUtils.Get("clan-confirm-leader-promotion-body"),
					"button1Text", LocalizationUtils.Get("ok"),
					"button2Text", LocalizationUtils.Get("cancel")
				}));
			}
			else
			{
				currentRoleIndex--;
				UpdatePromotionView();
			}
		}
		
		
		private void SwapLeaders(BasePopup a = null)
		{
			AsyncTaskChain chain = new AsyncTaskChain();
			// The member is raised to role 0, then the current user (ClientIdentity) drops to role
			// 1. The panel hides on success or error without going through OnClose, so no extra
			// promote or demote is sent.
			chain.AddTask(new PromoteClanOp(clan, contactRenderer.Contact.UserId, ClanDataManager.ClanRoles[0].GSRank));
			chain.AddTask(new DemoteClanOp(clan, ServerIdentityManager.ClientIdentity, ClanDataManager.ClanRoles[1].GSRank));
			chain.TaskCompleted += delegate { Hide(); };
			chain.TaskError += delegate { Hide(); };
			chain.StartTask();
		}
		
		public void OnDemote() { ShowOnConfirm(Demote, DemoteText); }
		
		private void Demote(BasePopup a = null)
		{
			// No bound check here; the demote button is hidden at the lowest role and
			// UpdatePromotionView clamps the index.
			currentRoleIndex++;
			UpdatePromotionView();
		}
	}
}
