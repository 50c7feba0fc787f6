/*
 * Integer error codes for shindig controller loading, set on AsyncTaskError when a load fails.
 */
namespace Kitty.Shindigs
{
	public static class ShindigsErrorCodes
	{
		public static readonly int UNKNOWN = 3000;
		public static readonly int CONTROLLER_LOAD_FAILURE = 3001;
		public static readonly int MALFORMED_CONTROLLER_ASSET = 3002;
	}
}
