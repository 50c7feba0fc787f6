using Kitty.DataModel;
using Kitty.DataModel.Buildings;

namespace Kitty.Managers
{
    // The gating of items by level and quests.
    public static partial class ItemManager
    {
        /// <summary>
        /// Whether the player may get the item yet: goods and buildings need their level, buildings their quests
        /// in the required states, characters and land grants their unlock quest completed. Unknown items never.
        /// </summary>
        public static bool MeetsGatingRequirement(string itemId)
        {
            ItemDef def = GetItemDef(itemId);
            if (def == null)
            {
                return false;
            }
            int level = PlayerModel.Instance.Level;
            GoodsDef goods = def as GoodsDef;
            if (goods != null)
            {
                return goods.RequiredAccountLevel <= level;
            }
            BuildingDef building = def as BuildingDef;
            if (building != null)
            {
                if (building.RequiredLevel > level)
                {
                    return false;
                }
                if (PlayerModel.SkipQuests)
                {
                    return true;
                }
                for (int i = 0; i < building.RequiredUnlockedQuests.Length && i < building.RequiredQuestStates.Length; i++)
                {
                    if (KittyQuestManager.GetQuestState(building.RequiredUnlockedQuests[i]) < building.RequiredQuestStates[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            CharacterDef character = def as CharacterDef;
            if (character != null)
            {
                return QuestDone(character.UnlockQuestId);
            }
            LandGrantDef landGrant = def as LandGrantDef;
            if (landGrant != null)
            {
                return QuestDone(landGrant.UnlockedQuestId);
            }
            return true;
        }

        private static bool QuestDone(string questId)
        {
            return string.IsNullOrEmpty(questId) || PlayerModel.SkipQuests || KittyQuestManager.IsQuestCompleted(questId);
        }
    }
}
