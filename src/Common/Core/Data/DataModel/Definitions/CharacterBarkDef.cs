/*
 * Reads one character bark entry from the characterbark config branch: a level range, quest start
 * and end requirements, weighted localization ids for a locked and an unlocked state, and
 * animation names for each state. Numbered keys such as lockedlocid1 and lockedlocid2 are walked
 * upward from 1 until the first gap, so entries must be numbered without holes. Everything is read
 * once in the constructor and exposed through getters that hand out the cached collections
 * themselves.
 */
using System.Collections.Generic;
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
	public class CharacterBarkDef : BaseDefinition
	{
		private static Logger logger = gs.LoggerFactory.GetLogger <CharacterBarkDef>();

		public const string CONFIG_PATH = "characterbark";
		public const string CHARACTER_ID_KEY = "characterid";
		public const string MIN_LEVEL_KEY = "minlevel";
		public const string MAX_LEVEL_KEY = "maxlevel";
		public const string QUEST_START_KEY = "queststartrequirement";
		public const string QUEST_END_KEY = "questendrequirement";
		public const string LOCKED_LOC_ID_KEY = "lockedlocid{0}";
		public const string LOCKED_LOC_WEIGHT_KEY = "lockedlocweight{0}";
		public const string UNLOCKED_LOC_ID_KEY = "unlockedlocid{0}";
		public const string UNLOCKED_LOC_WEIGHT_KEY = "unlockedlocweight{0}";
		public const string LOCKED_ANIM_NAME_KEY = "lockedanimname{0}";
		public const string UNLOCKED_ANIM_NAME_KEY = "unlockedanimname{0}";

		private int cachedMinLevel;
		private int cachedMaxLevel;
		private string cachedQuestStartRequirement;
		private string cachedQuestEndRequirement;
		private Dictionary<string, float> cachedLockedLocIds = new Dictionary<string, float>();
		private Dictionary<string, float> cachedUnlockedLocIds = new Dictionary<string, float>();
		private List<string> cachedLockedAnimationNames = new List<string>();
		private List<string> cachedUnlockedAnimationNames = new List<string>();

		public CharacterBarkDef(string id) : base (id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;

			CacheGSData ();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			// Level and quest values are read without checking the result, so a missing key is not
			// logged here.
			TryGetConfigProperty(MIN_LEVEL_KEY, out cachedMinLevel);
			TryGetConfigProperty(MAX_LEVEL_KEY, out cachedMaxLevel);

			TryGetConfigProperty(QUEST_START_KEY, out cachedQuestStartRequirement);
			TryGetConfigProperty(QUEST_END_KEY, out cachedQuestEndRequirement);

			ParseLocIdsAndWeights(LOCKED_LOC_ID_KEY, LOCKED_LOC_WEIGHT_KEY, ref cachedLockedLocIds);
			// An empty map is logged as an error but does not stop construction.
			if (cachedLockedLocIds.Count == 0) 
			{
				logger.Error ("Bark {0} has no locked localization ids", id);
			}

			ParseLocIdsAndWeights(UNLOCKED_LOC_ID_KEY, UNLOCKED_LOC_WEIGHT_KEY, ref cachedUnlockedLocIds);
			if (cachedUnlockedLocIds.Count == 0) 
			{
				logger.Error ("Bark {0} has no unlocked localization ids", id);
			}

			ParseAnimationNames (LOCKED_ANIM_NAME_KEY, ref cachedLockedAnimationNames);
			ParseAnimationNames (UNLOCKED_ANIM_NAME_KEY, ref cachedUnlockedAnimationNames);
		}

		/// <summary>
		/// Fills the given map with id-to-weight pairs read from keys made by putting 1, 2, 3 and
		/// so on into the {0} slot of both key patterns.
		/// </summary>
		private void ParseLocIdsAndWeights (string locIdKey, string locWeightKey, ref Dictionary<string, float> locIdsAndWeightsMap)
		{
			int index = 1;
			while (true)
			{
				string locId; 
				float locWeight;

				string locIdConfigKey = string.Format (locIdKey, index);
				string locWeightConfigKey = string.Format (locWeightKey, index);

				// The loop stops as soon as either key of a pair is missing. With lockedlocid1,
				// lockedlocweight1 and lockedlocid2 present but lockedlocweight2 absent, only the
				// first pair is kept, and index 3 keys are never read.
				if (!TryGetConfigProperty (locIdConfigKey, out locId) || !TryGetConfigProperty (locWeightConfigKey, out locWeight))
				{
					break;
				}

				// Dictionary.Add throws if the same loc id appears at two indices, so ids must be
				// unique within one state.
				locIdsAndWeightsMap.Add (locId, locWeight);

				index++;
			}
		}

		/// <summary>
		/// Same numbering walk as ParseLocIdsAndWeights, but with one key per index; an empty
		/// result is not logged.
		/// </summary>
		private void ParseAnimationNames (string configKey, ref List<string> animationNamesList)
		{
			int index = 1;
			while (true)
			{
				string animationName;
				string configKeyWithIndex = string.Format (configKey, index);

				if (!TryGetConfigProperty (configKeyWithIndex, out animationName))
				{
					break;
				}

				animationNamesList.Add (animationName);

				index++;
			}
		}

		#region Properties

		public int MinLevel                           { get { return cachedMinLevel; } }
		public int MaxLevel                           { get { return cachedMaxLevel; } }
		public string QuestStartRequirement           { get { return cachedQuestStartRequirement; } }
		public string QuestEndRequirement             { get { return cachedQuestEndRequirement; } }
		public Dictionary<string, float> LockedLocIds { get { return cachedLockedLocIds; } }
		public Dictionary<string, float> UnlockedLocIds { get { return cachedUnlockedLocIds; } }
		public List<string> LockedAnimationNames      { get { return cachedLockedAnimationNames; } }
		public List<string> UnlockedAnimationNames    { get { return cachedUnlockedAnimationNames; } }

		#endregion
	}
}
