/*
 * Console commands for Facebook login and logout, friend lists and adding a friend. Each command
 * creates a request, subscribes completion and error handlers, and then starts it. The friend-list
 * commands run two requests in a chain: when the list arrives, they log it and pass it to
 * FillContactInfo, which requests contact info and logs the result. Add-friend looks up a contact
 * by the id in a console property and starts its request without any handlers.
 */
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.Analytics;
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.Social.Facebook;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// Contains debug console methods that exercise features in the social account
	/// management operations.
	/// </summary>
	public static class SocialDebugConsoleMethods
	{
		/// <summary>
		/// Initiate a Facebook login.
		/// </summary>
		[DebugConsoleMethod("facebook-log-in")]
		public static void FacebookLogIn()
		{
			// Tracking records the start of the connection with the source "debug". The matching
			// connect event is sent only on success, so a failed login leaves just the start
			// recorded.
			SocialConnectUtils.TrackConnectStart("debug");

			FacebookLoginRequest request = new FacebookLoginRequest();

			// Permissions must be assigned before StartTask, because the login uses them once it
			// begins.
			request.Permissions = Permissions.LoginPermissions;
			request.TaskCompleted += task =>
				{
					UnityEngine.Debug.Log("Facebook login SUCCEEDED; FBID: " + GS.Api.SocialId);
					SocialConnectUtils.TrackFBConnect("debug");
				};
			request.TaskError += task => UnityEngine.Debug.Log("Facebook login FAILED");
			request.StartTask();
		}

		/// <summary>
		/// Initiate a Facebook logout.
		/// </summary>
		[DebugConsoleMethod("facebook-log-out")]
		public static void FacebookLogOut()
		{
			FacebookLogoutRequest request = new FacebookLogoutRequest();

			request.TaskCompleted += task => UnityEngine.Debug.Log("Facebook logout SUCCEEDED");
			request.TaskError += task => UnityEngine.Debug.Log("Facebook logout FAILED");
			request.StartTask();
		}

		/// <summary>
		/// Get the current Facebook friend list.
		/// </summary>
		[DebugConsoleMethod("social-get-all-friends")]
		public static void GetAllFriends()
		{
			IFriendListRequest request = ContactsManager.CreateGetFriendsListRequest(false);

			request.TaskCompleted += _ =>
				{
					// Logs each friend through Contact.ToJson, which gives the id, contact info
					// and backing network.
					UnityEngine.Debug.Log("Found contacts:\n" + JSON.Stringify(request.Friends.Select(c => c.ToJson()).ToArray()));
					UnityEngine.Debug.Log("Making info request...");
					FillContactInfo(request.Friends);
				};
			// The error is read from the captured request, not from the handler's argument.
			request.TaskError += _ => UnityEngine.Debug.LogException(request.ErrorResult);
			request.StartTask();
		}

		/// <summary>
		/// Get the current Facebook friend list.
		/// </summary>
		[DebugConsoleMethod("social-get-recommended-friends")]
		public static void GetRecommendedFriends()
		{
			IFriendListRequest request = ContactsManager.CreateGetFriendsListRequest(false);

			request.TaskCompleted += _ =>
			{
				UnityEngine.Debug.Log("Found contacts:\n" + JSON.Stringify(request.Friends.Select(c => c.ToJson()).ToArray()));
				UnityEngine.Debug.Log("Making info request...");
				FillContactInfo(request.Friends);
			};
			request.TaskError += _ => UnityEngine.Debug.LogException(request.ErrorResult);
			request.StartTask();
		}

		/// <summary>
		/// Runs the second step of the friend-list commands. It is called only from a completion
		/// handler, so contacts is always a list that has already been fetched.
		/// </summary>
		private static void FillContactInfo(System.Collections.Generic.IEnumerable<Contact> contacts)
		{
			ContactInfoRequest request = ContactsManager.CreateGetContactInfoRequest(contacts, false);

			request.TaskCompleted += _ =>
				{
					// Only the keys of Results, which are contacts, are serialized here, so the
					// logged output shows the contacts that have results.
					UnityEngine.Debug.Log("Contact info request complete:\n" +
					                      JSON.Stringify(request.Results.Keys.Select(c => c.ToJson()).ToArray()));
				};
			request.TaskError += _ => UnityEngine.Debug.LogException(request.ErrorResult);
			request.StartTask();
		}

		/// <summary>
		/// Adds the social friend.
		/// </summary>
		[DebugConsoleMethod("social-add-friend")]
		public static void SocialAddFriend()
		{
			// The value of the social-contact-idx property is used as a contact id and looked up
			// directly.
			string contactId = DebugConsole.Instance.GetPropertyValue("social-contact-idx");
			Contact contact = ContactsManager.GetContactById(contactId);

			// No handlers are attached, so neither success nor failure of the add request is
			// logged.
			IAddFriendRequest request = contact.CreateAddFriendRequest();
			request.StartTask();
		}
	}
}
