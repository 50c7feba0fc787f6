using System.Collections.Generic;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Tooltips
{
	/// <summary>A tooltip with one text: "loc_id" (a localization id), with "loc_replacements". It closes on the next touch.</summary>
	public class BodyTooltip : BaseTooltip
	{
		[SerializeField] private TMPro.TextMeshPro bodyLabel;

		protected override bool ValidateAndCacheData()
		{
			if (!base.ValidateAndCacheData())
			{
				return false;
			}
			string locId;
			if (!data.TryGet<string>("loc_id", out locId) || string.IsNullOrEmpty(locId))
			{
				return false;
			}
			Dictionary<string, string> replacements;
			data.TryGet<Dictionary<string, string>>("loc_replacements", out replacements);
			if (bodyLabel != null)
			{
				bodyLabel.text = LocalizationUtils.Get(locId, replacements);
			}
			return true;
		}
	}
}
