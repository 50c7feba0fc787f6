/*
 * Fills the global goodproductionstarted and goodplanted tracker counts from per-good tracking
 * data while those global counts are still zero. Start reads the tracking container from saved
 * state and looks up each goods definition's entry by id. It sums each action's count through
 * GetCount and tracks the totals. A state-patrol run calls the base method and then Start.
 */
using gs.util;

using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Tracking;

using System.Linq;
using System.Collections.Generic;

namespace Kitty.Command.StatePatrol
{
	public class SumGoodsActionsCommand : BaseCommand
	{
		public SumGoodsActionsCommand() : base() {}

		public override void Start() 
		{
			IDictionary<string, object> trackingContainer = gs.data.Data.Opt<IDictionary<string, object>>(KittyDataManager.State, "tracking");

			if (trackingContainer != null)
			{
				// Each total is summed only when its global counter is currently zero, so existing
				// global counts are never added to again.
				bool sumProductionStarted = ActionTracker.GetTrackCount("goodproductionstarted") == 0L;
				bool sumGoodsPlants = ActionTracker.GetTrackCount("goodplanted") == 0L;
				long goodsProductionStarted = 0L;
				long goodsPlanted = 0L;

				IDictionary<string, object> GetGoodById(GoodsDef x)
				{
					return GetGood(trackingContainer, x.Id);
				}

				// Goods ids missing from the tracking container map to null, which GetCount treats
				// as zero.
				IEnumerable<IDictionary<string, object>> enumerableGoods = GoodsManager.GetGoodsDefs().Select(GetGoodById);

				foreach (IDictionary<string, object> good in enumerableGoods)
				{

					if (sumProductionStarted)
					{
						goodsProductionStarted += GetCount(good, "goodproductionstarted");
					}

					if (sumGoodsPlants)
					{
						goodsPlanted += GetCount(good, "goodplanted");
					}
				}

				if (sumProductionStarted)
				{
					ActionTracker.Track("goodproductionstarted", goodsProductionStarted, false);
				}		

				if (sumGoodsPlants)
				{
					ActionTracker.Track("goodplanted", goodsPlanted, false);
				}

			}
			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			base.AutoRunStatePatrol();
			Start();
		}

		private IDictionary<string, object> GetGood(IDictionary<string, object> container, string goodId)
		{
			object obj;
			// Returns null when the id is absent or its value is not a dictionary.
			return !container.TryGetValue(goodId, out obj) ? null : obj as IDictionary<string, object>;
		}

		private long GetCount(IDictionary<string, object> good, string actionId)
		{
			if (good == null) return 0L;

			object actId;

			if (good.TryGetValue(actionId, out actId))	
			{
				IDictionary<string, object> gsCastedActionId = actId as IDictionary<string, object>;
				object count;
				if (gsCastedActionId != null && gsCastedActionId.TryGetValue("count", out count))
				{
					// A long is returned directly; other values are converted, e.g. an int 7
					// becomes 7L, and a failed conversion falls through to zero.
					if (count is long)
					{
						return (long)count;
					}

					try
					{
						return (long)System.Convert.ChangeType(count, typeof(long));
					}
					catch
					{}
				}
			}
			return 0L;
		}
	}
}
