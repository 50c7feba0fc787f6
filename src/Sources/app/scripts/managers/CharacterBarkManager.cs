/*
 * Keeps a static table of bark definitions keyed by character id. LoadDefs fills it from the
 * "characterbark" config section, and Dispose empties it. CanShowCharacterBark decides whether a
 * character may bark, from unlock state, player level and quest progress. GetCharacterLocString
 * and GetCharacterAnimation pick random content from the def's locked or unlocked set. LoadDefs
 * must run before any lookup.
 */
using Core;
using Core.Extensions;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Utils;
using gs;
using gs.data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Managers
{
	public static class CharacterBarkManager
	{
		public const string CHARACTER_BARK_KEY = "characterbark";

		private static Dictionary<string, CharacterBarkDef> characterBarkDefs = new Dictionary<string, CharacterBarkDef>();
		/// <summary>
		/// Shared across calls and refilled by every GetCharacterLocString call, so it holds only
		/// the entries from the most recent call.
		/// </summary>
		private static WeightedRandomizer<string> locStringsRandomizer = new WeightedRandomizer<string>();

		public static void LoadDefs()
		{
			var barkData = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, CHARACTER_BARK_KEY);
			foreach (string defId in barkData.Keys)
			{
				// Each def is built from its id alone; Add throws on a key already present, so
				// Dispose must clear the table before LoadDefs runs again.
				characterBarkDefs.Add(defId, new CharacterBarkDef(defId));
			}
		}

		public static void Dispose()
		{
			characterBarkDefs.Clear();
		}

		public static CharacterBarkDef GetCharacterBarkDef(string characterId)
		{
			CharacterBarkDef def;
			// TryGetValue leaves def null for an unknown id, so callers get null rather than an
			// exception.
			characterBarkDefs.TryGetValue(characterId, out def);
			return def;
		}

		public static Dictionary<string, CharacterBarkDef> GetCharacterBarkDefs()
		{
			return characterBarkDefs;
		}

		public static bool CanShowCharacterBark(Character character)
		{
			if (character == null)
				return false;
			if (CharacterManager.IsCharacterUnlocked(character) && BuildingManager.IsBuildingUnlockedAndUseable(character.CharacterDef.AssociatedBuildingId))
				return false;

			var characterBarkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);
			if (characterBarkDef == null)
				return false;

			// A bound of zero or less means no bound; e.g. MinLevel 5 and MaxLevel 0 allow barks
			// from level 5 upward with no cap.
			if (characterBarkDef.MinLevel > 0 && PlayerModel.Instance.Level < characterBarkDef.MinLevel)
				return false;
			if (characterBarkDef.MaxLevel > 0 && PlayerModel.Instance.Level > characterBarkDef.MaxLevel)
				return false;
			// Together these checks show the bark only after the start quest is completed and
			// before the end quest is; an empty quest id skips its check.
			if (!string.IsNullOrEmpty(characterBarkDef.QuestStartRequirement) && !KittyQuestManager.IsQuestCompleted(characterBarkDef.QuestStartRequirement))
				return false;
			if (!string.IsNullOrEmpty(characterBarkDef.QuestEndRequirement) && KittyQuestManager.IsQuestCompleted(characterBarkDef.QuestEndRequirement))
				return false;

			return true;
		}

		public static string GetCharacterLocString(Character character, bool locked)
		{
			var characterBarkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);
			if (characterBarkDef == null)
				return null;

			// Cleared first so entries from a previous character are not drawn; each dictionary
			// value is passed as that loc id's weight.
			locStringsRandomizer.ClearEntries();
			var locIdDict = locked ? characterBarkDef.LockedLocIds : characterBarkDef.UnlockedLocIds;
			foreach (var locIdPair in locIdDict)
			{
				locStringsRandomizer.AddEntry(locIdPair.Key, locIdPair.Value);
			}
			return LocalizationUtils.Get(locStringsRandomizer.GetRandomEntry(), null);
		}

		public static string GetCharacterAnimation(Character character, bool locked)
		{
			var characterBarkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);
			if (characterBarkDef == null)
				return null;

			var animList = locked ? characterBarkDef.LockedAnimationNames : characterBarkDef.UnlockedAnimationNames;
			if (animList.Count == 0)
				return null;

			// The int overload of Range excludes its max, so the index falls in 0..Count-1.
			int randomIndex = UnityEngine.Random.Range(0, animList.Count);
			return animList[randomIndex];
		}
	}
}
