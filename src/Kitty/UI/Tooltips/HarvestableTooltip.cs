/*
 * Validates a crop tooltip's data and fills its labels: it fails when "good_id" is missing or
 * names no goods definition, otherwise it sets the name, growing time and planting cost.
 */
using System;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Tooltips
{
	/// <summary>The tooltip of a crop in the farm menu ("good_id"): its name, growing time and planting cost.</summary>
	public class HarvestableTooltip : BaseTooltip
	{
		[SerializeField] private TMPro.TextMeshPro nameLabel;
		[SerializeField] private TMPro.TextMeshPro timeLabel;
		[SerializeField] private TMPro.TextMeshPro costLabel;

		protected override bool ValidateAndCacheData()
		{
			if (!base.ValidateAndCacheData())
			{
				return false;
			}
			string goodId;
			if (!data.TryGet<string>("good_id", out goodId))
			{
				return false;
			}
			GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);
			if (goodsDef == null)
			{
				return false;
			}
			if (nameLabel != null)
			{
				nameLabel.text = LocalizationUtils.Get(goodsDef.DisplayNameId);
			}
			if (timeLabel != null)
			{
				// The build time in seconds becomes a TimeSpan for the two-figure countdown text,
				// e.g. 90 seconds is passed as 1 minute 30 seconds.
				timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.FromSeconds(goodsDef.BaseTimeToBuild));
			}
			if (costLabel != null)
			{
				string resourceType;
				long amount;
				goodsDef.GetBuildCostData(out resourceType, out amount);
				// The label shows the amount alone, as a plain integer.
				costLabel.text = amount.ToString();
			}
			return true;
		}
	}
}
