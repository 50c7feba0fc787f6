/*
 * Wraps an already known friend collection as a friend-list request that completes the moment it
 * starts. This lets it stand in wherever a live friend request is expected.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using gs;

namespace Kitty.Social.Contacts
{
    public class CachedFriendListRequest : AsyncTask, IFriendListRequest
    {
        public CachedFriendListRequest(ICollection<Contact> friends) : base(null)
        {
            Friends = friends;
        }

        #region IFriendListRequest
        public ICollection<Contact> Friends { get; private set; }
        #endregion

        #region IGetRequest
        /// <summary>
        /// Always null, because this task never raises Error.
        /// </summary>
        public APIError ErrorResult { get { return null; } }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            Complete();
        }
        #endregion
    }
}
