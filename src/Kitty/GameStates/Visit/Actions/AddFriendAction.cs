/*
 * Chains two requests: the friend request and, only when it succeeds, a fresh friend list. The
 * action completes when either request fails or when the list arrives. Succeeded therefore reports
 * the friend request alone, and FetchedContacts stays null when the list request fails.
 */
using System.Collections.Generic;

using Core.AsyncTasks;
using Kitty.Social.Contacts;

namespace Kitty.GameStates.Visit.Actions
{
	/// <summary>
	/// Add friend action.  Sends a friend request to the visited player, then fetches the friend list again.
	/// </summary>
	public class AddFriendAction : VisitBaseAction
	{
		public AddFriendAction(Contact contact)
		{
			this.contact = contact;
		}

		public bool Succeeded { get; private set; }

		public ICollection<Contact> FetchedContacts { get; private set; }

		public override void OnEnter()
		{
			base.OnEnter();

			var addFriendRequest = contact.CreateAddFriendRequest();
			addFriendRequest.TaskCompleted += _ =>
			{
				Succeeded = true;

				var friendListRequest = ContactsManager.CreateGetFriendsListRequest(true);
				// A failed list still completes the action, with Succeeded already true.
				friendListRequest.TaskError += __ => Complete();
				friendListRequest.TaskCompleted += t =>
				{
					FetchedContacts = friendListRequest.Friends;
					Complete();
				};

				friendListRequest.StartTask();
			};
			addFriendRequest.TaskError += _ => Complete();
			addFriendRequest.StartTask();
		}

		private readonly Contact contact;
	}
}
