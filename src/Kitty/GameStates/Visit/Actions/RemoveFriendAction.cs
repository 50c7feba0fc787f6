/*
 * Removes the visited contact as a friend and then refreshes the friend list. The action completes
 * once the removal fails, or once the follow-up list request finishes or fails, so Succeeded can
 * be true while FetchedContacts stays null.
 */
using System.Collections.Generic;

using Core.AsyncTasks;
using Kitty.Social.Contacts;

namespace Kitty.GameStates.Visit.Actions
{
	/// <summary>
	/// Remove friend action.  Manages removal of a friend.
	/// </summary>
	public class RemoveFriendAction : VisitBaseAction
	{
		public RemoveFriendAction(Contact contact)
		{
			this.contact = contact;
		}

		public bool Succeeded { get; private set; }

		public ICollection<Contact> FetchedContacts { get; private set; }

		public override void OnEnter()
		{
			base.OnEnter();

			var removeFriendRequest = contact.CreateRemoveFriendRequest();
			removeFriendRequest.TaskCompleted += _ =>
			{
				// Set as soon as the removal itself succeeds; a failed list refresh after this
				// does not clear it.
				Succeeded = true;

				var friendListRequest = ContactsManager.CreateGetFriendsListRequest(true);
				// A list error still completes the action, leaving FetchedContacts unset so
				// callers keep their old friend list.
				friendListRequest.TaskError += __ => Complete();
				friendListRequest.TaskCompleted += t =>
				{
					FetchedContacts = friendListRequest.Friends;
					Complete();
				};

				friendListRequest.StartTask();
			};
			removeFriendRequest.TaskError += _ => Complete();
			removeFriendRequest.StartTask();
		}

		private readonly Contact contact;
	}
}
