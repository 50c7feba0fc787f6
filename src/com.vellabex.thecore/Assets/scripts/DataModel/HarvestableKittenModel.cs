/*
 * Models a kitten that also keeps a timed reward id in its saved state. Its menu title is the
 * kitten's Name, and its subtitle and body come from localization ids built from the character
 * definition id.
 */
using System.Collections;
using System.Collections.Generic;
using gs;
using gs.log;
using gs.data;
using Kitty.Utils;

namespace Kitty.DataModel
{
	public class HarvestableKittenModel : BaseKittenModel
	{
		public const string TIMED_REWARD_ID_KEY = "trid";

		private const string TOOLTIP_SUBTITLE_STRING_FORMAT = "{0}_tt_subtitle";
		private const string TOOLTIP_DESCRIPTION_STRING_FORMAT = "{0}_description";

		private string cachedTimedRewardId;

		public HarvestableKittenModel(string id, IDictionary<string, object> stateData) : base(id, stateData)
		{

		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			// This runs from the base constructor, after the timestamp and name have been cached.
			TryGetStateProperty(TIMED_REWARD_ID_KEY, out cachedTimedRewardId);
		}

		public string TimedRewardId
		{
			get
			{
				return cachedTimedRewardId;
			}
			set
			{
				// Assigning the same id again skips the state write.
				if (cachedTimedRewardId == value)
				{
					return;
				}
				cachedTimedRewardId = value;
				SetStateProperty(TIMED_REWARD_ID_KEY, cachedTimedRewardId);
			}
		}

		public override string DescriptionMenuTitle
		{
			get
			{
				// This shows a custom name if one is stored, otherwise the localized default.
				return Name;
			}
		}

		public override string DescriptionMenuSubTitle
		{
			get
			{
				// A definition id of "x" looks up "x_tt_subtitle".
				return LocalizationUtils.Get(string.Format(TOOLTIP_SUBTITLE_STRING_FORMAT, Def.Id));
			}
		}

		public override string DescriptionMenuBody
		{
			get
			{
				return LocalizationUtils.Get(string.Format(TOOLTIP_DESCRIPTION_STRING_FORMAT, Def.Id));
			}
		}
	}

}
