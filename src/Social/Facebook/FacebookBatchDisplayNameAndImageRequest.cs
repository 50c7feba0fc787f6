/*
 * Looks up first names, last names and profile pictures for a set of Facebook ids in one Graph
 * request and fills Results with a short display name and picture URL per id. The constructor
 * seeds Results with every id mapped to null, FormData builds the query from those keys, StartTask
 * skips the network when there are no ids, and HandleResult overwrites the entries for ids the
 * response contains.
 */
using System.Linq;
using System.Collections.Generic;

using gs.data;

using Facebook.Unity;

namespace Kitty.Social.Facebook
{
    public class FacebookBatchDisplayNameAndImageRequest : FacebookGraphRequest
    {
        public const string SIZE_SQUARE = "square";
        public const string SIZE_SMALL = "small";
        public const string SIZE_NORMAL = "normal";
        public const string SIZE_LARGE = "large";

        public Dictionary<string, object> Results { get; private set; }

        private string size;

        public FacebookBatchDisplayNameAndImageRequest(IEnumerable<string> fbids, string size = SIZE_NORMAL)
        {
            // ToDictionary throws on duplicate ids, so the caller must pass distinct ids; ids the
            // response leaves out keep their null value.
            Results = fbids.ToDictionary(fbid => fbid, _ => null as object);
            this.size = size;
        }

        /// <summary>
        /// The root endpoint is used because the ids form field selects the objects, so one call
        /// covers all users.
        /// </summary>
        protected override string Endpoint { get { return "/"; } }

        protected override IDictionary<string, string> FormData
        {
            get
            {
                // For ids "1" and "2" with the default size this sends ids "1,2" and asks for
                // picture.type(normal).
                return new Dictionary<string, string>
                {
                    { "fields", "first_name,last_name,picture.type(" + size + ")" },
                    { "ids", string.Join(",", Results.Keys.ToArray()) }
                };
            }
        }

        public override void StartTask()
        {
            // Bypass URL fetch, etc. Don't send a request at all.
            if (!Results.Any())
            {
                Complete();
                return;
            }

            base.StartTask();
        }

        protected override string HandleResult(IGraphResult result)
        {
            foreach (var kvp in result.ResultDictionary)
            {
                // The name keeps the first name plus the last name's initial, so "Ann" and "Smith"
                // give "Ann S.", and a missing or empty last name gives just "Ann"; the indexer
                // adds any key not already present.
                Results[kvp.Key] = new Dictionary<string, object>
                {
                    { "name", Data.Get<string>(kvp.Value, "first_name") + (string.IsNullOrEmpty(Data.Opt<string>(kvp.Value, "last_name")) ? "" : " " + Data.Get<string>(kvp.Value, "last_name").Substring(0,1) + ".") },
                    { "picture", Data.Get<string>(kvp.Value, "picture.data.url") }
                };
            }

            return null; // to indicate that no error occurred
        }
    }
}
