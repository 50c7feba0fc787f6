/*
 * Builds a SOCIAL_CLICK analytics event holding the common data and the given social reference.
 */
namespace Kitty.Analytics
{
	public class SocialClickTracking : AnalyticsTracking
	{
		public SocialClickTracking(
			string socialRef) 
			: base("SOCIAL_CLICK")
		{
			AddCommonData();
			
			hookData.Add("social_ref", socialRef);
		}
	}
}
