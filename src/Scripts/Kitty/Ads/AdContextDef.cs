/*
 * Base class for ad placement settings, reading an enabled flag (default true) and a minimum level
 * (default 0) from config.
 */
namespace Kitty.Ads
{
	public abstract class AdPlacementDef
	{
		private const string ENABLED_PATH = "enabled";
		private const string MIN_LEVEL_PATH = "minlevel";

		protected AdPlacementDef(System.Collections.Generic.IDictionary<string, object> config)
		{
			// A null config leaves Enabled false and MinimumLevel 0, unlike missing keys, which
			// yield enabled.
			if (config != null)
			{
				Enabled = gs.data.Data.Opt<bool>(config, ENABLED_PATH, true);
				MinimumLevel = gs.data.Data.Opt<int>(config, MIN_LEVEL_PATH, 0);
			}
		}

		public bool Enabled { get; private set; }

		public int MinimumLevel { get; private set; }
	}
}
