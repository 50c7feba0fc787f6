/*
 * Fills a quest toaster: the heading is localized from "title_id", and the title comes from the
 * quest definition found for "quest_id". A release on the toaster runs the "on_tap_callback"
 * action before the base handler.
 */
using System;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Toaster
{
	/// <summary>A quest notice: its heading ("title_id", e.g. "new-quest") and the quest's title; a tap runs "on_tap_callback".</summary>
	public class QuestToaster : BaseToaster
	{
		[SerializeField] private TMPro.TextMeshPro headingLabel;
		[SerializeField] private TMPro.TextMeshPro questTitleLabel;

		public override string ToasterType
		{
			get { return ToasterTypes.QUEST; }
		}

		public override void Init(Core.PropertyContainer data)
		{
			base.Init(data);
			string titleId;
			if (headingLabel != null && data.TryGet<string>("title_id", out titleId))
			{
				headingLabel.text = LocalizationUtils.Get(titleId);
			}
			string questId;
			if (questTitleLabel != null && data.TryGet<string>("quest_id", out questId))
			{
				// The quest is looked up as a SubQuestDef; when none is found the title label is
				// cleared rather than left with an earlier text.
				SubQuestDef questDef = KittyQuestManager.GetQuestDef<SubQuestDef>(questId);
				questTitleLabel.text = questDef != null ? LocalizationUtils.Get(questDef.TitleId) : string.Empty;
			}
		}

		protected override void OnPress(bool isPressed)
		{
			if (!isPressed && Data != null && Data.ContainsKey("on_tap_callback"))
			{
				Action onTap = Data.Get<Action>("on_tap_callback");
				if (onTap != null)
				{
					onTap();
				}
			}
			base.OnPress(isPressed);
		}
	}
}
