/*
 * Fixed error codes for ad failures, numbered from 1000 upward, one for each kind of failure.
 */
namespace Kitty.Ads
{
	public static class AdsErrorCodes
	{
		public static readonly int UNKNOWN = 1000;
		public static readonly int INVALID_PLACEMENT = 1001;
		public static readonly int UNSUPPORTED_AD_TYPE = 1002;
		public static readonly int NO_INVENTORY = 1003;
		public static readonly int SHOW_FAILURE = 1004;
	}
}
