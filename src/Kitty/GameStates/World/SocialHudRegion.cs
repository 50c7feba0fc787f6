/*
 * Drives the social HUD corner: the social hub, clan, competition and chat buttons and their
 * badges. Init runs the base setup, sets the clan badge state, subscribes to clan connect and
 * disconnect, and registers for four notification types. Dispose undoes those subscriptions and
 * registrations. Which buttons appear is worked out in SetRegionActive from SocialGate flags, the
 * client's clan proxy, the chat connection and IsActive, and parts of it are worked out again when
 * the clan connection changes. Badge counts arrive through OnNotificationUpdate, and a left-clan
 * event hides chat at once.
 */
using gs;
using gs.clan;
using TMPro;
using UnityEngine;

using Kitty.Social;
using Kitty.UI.State;
using Kitty.Social.Clans;
using Kitty.Managers;
using Core;


namespace Kitty.GameStates.World
{
	public class SocialHudRegion : HudRegion, ISocialNotificationListener, IEventHandler
	{
		[SerializeField]
		private GameObject socialHubButton;
		[SerializeField]
		private GameObject socialNotificationGO;
		[SerializeField]
		private TextMeshPro socialNotificationLabel;

		[SerializeField]
		private GameObject clanButton;
		[SerializeField]
		private GameObject clanNotificationGO;
		[SerializeField]
		private TextMeshPro clanNotificationLabel;

		[SerializeField]
		private GameObject chatButton;
		[SerializeField]
		private GameObject chatNotificationGO;
		[SerializeField]
		private TextMeshPro chatNotificationLabel;
		[SerializeField]
		private CompetitionNotificationUI compNotifUI;

		[SerializeField]
		private GameObject compNotificationGO;
		[SerializeField]
		private TextMeshPro compNotificationLabel;

		[SerializeField]
		private ClanBadgeRenderer clanBadgeRenderer;
		[SerializeField]
		private UIStateController clanBadgeStateController;
		
		private const string HAS_CLAN = "HasClan";
		private const string NO_CLAN = "NoClan";

