/*
 * Builds a SOCIAL_SENDGIFT analytics event: the common data is added first, then the gift's
 * category, id, amount, request, recipient and network as string entries.
 */
namespace Kitty.Analytics
{
	/// <summary>
	/// Analytics Data Structure for sending a social gift.
	/// </summary>
	public class SocialSendGiftTracking : AnalyticsTracking
	{
		public SocialSendGiftTracking(
			string category, 
			string itemId, 
			int amount, 
			string requestId, 
			string recipientId,
			string networkId) 
			: base("SOCIAL_SENDGIFT")
		{
			AddCommonData();
			
			hookData.Add("category", category);
			hookData.Add("gift_id", itemId);
			// The amount is stored as its decimal text, so 12 becomes "12".
			hookData.Add("amount", amount.ToString());
			hookData.Add("request_id", requestId);
			hookData.Add("recipient_id", recipientId);
			hookData.Add("network_id", networkId);
		}
	}
}
