namespace Kitty.Analytics
{
	/// <summary>
	/// Analytics Data Structure for a completed social network connection: where it was started from and what the
	/// network says about the player.
	/// </summary>
	public class SocialConnectTracking : AnalyticsTracking
	{
		public SocialConnectTracking(
			string socialRef,
			string network,
			string gender,
			int ageMin,
			int friendCount)
			: base("SOCIAL_CONNECT")
		{
			AddCommonData();

			hookData.Add("social_ref", socialRef);
			hookData.Add("network_id", network);
			SetData("gender", gender);
			hookData.Add("age_min", ageMin);
			hookData.Add("friend_count", friendCount);
		}
	}
}
