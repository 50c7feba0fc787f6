/*
 * Drives the friends tab of the social hub. Show starts a FriendsRenderTask that builds one entry
 * per friend from the list's template. On completion the entries are added to the list and wired
 * so that a visit click reaches SocialVH.OnVisitPlayerClicked; on error a popup is shown. Hiding,
 * disposing or showing again tears down the running task first.
 */
using Kitty.GameStates.World.UI.Social.Friends;
using System.Linq;

namespace Kitty.Social
{
	public class FriendsListUC : ISocialUC
	{
		private const string FRIENDS_FETCH_FAILURE_LOC_KEY = "friends-fetch-failure";

		private SocialVH socialVH;

		private FriendsListVH friendListVH;

		private FriendsRenderTask currentFriendsRenderTask;

		public void Init(SocialVH vh)
		{
			socialVH = vh;
			friendListVH = vh.FriendsList;
		}

		public void Dispose()
		{
			DisposeTask();
			socialVH = null;
			friendListVH = null;
		}

		public void Show()
		{
			DisposeTask();
			socialVH.SetActiveContent(friendListVH.gameObject);
			currentFriendsRenderTask = new FriendsRenderTask(friendListVH.FriendEntryTemplate);
			currentFriendsRenderTask.TaskCompleted += OnFriendsRenderTaskComplete;
			currentFriendsRenderTask.TaskError += OnFriendsRenderTaskError;
			currentFriendsRenderTask.StartTask();
		}

		public void Hide()
		{
			DisposeTask();
		}

		public void Update()
		{
		}

		public void UpdateView()
		{
		}

		private void DisposeTask()
		{
			// Unsubscribes before disposing so a cancelled task can no longer call back into this
			// controller.
			if (currentFriendsRenderTask != null)
			{
				currentFriendsRenderTask.TaskCompleted -= OnFriendsRenderTaskComplete;
				currentFriendsRenderTask.TaskError -= OnFriendsRenderTaskError;
				currentFriendsRenderTask.Dispose();
				currentFriendsRenderTask = null;
			}
		}

		private void OnFriendsRenderTaskComplete(Core.AsyncTasks.IAsyncTask task)
		{
			// Results from a task other than the current one are ignored.
			if (currentFriendsRenderTask == task)
			{
				// Sizes the view for the entry count before the entries are added.
				friendListVH.UpdateView(currentFriendsRenderTask.Controllers.Length);
				FriendEntryUIController[] controllers = currentFriendsRenderTask.Controllers;
				foreach (FriendEntryUIController friendEntryUIController in controllers)
				{
					friendEntryUIController.VisitClicked += OnFriendEntryVisitClicked;
					friendListVH.AddToList(friendEntryUIController.gameObject);
				}
				friendListVH.ResetScrollView();
			}
		}

		private void OnFriendsRenderTaskError(Core.AsyncTasks.IAsyncTask task)
		{
			if (currentFriendsRenderTask == task)
			{
				SocialVH.logger.Error(currentFriendsRenderTask.ErrorResult.Message);
				// ShowError localizes this key for the popup text.
				socialVH.ShowError("friends-fetch-failure");
			}
		}

		private void OnFriendEntryVisitClicked(object sender, FriendEntryUIController.VisitClickedEventArgs e)
		{
			socialVH.OnVisitPlayerClicked(e.Contact.UserId);
		}

		public FriendEntryUIController GetFriendController(string userId)
		{
			// Returns null when no task has run or its controllers are not ready; entries without
			// a contact never match.
			if (currentFriendsRenderTask != null && currentFriendsRenderTask.Controllers != null)
			{
				return (from x in currentFriendsRenderTask.Controllers
					where x.ContactRenderer.Contact?.UserId == userId
					select x).FirstOrDefault();
			}
			return null;
		}
	}
}
