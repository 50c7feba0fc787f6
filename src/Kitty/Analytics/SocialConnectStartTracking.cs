/*
 * Builds a SOCIAL_CONNECT_START analytics event holding the common data and the given social
 * reference.
 */
namespace Kitty.Analytics
{
	public class SocialConnectStartTracking : AnalyticsTracking
	{
		public SocialConnectStartTracking(
			string socialRef) 
			: base("SOCIAL_CONNECT_START")
		{
			AddCommonData();
			
			hookData.Add("social_ref", socialRef);
		}
	}
}
