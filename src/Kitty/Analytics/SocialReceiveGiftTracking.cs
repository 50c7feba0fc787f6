/*
 * Builds a SOCIAL_RECEIVEGIFT analytics event: the common data is added first, then the gift's
 * category, id, amount, request, sender and network as string entries.
 */
namespace Kitty.Analytics
{
	/// <summary>
	/// Analytics Data Structure for receiving a social gift.
	/// </summary>
	public class SocialReceiveGiftTracking : AnalyticsTracking
	{
		public SocialReceiveGiftTracking(
			string category, 
			string itemId, 
			int amount, 
			string requestId, 
			string senderId,
			string networkId) 
			: base("SOCIAL_RECEIVEGIFT")
		{
			AddCommonData();
			
			hookData.Add("category", category);
			hookData.Add("gift_id", itemId);
			// The amount is stored as its decimal text, so 5 becomes "5".
			hookData.Add("amount", amount.ToString());
			hookData.Add("request_id", requestId);
			hookData.Add("sender_id", senderId);
			hookData.Add("network_id", networkId);
		}
	}
}
