/*
 * Runs the social hub menu, which has four tabs: friends, clan mates, help and inbox. Each tab
 * index maps to one ISocialUC in uiControllers. A SOCIAL_TAB_CLICKED event hides the current
 * controller and shows the one for the selected tab, which Update then ticks each frame while
 * enabled. Show applies the feature gates to the tabs, subscribes to tab clicks, inbox
 * notifications and the back button, and hides the world HUD; Hide undoes each of these. Visit
 * requests from the lists go to the callback passed to Show.
 */
using gs.data;
using Kitty.DataModel.Social;
using Kitty.Managers;
using Kitty.UI;
using System;

namespace Kitty.Social
{
	public class SocialVH : global::Kitty.UI.BaseMenu, global::Core.IEventHandler, ISocialNotificationListener
	{
		public const string ASSET_ID = "SocialHubContainerSmall";

		[global::UnityEngine.Header("Social")]
		[global::UnityEngine.SerializeField]
		private SocialHubTabContainer tabContainer;

		[global::UnityEngine.SerializeField]
		private FriendsListVH friendsList;

		[global::UnityEngine.SerializeField]
		private ClanMemberListVH clanMemberList;

		[global::UnityEngine.SerializeField]
		private HelpListVH helpList;

		[global::UnityEngine.SerializeField]
		private InboxVH inbox;

		[global::UnityEngine.SerializeField]
		private global::Kitty.Social.FacebookInsert facebookInset;

		private bool inviteInProgress;

		public SocialHubTabContainer TabContainer
		{
			get
			{
				return tabContainer;
			}
		}

		public FriendsListVH FriendsList
		{
			get
			{
				return friendsList;
			}
		}

		public ClanMemberListVH ClanMemberList
		{
			get
			{
				return clanMemberList;
			}
		}

		public HelpListVH HelpList
		{
			get
			{
				return helpList;
			}
		}

		public InboxVH Inbox
		{
			get
			{
				return inbox;
			}
		}

		public ISocialUC CurrentUIController
		{
		    get
		    {
		        return currentUIController;
		    }
		}

		private global::Kitty.GameStates.World.WorldUI.VisitPlayer onVisit;

		private ISocialUC currentUIController;

		/// <summary>
		/// Order must match the tab constants below: index 0 friends, 1 clan mates, 2 help, 3
		/// inbox.
		/// </summary>
		public ISocialUC[] uiControllers = new ISocialUC[4]
		{
			new global::Kitty.Social.FriendsListUC(),
			new global::Kitty.Social.ClanMemberListUC(),
			new global::Kitty.Social.HelpListUC(),
			new global::Kitty.Social.InboxListUC()
		};

		public const int FRIENDS_TAB = 0;

		public const int CLAN_MATES_TAB = 1;

		public const int HELP_TAB = 2;

		public const int INBOX_TAB = 3;

		public static new gs.log.Logger logger = gs.LoggerFactory.GetLogger<SocialVH>();

		public override void Init(Action onClosedCallback)
		{
			base.Init(onClosedCallback);
			// Starts hidden with every content panel inactive, since SetActiveContent(null)
			// matches no panel.
			Hide(true);
			SetActiveContent(null);

			foreach (ISocialUC socialUC in uiControllers)
			{
				if (socialUC != null)
				{
					socialUC.Init(this);
				}
			}
		}

		public override void Dispose()
		{
			Hide(true);
			base.Dispose();

			foreach (ISocialUC socialUC in uiControllers)
			{
				if (socialUC != null)
				{
					socialUC.Dispose();
				}
			}
		}

		public void Show(global::Kitty.GameStates.World.WorldUI.VisitPlayer onVisit, int targetTab = -1)
		{
			this.onVisit = onVisit;
			// -1 keeps whichever tab the container already has selected.
			if (targetTab != -1)
			{
				TabContainer.SelectTab(targetTab);
			}
			Show();
		}

		public override void Show()
		{
			base.Show();
			global::Core.GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this, true);
			bool enabled = SocialGate.FriendFeatureEnabled;
			bool enabled2 = SocialGate.ClanFeatureUIUnlocked;
			bool enabled3 = SocialGate.HelpingFeatureEnabled;
			tabContainer.SetTabActive(0, enabled);
			tabContainer.SetTabActive(1, enabled2);
			tabContainer.SetTabActive(2, enabled3);
			// CurrentTab is read after the gates are applied, so it only reports a selected tab
			// that is still active.
			int num = tabContainer.CurrentTab;
			// Falls back from a disabled tab: clan goes to friends, and friends goes to inbox,
			// which is not gated here. For example, both disabled with tab 1 selected gives 1,
			// then 0, then 3.
			if (!enabled2 && num == 1)
			{
				num = 0;
			}
			if (!enabled && num == 0)
			{
				num = 3;
			}
			tabContainer.Init("SOCIAL_TAB_CLICKED", num);
			// Registers for inbox counts, which arrive in OnNotificationUpdate and set the inbox
			// tab badge.
			SocialNotificationCenter.Instance.Register(SocialNotificationType.Inbox, this, true);

			if (SocialGate.FacebookFeatureEnabled)
			{
				facebookInset.Show(global::Facebook.Unity.FB.IsLoggedIn, ConnectToFacebook, InviteFromFacebook);
			}
			else
			{
				facebookInset.Hide();
			}
			// The HUD is hidden only while in the world state, and Hide shows it again under the
			// same check.
			if (global::Kitty.GameStates.KittyGameStateController.Instance.CurrentState is global::Kitty.GameStates.World.WorldState)
			{
				global::Kitty.GameStates.World.WorldUI.Instance.HideHud(true, true, true);
			}
			global::Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
		}