		public override void Init()
		{
			// base.Init calls SetRegionActive(true) while IsActive is still false. So at this
			// point the clan and chat buttons are turned off and the competition UI is hidden;
			// only the social hub button follows its gate.
			base.Init();
			
			compNotifUI.Init();

			if (ClientClanManager.ClientClanProxy() == null)
			{
				clanBadgeStateController.ChangeState(NO_CLAN);
			}
			else
			{
				clanBadgeStateController.ChangeState(HAS_CLAN);
				clanBadgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
			}

			GS.Api.ClanManager.OnConnect += OnClanConnectionChanged;
			GS.Api.ClanManager.OnDisconnect += OnClanConnectionChanged;

			Kitty.Social.SocialNotificationCenter.Instance.Register(SocialNotificationType.SocialHub, this, true);
			Kitty.Social.SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanHub, this, true);
			Kitty.Social.SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanChat, this, true);
			Kitty.Social.SocialNotificationCenter.Instance.Register(SocialNotificationType.Competition, this, true);
			// Seeds the chat badge from the unread message count the chat manager already holds.
			Kitty.Social.SocialNotificationCenter.Instance.SetNotificationCount(SocialNotificationType.ClanChat,
																			KittyChatManager.Instance.UnreadMessageCount);
		}

		public override void Dispose()
		{
			compNotifUI.Dispose();

			GS.Api.ClanManager.OnConnect -= OnClanConnectionChanged;
			GS.Api.ClanManager.OnDisconnect -= OnClanConnectionChanged;
			Kitty.Social.SocialNotificationCenter.Instance.Deregister(Kitty.Social.SocialNotificationType.SocialHub, this);
			Kitty.Social.SocialNotificationCenter.Instance.Deregister(Kitty.Social.SocialNotificationType.ClanHub, this);
			Kitty.Social.SocialNotificationCenter.Instance.Deregister(Kitty.Social.SocialNotificationType.ClanChat, this);
			Kitty.Social.SocialNotificationCenter.Instance.Deregister(Kitty.Social.SocialNotificationType.Competition, this);
		}

		protected override bool Unlocked()
		{
			return true; // Socialhub is always unlocked from beginning
		}

		/// <summary>
		/// IsActive is tested before base.Show sets it. The following SetRegionActive then runs
		/// with IsActive true, which each TryEnable method needs before it shows anything. Unlocked
		/// returns true, so base.Show never bails out here.
		/// </summary>
		public override void Show(bool immediate = false)
		{
			if (!IsActive)
			{
				base.Show(immediate);
				SetRegionActive(true);
			}
		}

		/// <summary>
		/// Each TryEnable method also tests IsActive. A call with true while the region is inactive
		/// therefore hides the clan, competition and chat elements.
		/// </summary>
		protected override void SetRegionActive(bool active)
		{
			if (active)
			{
				socialHubButton.SetActive(SocialGate.SocialHubUnlocked);
				TryEnableClan();
				TryEnableComp();
				TryEnableChat();
			}
			else
			{
				socialHubButton.SetActive(false);
				clanButton.SetActive(false);
				chatButton.SetActive(false);
				compNotifUI.Hide();
			}
		}

		private void TryEnableClan()
		{
			if ((IsActive) && SocialGate.ClanFeatureUIUnlocked)
			{
				clanButton.SetActive(true);

				// The badge takes the no-clan state when there is no clan proxy. Otherwise the
				// renderer is handed the current proxy.
				if (ClientClanManager.ClientClanProxy() == null)
				{
					clanBadgeStateController.ChangeState(NO_CLAN);
				}
				else
				{
					clanBadgeStateController.ChangeState(HAS_CLAN);
					clanBadgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
				}
			}
			else
			{
				clanButton.SetActive(false);
			}
		}

		private void TryEnableComp()
		{
			if ((IsActive) && SocialGate.ClanFeatureUIUnlocked && SocialGate.ClanCompFeatureEnabled)
			{
				compNotifUI.Show();
			}
			else
			{
				compNotifUI.Hide();
			}
		}

		private void TryEnableChat()
		{
			// Every condition must hold: active region, clan UI unlocked, chat feature enabled, a
			// clan proxy and a connected chat manager. Failing any one hides the button.
			if ((IsActive) && SocialGate.ClanFeatureUIUnlocked && SocialGate.ClanChatFeaturedEnabled &&
			    (ClientClanManager.ClientClanProxy() != null) &&
			    (KittyChatManager.Instance.IsConnected))
			{
				chatButton.SetActive(true);
			}
			else
			{
				chatButton.SetActive(false);
			}
		}
		
		#region ISocialNotificationListener implementation

		/// <summary>
		/// Each type maps to one badge. A positive value shows it with the count text, and zero or
		/// less hides it.
		/// </summary>
		public void OnNotificationUpdate(SocialNotificationType type, int value)
		{
			switch (type)
			{
				case SocialNotificationType.SocialHub:
				{
					if (value > 0)
					{
						socialNotificationGO.SetActive(true);
						socialNotificationLabel.text=SocialNotificationCenter.ClampNotificationCount(value);
					}
					else
					{
						socialNotificationGO.SetActive(false);
					}
				}
				break;
				case SocialNotificationType.ClanHub:
				{
					if (value > 0)
					{
						clanNotificationGO.SetActive(true);
						clanNotificationLabel.text=SocialNotificationCenter.ClampNotificationCount(value);
					}
					else
					{
						clanNotificationGO.SetActive(false);
					}
				}
				break;
				case SocialNotificationType.ClanChat:
				{
					if (value > 0)
					{
						// While the world state's action machine is in a clan chat action, the
						// method returns before touching the badge. So the chat badge doesn't
						// light up while the chat is already open.
						WorldState ws = (WorldState) KittyGameStateController.Instance.CurrentState;
						if (ws != null)
						{
							Actions.ClanChatAction chatAction = ws.ActionStateMachine.CurrentState as Actions.ClanChatAction;
							if (chatAction != null)
							{
								return; // Already in clanchat
							}
						}
	
						chatNotificationGO.SetActive(true);
						chatNotificationLabel.text=SocialNotificationCenter.ClampNotificationCount(value);
					}
					else
					{
						chatNotificationGO.SetActive(false);
					}
				}
				break;
				case SocialNotificationType.Competition:
				{
					if (value > 0) 
					{
						compNotificationGO.SetActive(true);
						// Unlike the other badges, the competition count is written as the raw
						// number, without ClampNotificationCount.
						compNotificationLabel.text=value.ToString();
					}
					else
					{
						compNotificationGO.SetActive(false);
					}
				}
				break;
			}
		}
		
		public void ClearChatNotification()
		{
			chatNotificationGO.SetActive(false);			
		}

		#endregion
		
		/// <summary>
		/// Refreshes the clan badge state and re-evaluates competition and chat. The clan button
		/// itself is left as it is.
		/// </summary>
		private void OnClanConnectionChanged(object sender, ClanManagerEventArgs e)
		{
			if (ClientClanManager.ClientClanProxy() == null)
			{
				clanBadgeStateController.ChangeState(NO_CLAN);
			}
			else
			{
				clanBadgeStateController.ChangeState(HAS_CLAN);						
				clanBadgeRenderer.ClanProxy  = ClientClanManager.ClientClanProxy();
			}

			TryEnableComp();
			TryEnableChat();
		}		
		
		public void HandleEvent(string eventType, object eventData)
		{
			switch(eventType)
			{
				// Hides the chat button and its badge straight away, without waiting for the next
				// SetRegionActive pass.
				case "PLAYER_LEFT_CLAN":
				{
					chatButton.SetActive(false);
					chatNotificationGO.SetActive(false);
				}
				break;
			}
		}
		
		public CompetitionNotificationUI CompNotifUI
		{
			get
			{
				return compNotifUI;
			}
		}
	}
}
