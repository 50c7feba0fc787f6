/*
 * Removes a contact from the friend list by sending a RemoveOp with a one-element list holding the
 * contact's user id. The op's success completes this task; its failure stores the error and raises
 * Error.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using gs;
using Kitty.Social.LANVANIAFriends.Ops;

namespace Kitty.Social.Contacts
{
    public class ContactRemoveFriendRequest : AsyncTask, IRemoveFriendRequest
    {
        public ContactRemoveFriendRequest(Contact contact) : base(null)
        {
            Contact = contact;
        }

        #region IRemoveFriendRequest
        public Contact Contact { get; private set; }
        #endregion

        #region IErrorRequest
        public APIError ErrorResult { get; private set; }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {              
            var userId = Contact.UserId;
            var task = new RemoveOp(new List<object>{userId});
            // The op's result dictionary is ignored; only the fact of success matters here.
            task.OperationSucceeded += delegate(System.Collections.Generic.IDictionary<string, object> _)
            {
                Complete();
            };
            task.OperationFailed += (error) =>
            {
                ErrorResult = error;
                Error();
            };
            task.StartTask();
        }
        #endregion
    }
}