		public override void OnMenuShown()
		{
			base.OnMenuShown();
			global::Core.GlobalEventDispatcher.DispatchEvent("SOCIAL_HUB_OPENED", null);
		}

		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);
			global::Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			SocialNotificationCenter.Instance.Deregister(SocialNotificationType.Inbox, this);
			global::Core.GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);
			// The tabs are disposed here and set up again by Init on the next Show.
			tabContainer.Dispose();
			facebookInset.Hide();
			if (global::Kitty.GameStates.KittyGameStateController.Instance.CurrentState is global::Kitty.GameStates.World.WorldState)
			{
				global::Kitty.GameStates.World.WorldUI.Instance.ShowHud(true, false);
			}
		}

		private void Update()
		{
		    if (currentUIController != null)
		    {
		        currentUIController.Update();
		    }
		}

		/// <summary>
		/// message is a localization key shown in a one-button generic popup.
		/// </summary>
		public void ShowError(string message)
		{
			global::Kitty.Managers.PopupManager.Queue.Push("generic", null, null, new global::Core.PropertyContainer(new object[8]
			{
				"numButtons",
				1,
				"titleText",
				global::Kitty.Utils.LocalizationUtils.Get("oh-no"),
				"bodyText",
				global::Kitty.Utils.LocalizationUtils.Get(message),
				"button1Text",
				global::Kitty.Utils.LocalizationUtils.Get("ok")
			}), string.Empty);
		}

		private void UpdateUIController()
		{
			// Guards the array index; CurrentTab is -1 when no active tab is selected.
			if (tabContainer.CurrentTab < 0 || tabContainer.CurrentTab >= uiControllers.Length)
			{
				logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
				return;
			}
			ISocialUC iSocialUC = uiControllers[tabContainer.CurrentTab];
			// The previous controller is hidden before the new one is shown, so only one tab's
			// controller is shown at a time.
			if (currentUIController != null)
			{
				currentUIController.Hide();
			}
			currentUIController = iSocialUC;
			if (currentUIController == null)
			{
				logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
			}
			else
			{
				currentUIController.Show();
			}
		}

		public void SetActiveContent(global::UnityEngine.GameObject targetContent)
		{
			// Activates only the panel whose GameObject equals targetContent; null hides all four.
			FriendsList.gameObject.SetActive(FriendsList.gameObject == targetContent);
			ClanMemberList.gameObject.SetActive(ClanMemberList.gameObject == targetContent);
			HelpList.gameObject.SetActive(HelpList.gameObject == targetContent);
			Inbox.gameObject.SetActive(Inbox.gameObject == targetContent);
		}

		private void OnBackButtonPressed(object sender, System.EventArgs e)
		{
			Hide();
		}

		public void OnVisitPlayerClicked(string userId, System.Collections.Generic.IDictionary<string, object> extraData = null)
		{
			if (onVisit != null)
			{
				onVisit(userId, extraData);
			}
		}

		public void ConnectToFacebook()
		{
			global::Kitty.Analytics.SocialConnectUtils.TrackConnectStart("social_hub");
			global::Kitty.Social.Facebook.FacebookLoginRequest obj = new global::Kitty.Social.Facebook.FacebookLoginRequest();
			obj.Permissions = global::Kitty.Social.Facebook.Permissions.LoginPermissions;
			// On success the connect is tracked and the inset is hidden; an error shows the
			// Facebook error popup.
			obj.TaskCompleted += delegate
			{
				global::Kitty.Analytics.SocialConnectUtils.TrackFBConnect("social_hub");
				facebookInset.Hide();
			};
			obj.TaskError += delegate
			{
				global::Kitty.Utils.UIUtil.ShowFacebookErrorPopup("facebook-error-connect", true);
			};
			obj.StartTask();
		}

		public void InviteFromFacebook()
		{
			// inviteInProgress blocks repeat invites until the app invite callback clears it.
			if (SocialGate.FacebookFeatureEnabled && !inviteInProgress)
			{
				inviteInProgress = true;
				// An empty image setting sends no preview image.
				string text = global::Kitty.Managers.GlobalsManager.Opt("facebook-invite-img-url", string.Empty);
				global::Facebook.Unity.FB.Mobile.AppInvite(new global::System.Uri(global::Kitty.Managers.GlobalsManager.Opt("facebook-invite-url", "https://fb.me/APP_LINK_ID")), (!string.IsNullOrEmpty(text)) ? new global::System.Uri(text) : null, delegate
				{
					inviteInProgress = false;
				});
			}
		}

		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
			case "SOCIAL_TAB_CLICKED":
				UpdateUIController();
				break;
			// Closes the hub and then opens the clan view.
			case "OPEN_CLAN_SEARCH_EVENT":
				Hide();
				global::Kitty.GameStates.World.WorldUI.Instance.ShowClanVH(ClanVH.ClanVHStates.Clan, 2);
				break;
			}
		}

		public void OnNotificationUpdate(SocialNotificationType type, int value)
		{
			if (type == SocialNotificationType.Inbox)
			{
				// 3 is INBOX_TAB.
				tabContainer.SetTabBadge(3, value);
			}
		}
	}
}
