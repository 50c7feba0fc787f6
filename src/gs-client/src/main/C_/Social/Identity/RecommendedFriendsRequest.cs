/*
 * Loads recommended friends through GetFriendsOp. It reads the reply's "friends" list and builds a
 * LANVANIA Contact from each entry's "id". When the op fails, the error is stored and Error is
 * raised instead.
 */
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.Social.Contacts;
using Kitty.Social.Identity.Ops;

namespace Kitty.Social.Identity
{
    public class RecommendedFriendsRequest : AsyncTask, IFriendListRequest
    {
        public RecommendedFriendsRequest() : base(null)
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
            var task = new GetFriendsOp();
            task.OperationSucceeded += delegate(System.Collections.Generic.IDictionary<string, object> result)
            {
                // Here "friends" is a list of objects, each expected to hold an "id" string,
                // unlike the dictionary form read by LANVANIAFriendsRequest.
                var resultFriends = Data.Get<System.Collections.Generic.IList<object>>(result, "friends");
                Friends = resultFriends.Select(ContactFromJson).ToArray();
                Complete();
            };
            // The op's error is copied into ErrorResult before Error is raised, so listeners can
            // read it.
            task.OperationFailed += delegate(APIError error)
            {
                ErrorResult = error;
                Error();
            };
            task.StartTask();
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Builds the contact with false as its third argument, while FacebookFriendsRequest passes
        /// true.
        /// </summary>
        private static Contact ContactFromJson(object json)
        {
            return new Contact(Data.Get<string>(json, "id"), BackingNetwork.LANVANIA, false);
        }
        #endregion
    }
}
