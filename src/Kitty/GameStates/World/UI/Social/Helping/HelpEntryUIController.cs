using System;
using System.Collections.Generic;
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.UI.Items;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Social.Helping
{
	/// <summary>
	/// A player asking for help, in the help list: their name, how many requests they have open and the first request's
	/// good. The visit button raises VisitClicked with the contact and the visit's extra data: their open requests
	/// ("activeHelpRequestEntries") and, per kind of help asked, whether this player can help with it
	/// ("social-help-unlocked-KIND").
	/// </summary>
	public class HelpEntryUIController : MonoBehaviour
	{
		public class VisitClickedEventArgs : EventArgs
		{
			public VisitClickedEventArgs(Contact contact, Dictionary<string, object> extraData)
			{
				Contact = contact;
				ExtraData = extraData;
			}

			public Contact Contact { get; private set; }

			public Dictionary<string, object> ExtraData { get; private set; }
		}

		[SerializeField] private TMPro.TextMeshPro nameLabel;
		[SerializeField] private TMPro.TextMeshPro requestCountLabel;
		[SerializeField] private ItemIcon requestedGoodIcon;
		[SerializeField] private UIButton visitButton;

		private Contact contact;
		private List<SocialHelpManager.SocialHelpRequestEntry> requests;

		public event EventHandler<VisitClickedEventArgs> VisitClicked;

		public Contact Contact
		{
			get { return contact; }
		}

		public IList<SocialHelpManager.SocialHelpRequestEntry> Requests
		{
			get { return requests; }
		}

		public void Initialize(Contact contact, List<SocialHelpManager.SocialHelpRequestEntry> requests)
		{
			this.contact = contact;
			this.requests = requests ?? new List<SocialHelpManager.SocialHelpRequestEntry>();
			name = contact.UserId;
			gameObject.SetActive(true);
			if (nameLabel != null)
			{
				nameLabel.text = ContactsManager.ConstructPlayerName(contact);
			}
			if (requestCountLabel != null)
			{
				requestCountLabel.text = this.requests.Count.ToString();
			}
			SocialHelpManager.SocialHelpRequestEntry first = this.requests.Count > 0 ? this.requests[0] : null;
			if (requestedGoodIcon != null)
			{
				requestedGoodIcon.gameObject.SetActive(first != null && !string.IsNullOrEmpty(first.GoodId));
				if (first != null && !string.IsNullOrEmpty(first.GoodId))
				{
					requestedGoodIcon.ItemId = first.GoodId;
					requestedGoodIcon.Quantity = first.GoodCount;
				}
			}
			if (visitButton != null)
			{
				EventDelegate.Set(visitButton.onClick, OnVisitClicked);
			}
		}

		public void OnVisitClicked()
		{
			if (contact == null || VisitClicked == null)
			{
				return;
			}
			Dictionary<string, object> extraData = new Dictionary<string, object>();
			// The world state adds whether each kind of help is unlocked (social-help-unlocked-...) as it starts the visit.
			extraData["activeHelpRequestEntries"] = requests;
			VisitClicked(this, new VisitClickedEventArgs(contact, extraData));
		}
	}
}
