using System;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// The Facebook panel of the social hub: asks the player to connect to Facebook, or, once connected, to invite
    /// their Facebook friends (states "Connect" and "Invite").
    /// </summary>
    public class FacebookInsert : MonoBehaviour
    {
        private const string CONNECT_STATE = "Connect";
        private const string INVITE_STATE = "Invite";

        [SerializeField]
        private UIStateController stateController;

        private Action onConnect;
        private Action onInvite;

        public void Show(bool isLoggedIn, Action onConnect, Action onInvite)
        {
            this.onConnect = onConnect;
            this.onInvite = onInvite;
            gameObject.SetActive(true);
            if (stateController != null)
            {
                stateController.ChangeState(isLoggedIn ? INVITE_STATE : CONNECT_STATE);
            }
        }

        public void Hide()
        {
            onConnect = null;
            onInvite = null;
            gameObject.SetActive(false);
        }

        public void OnConnectPressed()
        {
            if (onConnect != null)
            {
                onConnect();
            }
        }

        public void OnInvitePressed()
        {
            if (onInvite != null)
            {
                onInvite();
            }
        }
    }
}
