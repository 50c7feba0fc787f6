/*
 * Shows the clan chat window as a world action that completes when the window closes or the clan
 * connection drops. Entering subscribes to clan disconnects, opens the window, updates the
 * last-message timestamp and clears the chat notification. OnExit removes the subscription.
 */
using gs;
using gs.clan;
using Kitty.Managers;
using Kitty.Social.Chat;

namespace Kitty.GameStates.World.Actions
{
    public class ClanChatAction : BaseAction
    {
        private ClanChatMenu chatMenu;

        public override void OnEnter()
        {
            base.OnEnter();

            GS.Api.ClanManager.OnDisconnect += OnClanDisconnected;

            Owner.Container.ShowClanChatWindow(OnMenuClosed);
            KittyChatManager.Instance.UpdateLastMessageTimestamp();

            WorldUI.Instance.SocialRegion.ClearChatNotification();
        }

        private void OnMenuClosed()
        {
            Owner.Container.HideClanChatWindow();
            Complete();
        }

        public override void OnExit()
        {
            GS.Api.ClanManager.OnDisconnect -= OnClanDisconnected;
        }

        private void OnChatWindowClosed()
        {
            Complete();
        }

        private void OnClanDisconnected(object sender, ClanManagerEventArgs e)
        {
            Owner.Container.HideClanChatWindow();
            Complete();
        }
    }
}
