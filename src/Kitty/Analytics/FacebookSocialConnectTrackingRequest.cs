using System.Collections.Generic;
using Facebook.Unity;
using gs.data;
using Kitty.Social.Facebook;

namespace Kitty.Analytics
{
	/// <summary>
	/// Asks Facebook about the player who just connected (their gender, age range and friend count) and makes the
	/// SOCIAL_CONNECT analytics event of it (Result).
	/// </summary>
	public class FacebookSocialConnectTrackingRequest : FacebookGraphRequest
	{
		private readonly string socialRef;

		public FacebookSocialConnectTrackingRequest(string socialRef)
		{
			this.socialRef = socialRef;
		}

		public AnalyticsTracking Result { get; private set; }

		protected override string Endpoint
		{
			get { return "/me"; }
		}

		protected override IDictionary<string, string> FormData
		{
			get { return new Dictionary<string, string> { { "fields", "gender,age_range,friends.limit(0)" } }; }
		}

		protected override string HandleResult(IGraphResult result)
		{
			IDictionary<string, object> data = result.ResultDictionary;
			if (data == null)
			{
				return "Empty response";
			}
			Result = new SocialConnectTracking(
				socialRef,
				"facebook",
				Data.Opt<string>(data, "gender", null),
				Data.Opt<int>(data, "age_range.min", 0),
				Data.Opt<int>(data, "friends.summary.total_count", 0));
			return null;
		}
	}
}
