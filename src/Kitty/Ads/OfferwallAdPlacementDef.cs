using System.Collections.Generic;
using gs.data;

namespace Kitty.Ads
{
	/// <summary>An offerwall placement; "spenders" says whether it is offered to players who have paid.</summary>
	public class OfferwallAdPlacementDef : AdPlacementDef
	{
		private const string ENABLED_FOR_SPENDERS_PATH = "spenders";

		public OfferwallAdPlacementDef(IDictionary<string, object> config)
			: base(config)
		{
			EnabledForSpenders = Data.Opt<bool>(config, ENABLED_FOR_SPENDERS_PATH, true);
		}

		public bool EnabledForSpenders { get; private set; }
	}
}
