namespace Kitty.Analytics
{
	/// <summary>
	/// Analytics Data Structure for asking for a social gift.
	/// </summary>
	public class SocialAskGiftTracking : AnalyticsTracking
	{
		/// <summary>
		/// The event name is fixed by the base call. The gift's itemId goes under the "gift_id"
		/// key.
		/// </summary>
		public SocialAskGiftTracking(
			string category, 
			string itemId, 
			int amount, 
			string requestId, 
			string networkId) 
			: base("SOCIAL_ASKGIFT")
		{
			AddCommonData();
			
			hookData.Add("category", category);
			hookData.Add("gift_id", itemId);
			// The amount is stored as text, so 5 becomes "5".
			hookData.Add("amount", amount.ToString());
			hookData.Add("request_id", requestId);
			hookData.Add("network_id", networkId);
		}
	}
}
