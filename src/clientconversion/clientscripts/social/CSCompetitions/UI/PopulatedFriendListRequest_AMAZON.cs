/*
 * Fetches the friends list and then the contact info for those friends, as one async task.
 * StartTask starts the friends request. When it completes, an info request for the returned
 * friends begins. When that completes, Friends is filled and the task completes. A failure at
 * either stage copies that request's ErrorResult and raises Error.
 */
namespace Kitty.Social.Contacts {
    using Core.AsyncTasks;
    using Kitty.Social.Clans;
    using Kitty.Social.Clans.Ops;
    using System;
    using System.Collections.Generic;

    public class PopulatedFriendListRequest : AsyncTask, IFriendListRequest, IAsyncTask {
        private bool bypassCache;

        public PopulatedFriendListRequest(bool bypassCache) : base(null) {
            this.bypassCache = bypassCache;
        }
        public ICollection<Contact> Friends { get; private set; }

        public gs.APIError ErrorResult { get; private set; }



        /// <summary>
        /// The same bypassCache flag given to the constructor controls this second request as well
        /// as the first.
        /// </summary>
        private void FriendListRequestComplete(IAsyncTask request) {
            IFriendListRequest request2 = (IFriendListRequest)request;
            ContactInfoRequest infoRequest = ContactsManager.CreateGetContactInfoRequest(request2.Friends, this.bypassCache);
            infoRequest.TaskCompleted += new Action<IAsyncTask>(this.InfoRequestComplete);
            infoRequest.TaskError += delegate (IAsyncTask _) {
                this.ErrorResult = infoRequest.ErrorResult;
                this.Error();
            };
            infoRequest.StartTask();
        }

        public override void StartTask() {
            IFriendListRequest friendRequest = ContactsManager.CreateGetFriendsListRequest(this.bypassCache);
            friendRequest.TaskCompleted += delegate (IAsyncTask _) {
                this.FriendListRequestComplete(friendRequest);
            };
            friendRequest.TaskError += delegate (IAsyncTask _) {
                this.ErrorResult = friendRequest.ErrorResult;
                this.Error();
            };
            friendRequest.StartTask();
        }

        /// <summary>
        /// Friends is set to the keys of the info results, so it lists the contacts the info
        /// request returned results for.
        /// </summary>
        private void InfoRequestComplete(IAsyncTask request) {
            ContactInfoRequest request2 = (ContactInfoRequest)request;
            this.Friends = request2.Results.Keys;
            base.Complete();
        }
    }
}
