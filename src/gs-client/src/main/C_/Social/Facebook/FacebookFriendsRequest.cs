/*
 * Graph request to "/me/friends" that turns each entry of the reply's "data" list into a Facebook
 * Contact. HandleResult returns null on success, or an error message that marks the request as
 * failed.
 */
using System.Collections.Generic;
using Facebook.Unity;
using gs;
using gs.data;
using Kitty.Social.Contacts;
using System.Linq;

namespace Kitty.Social.Facebook
{
    /// <summary>
    /// Gets the user's facebook friends.
    /// </summary>
    public class FacebookFriendsRequest : FacebookGraphRequest, IFriendListRequest
    {
        public FacebookFriendsRequest() : base()
        { }

        #region IFriendListRequest
        public ICollection<Contact> Friends { get; private set; }
        #endregion

        #region FacebookGraphRequest
        protected override string Endpoint { get { return "/me/friends"; } }

        protected override string HandleResult(IGraphResult result)
        {
            // A null result, or a reply without a list under "data", leaves json null and falls
            // through to the malformed-response message.
            var json = result == null ? null : Data.Opt<IList<object>>(result.ResultDictionary, "data");
            if (json != null)
            {
            	Friends = json.Select(ContactFromJson).ToArray();
            	return null;
            }
            // The message embeds the result's text so the bad reply can be inspected.
            return string.Format("Malformed response: {0}", result.ToStringNullOk());
        }
        #endregion

        #region Private Members
        private static Contact ContactFromJson(object json)
        {
            // Every entry must carry an "id"; Data.Get reads it as the contact's user id.
            return new Contact(Data.Get<string>(json, "id"), BackingNetwork.Facebook, true);
        }
        #endregion
    }
}
