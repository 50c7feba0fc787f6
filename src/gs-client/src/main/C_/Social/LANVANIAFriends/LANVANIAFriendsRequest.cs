/*
 * Loads the player's friends through GetPlayersOp. The reply's "friends" entry is a dictionary
 * whose keys are user ids, and each key becomes a LANVANIA Contact. When the op fails, the error
 * is stored and Error is raised.
 */
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.Social.Contacts;
using Kitty.Social.LANVANIAFriends.Ops;
using System.Linq;

namespace Kitty.Social.LANVANIAFriends
{
    public class LANVANIAFriendsRequest : AsyncTask, IFriendListRequest
    {
        public LANVANIAFriendsRequest() : base(null)
        {
        }

        #region IFriendListRequest
        public System.Collections.Generic.ICollection<Contact> Friends { get; private set; }
        #endregion
        
        #region IGetRequest
        public APIError ErrorResult { get; private set; }
        #endregion

        #region AsyncTask
        public override void StartTask()
        {
            var task = new GetPlayersOp();
            task.OperationSucceeded += delegate(System.Collections.Generic.IDictionary<string, object> result)
            {
                // Only the keys are read and the values are ignored. For example, {"friends":
                // {"a": {...}, "b": {...}}} gives contacts "a" and "b", built with the
                // two-argument Contact constructor.
                Friends = Data.Get<System.Collections.Generic.IDictionary<string, object>>(result, "friends")
                    .Select(entry => new Contact(entry.Key, BackingNetwork.LANVANIA)).ToArray();
                Complete();
            };
            task.OperationFailed += delegate(APIError error)
            {
                // The op's error is kept in ErrorResult before Error is raised, so listeners can
                // read it.
                ErrorResult = error;
                Error();
            };
            task.StartTask();
        }
        #endregion

        #region Private Members
        private static Contact ContactFromJson(object json)
        {
            return new Contact(Data.Get<string>(json, "id"), BackingNetwork.LANVANIA, false);
        }
        #endregion
    }
}
