using System.Collections.Generic;
using Core;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Tooltips
{
	/// <summary>
	/// A tooltip with a header and a body: "header_loc_id" and "body_loc_id" (localization ids, or texts already
	/// localized), the body's replacements in "body_loc_replacements". Without a body only the header shows. It closes
	/// on the next touch (TooltipManager).
	/// </summary>
	public class HeaderBodyTooltip : BaseTooltip
	{
		[SerializeField] private TMPro.TextMeshPro headerLabel;
		[SerializeField] private TMPro.TextMeshPro bodyLabel;

		protected override bool ValidateAndCacheData()
		{
			if (!base.ValidateAndCacheData())
			{
				return false;
			}
			string header;
			data.TryGet<string>("header_loc_id", out header);
			string body;
			data.TryGet<string>("body_loc_id", out body);
			if (string.IsNullOrEmpty(header) && string.IsNullOrEmpty(body))
			{
				return false;
			}
			Dictionary<string, string> replacements;
			data.TryGet<Dictionary<string, string>>("body_loc_replacements", out replacements);
			SetText(headerLabel, string.IsNullOrEmpty(header) ? null : LocalizationUtils.Get(header));
			SetText(bodyLabel, string.IsNullOrEmpty(body) ? null : LocalizationUtils.Get(body, replacements));
			return true;
		}

		private static void SetText(TMPro.TextMeshPro label, string text)
		{
			if (label != null)
			{
				label.gameObject.SetActive(text != null);
				label.text = text ?? string.Empty;
			}
		}
	}
}
