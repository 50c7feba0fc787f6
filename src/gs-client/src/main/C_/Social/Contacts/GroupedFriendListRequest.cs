/*
 * Runs several friend-list requests together as one AsyncTaskGroup and merges their friends into a
 * single collection keyed by user id. When the group fails, the error of its first failed task
 * becomes this task's error.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;

namespace Kitty.Social.Contacts
{
    public class GroupedFriendListRequest : AsyncTask, IFriendListRequest
    {
        public GroupedFriendListRequest(ICollection<IFriendListRequest> requests) : base(null)
        {
            this.requests = requests;
        }

        #region IFriendListRequest
        public ICollection<Contact> Friends { get; private set; }
        #endregion
        
        #region IGetRequest
        public APIError ErrorResult { get; private set; }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            // The stored requests are run here as async tasks; the merge below reads each one's
            // Friends only after the whole group has completed.
            var groupTask = new AsyncTaskGroup((IAsyncTask[])requests.ToArray());
            groupTask.TaskCompleted += delegate
            {
                // aggregate all unique entries; make sure newest contact has precidence
                var friends = new Dictionary<string, Contact>();

                // Walking the requests in reverse lets earlier requests overwrite later ones. With
                // requests [A, B] both listing user "x", B's contact is written first and A's
                // replaces it, so A's entry is kept.
                foreach(var req in requests.Reverse())
                {
                    foreach(var contact in req.Friends)
                    {
                        friends[contact.UserId] = contact;
                    }
                }
                
                Friends = friends.Values;
                Complete();
            };
            groupTask.TaskError += delegate
            {
                // Only the first failed task's error is kept, even if several requests failed.
                ErrorResult = ((IFriendListRequest)groupTask.FailedTasks.First()).ErrorResult;
                Error();
            };
            groupTask.StartTask();
        }
        #endregion

        #region Private Members
        private ICollection<IFriendListRequest> requests;
        #endregion
    }
}
