using System;
using Core;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Social;
using Kitty.Social.Contacts;
using Kitty.UI.State;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.SocialStates
{
    /// <summary>
    /// The tooltip over a clan chat message: the author's name and a button to visit them (not for the player's
    /// own messages). Visiting hides the chat window (HideClanChatMenuEvent) and goes to the author's town;
    /// ShowClanChatMenuEvent brings the window back. ChangeNoseUIState points the tooltip's nose ("VisitOnlyCenter" ...).
    /// </summary>
    public class ClanChatEntryTooltip : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro nameLabel;
        [SerializeField]
        private GameObject visitButton;
        [SerializeField]
        private UIStateController noseSC;

        private Contact contact;

        public Action ShowClanChatMenuEvent;

        public Action HideClanChatMenuEvent;

        public void SetChatEntry(ClanChatMenuEntry entry)
        {
            contact = entry != null ? entry.Contact : null;
            nameLabel.text = contact != null ? ContactsManager.ConstructPlayerName(contact) : string.Empty;
            if (visitButton != null)
            {
                visitButton.SetActive(contact != null && contact.UserId != ServerIdentityManager.ClientIdentity && SocialGate.VisitingFeatureEnabled);
            }
            gameObject.SetActive(contact != null);
        }

        public void ChangeNoseUIState(string state)
        {
            if (noseSC != null)
            {
                noseSC.ChangeState(state);
            }
        }

        public void OnVisitPressed()
        {
            if (contact == null)
            {
                return;
            }
            if (HideClanChatMenuEvent != null)
            {
                HideClanChatMenuEvent();
            }
            WorldUI.Instance.DispatchEvent(WorldUI.ON_VISIT_WORLD_EVENT, new PropertyContainer(
                "worldName", "default",
                "userId", contact.UserId));
        }

        public void OnClosePressed()
        {
            gameObject.SetActive(false);
            if (ShowClanChatMenuEvent != null)
            {
                ShowClanChatMenuEvent();
            }
        }
    }
}
