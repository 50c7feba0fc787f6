using System.Linq;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.Tracking;

namespace Kitty.Managers
{
    /// <summary>
    /// Keeps the tracking counts that achievements read but no single action gives: the number of cats the player
    /// has unlocked (ActionTracker.TOTAL_CATS_UNLOCKED). A cat is unlocked when it has no unlock quest or that
    /// quest is completed (CharacterManager.IsCharacterUnlocked).
    /// </summary>
    public static class AchievementEvaluationManager
    {
        /// <summary>Called when something about one cat changed: recounts the unlocked cats if it is an unlocked cat.</summary>
        public static void EvaluateCatUnlocked(string characterId)
        {
            CharacterDef def = CharacterManager.GetDef(characterId);
            if (def != null && def.CharacterType == CharacterType.Cat && IsUnlocked(def))
            {
                EvaluateCatsUnlocked();
            }
        }

        /// <summary>Counts the unlocked cats and tracks the count when it changed.</summary>
        public static void EvaluateCatsUnlocked()
        {
            long count = CharacterManager.GetCharacterDefs(CharacterType.Cat).Count(IsUnlocked);
            if (count != ActionTracker.GetTrackCount(ActionTracker.TOTAL_CATS_UNLOCKED))
            {
                ActionTracker.Track(ActionTracker.TOTAL_CATS_UNLOCKED, count, false);
            }
        }

        private static bool IsUnlocked(CharacterDef def)
        {
            return string.IsNullOrEmpty(def.UnlockQuestId) || KittyQuestManager.IsQuestCompleted(def.UnlockQuestId);
        }
    }
}
