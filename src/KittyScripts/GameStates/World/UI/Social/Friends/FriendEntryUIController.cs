/*
 * Shows one friend entry in the friends list: Initialize binds a contact to the renderer, and a
 * visit button press raises VisitClicked for any contact other than the local player.
 */
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using System;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Social.Friends
{
	public class FriendEntryUIController : global::UnityEngine.MonoBehaviour
	{
		public class VisitClickedEventArgs : EventArgs
		{
			public Contact Contact { get; private set; }

			public VisitClickedEventArgs(Contact contact)
			{
				this.Contact = contact;
			}
		}

		[global::UnityEngine.SerializeField]
		[global::UnityEngine.Tooltip("Component used to render contact-specific information")]
		private ContactRenderer contactRenderer;

		public ContactRenderer ContactRenderer
		{
			get
			{
				return contactRenderer;
			}
		}

		/// <summary>
		/// Starts with an empty handler so raising the event with no subscribers does not throw.
		/// </summary>
		public event EventHandler<VisitClickedEventArgs> VisitClicked = delegate
		{
		};

		public void Initialize(Contact contact)
		{
			base.gameObject.SetActive(true);
			base.name = contact.UserId;
			contactRenderer.Contact = contact;
		}

		public void OnVisitButtonClicked()
		{
			// Visiting oneself is ignored.
			if (contactRenderer.Contact.UserId != ServerIdentityManager.ClientIdentity)
			{
				this.VisitClicked(this, new VisitClickedEventArgs(contactRenderer.Contact));
			}
		}
	}
}
