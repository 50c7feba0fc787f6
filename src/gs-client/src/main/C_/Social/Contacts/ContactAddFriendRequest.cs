/*
 * Adds a contact as a friend by sending an UpdateOp keyed by the contact's user id. The op's
 * success stores the matching friend entry and completes this task; its failure stores the error
 * and raises Error.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.Social.LANVANIAFriends.Ops;

namespace Kitty.Social.Contacts
{
    public class ContactAddFriendRequest : AsyncTask, IAddFriendRequest
    {
        public ContactAddFriendRequest(Contact contact) : base(null)
        {
            Contact = contact;
        }

        #region IAddFriendRequest
        public Contact Contact { get; private set; }
        public IDictionary<string, object> Result { get; private set; }
        #endregion

        #region IErrorRequest
        public APIError ErrorResult { get; private set; }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            var userId = Contact.UserId;
            // The payload maps the user id to an empty dictionary, e.g. {"u7": {}} for user "u7".
            var task = new UpdateOp(new Dictionary<string, object>{{userId, new Dictionary<string, object>()}  });
            task.OperationSucceeded += (result) =>
            {
                // Looks up the dotted path built from the id, e.g. user "u7" gives "friends.u7".
                Result = Data.Get<IDictionary<string, object>>(result, "friends." + userId);
                Complete();
            };
            task.OperationFailed += (error) =>
            {
                ErrorResult = error;
                Error();
            };
            // Both handlers are attached before the op starts, so an outcome raised during
            // StartTask still reaches them.
            task.StartTask();
        }
        #endregion
    }
}
