/*
 * Models a bonus kitten that keeps a level in its saved state. Its menu title, subtitle and body
 * are built from localized strings, with placeholders replaced by the level or by the current
 * bonus percentage.
 */
using System.Collections;
using System.Collections.Generic;
using gs;
using gs.log;
using gs.data;
using System;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.Characters;

namespace Kitty.DataModel
{
	public class BonusKittenModel : BaseKittenModel
	{
		public const string CURRENT_LEVEL_KEY = "level";
		public const string KITTEN_DESCRIPTION_LOC_POSTFIX = "-desc";

		private int cachedCurrentLevel;

		public BonusKittenModel(string id, IDictionary<string, object> stateData) : base(id, stateData)
		{

		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			// This runs from the base constructor. When no level is stored, the setter both caches
			// 1 and writes it, so the state gains the key on first load.
			if (!TryGetStateProperty(CURRENT_LEVEL_KEY, out cachedCurrentLevel))
			{
				CurrentLevel = 1;
			}
		}

		public int CurrentLevel
		{
			get
			{
				return cachedCurrentLevel;
			}
			set
			{
				// Unlike Name, this writes to the state even when the value is unchanged.
				cachedCurrentLevel = value;
				SetStateProperty(CURRENT_LEVEL_KEY, cachedCurrentLevel);
			}
		}

		public override string DescriptionMenuTitle
		{
			get
			{
				string locId = "kitten-level";
				Dictionary<string, string> replacementMap = new Dictionary<string, string>();
				// For level 3, the text "3" replaces {LEVEL} in the localized string.
				replacementMap.Add("{LEVEL}", CurrentLevel.ToString());
				return LocalizationUtils.Get(locId, replacementMap);
			}
		}

		public override string DescriptionMenuSubTitle
		{
			get
			{
				return LocalizationUtils.Get("kitten-menu-subtitle");
			}
		}

		public override string DescriptionMenuBody
		{
			get
			{
				// Only the magnitude is shown, so a bonus of -15 is displayed as 15.
				float percentage = Math.Abs(KittenBonusManager.GetCurrentBonusPercentage(Def.BonusDefId));
				// The localization id is the bonus definition id with "-desc" appended.
				string locId = Def.BonusDefId + KITTEN_DESCRIPTION_LOC_POSTFIX;

				Dictionary<string, string> replacementMap = new Dictionary<string, string>();
				replacementMap.Add("{PERCENTAGE}", percentage.ToString());

				return LocalizationUtils.Get(locId, replacementMap);
			}
		}
	}
}
