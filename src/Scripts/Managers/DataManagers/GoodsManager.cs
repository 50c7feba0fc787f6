/*
 * Answers gameplay questions about goods on top of the item definitions: total build time
 * including ingredients, whether the inventory holds a recipe, which goods a level or building
 * group unlocks, and whether a good can be produced at all. LoadDefs fills a shared static list of
 * per-good times sorted ascending, and Dispose empties it. Ingredient checks read counts from
 * InventoryManager. Production and build-time checks walk ingredient chains recursively and skip a
 * good listed as its own ingredient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using gs.log;
using UnityEngine;

namespace Kitty.Managers
{
    public static class GoodsManager
    {
        public class GoodsBuildTime
        {
            public string goodsId;
            public uint buildTime;

            public GoodsBuildTime(string goodsId, uint buildTime)
            {
                this.goodsId = goodsId;
                this.buildTime = buildTime;
            }

            /// <summary>
            /// Comparison for List.Sort that orders by ascending build time. Ties return 0, and
            /// List.Sort is not stable, so equal times keep no set order.
            /// </summary>
            public static int Sort(GoodsBuildTime a, GoodsBuildTime b)
            {
                if (a.buildTime < b.buildTime)
                {
                    return -1;
                }
                else if (a.buildTime > b.buildTime)
                {
                    return 1;
                }

                return 0;
            }

        }
        private static List<GoodsBuildTime> goodsBuildTimes = new List<GoodsBuildTime>();


        public static void LoadDefs()
        {
            CalculateGoodsBuildTimes();
        }

        public static void Dispose()
        {
            goodsBuildTimes.Clear();
        }

        private static void CalculateGoodsBuildTimes()
        {
            goodsBuildTimes.Clear();

            IEnumerable<GoodsDef> goodsDefs = GetGoodsDefs();
            // Select is lazy and runs inside ToList before the assignment, so goodsBuildTimes is
            // still the cleared list during each call here. Every ingredient time therefore comes
            // from the recursive path.
            goodsBuildTimes = goodsDefs.Select(goodsDef => new GoodsBuildTime(goodsDef.Id, CalculateGoodBuildTime(goodsDef, 1))).ToList();
            goodsBuildTimes.Sort(GoodsBuildTime.Sort);
        }

        /// <summary>
        /// Adds BaseTimeToBuild times count to the time of each ingredient other than the good
        /// itself, scaled by its amount and by count. That time comes from goodsBuildTimes when
        /// listed and is otherwise computed recursively with the multiplied count. Example: A takes
        /// 10 and needs 2 B, B takes 5 and needs 3 C, C takes 4. B at count 2 is 10 plus C at count
        /// 6, which is 24, so B is 34 and A is 44. A null def, such as an unknown id, adds 0.
        /// </summary>
        private static uint CalculateGoodBuildTime(GoodsDef def, int count = 1)
        {
            if (def == null)
            {
                return 0;
            }

            // Convert.ToUInt32 throws OverflowException for a negative product or one above
            // uint.MaxValue.
            uint totalTime = Convert.ToUInt32(def.BaseTimeToBuild * count);
            bool didFindIngredientTime = false;
            foreach (KeyValuePair<string, long> ingredient in def.IngredientsRequirement)
            {
                // Skipping a self-listed ingredient stops the recursion from calling itself on the
                // same def.
                if (ingredient.Key == def.Id)
                {
                    continue;
                }

                didFindIngredientTime = false;
                for (int i = 0; i < goodsBuildTimes.Count; i++)
                {
                    if (goodsBuildTimes[i].goodsId == ingredient.Key)
                    {
                        totalTime += Convert.ToUInt32(goodsBuildTimes[i].buildTime * ingredient.Value * count);
                        didFindIngredientTime = true;
                        break;
                    }
                }
                if (!didFindIngredientTime)
                {
                    totalTime += CalculateGoodBuildTime(GetGoodsDef(ingredient.Key), (int)(ingredient.Value * count));
                }
            }

            return totalTime;
        }

        /// <summary>
        /// An unknown id gives false and no ingredients gives true. Otherwise each inventory count
        /// must reach its amount; a self-listed ingredient is checked here too.
        /// </summary>
        public static bool GoodMeetsIngredientRequirements(string goodDefId)
        {
            GoodsDef def = GetGoodsDef(goodDefId);
            if (def == null)
            {
                return false;
            }
            if (def.IngredientsRequirement.Count == 0)
            {
                return true;
            }

            foreach (KeyValuePair<string, long> currIngredient in def.IngredientsRequirement)
            {
                if (InventoryManager.InventoryItemCount(currIngredient.Key) < currIngredient.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists only shortfalls: needing 5 with 2 in inventory yields (id, 3). The list is empty
        /// for an unknown id, for no ingredients, or when all amounts are met.
        /// </summary>
        public static List<KeyValuePair<string, long>> GetMissingIngredientsRequirements(string goodDefId)
        {
            List<KeyValuePair<string, long>> result = new List<KeyValuePair<string, long>>();
            GoodsDef def = GetGoodsDef(goodDefId);
            if (def == null)
            {
                return result;
            }
            if (def.IngredientsRequirement.Count == 0)
            {
                return result;
            }

            foreach (KeyValuePair<string, long> currIngredient in def.IngredientsRequirement)
            {
                long count = InventoryManager.InventoryItemCount(currIngredient.Key);
                if (count < currIngredient.Value)
                {
                    result.Add(new KeyValuePair<string, long>(currIngredient.Key, currIngredient.Value - count));
                }
            }
            return result;
        }

        public static void ConsumeIngredientsForGood(string goodDefId, string category, string src)
        {
            // Everything is checked before anything is removed, so items are removed only when
            // every amount is available.
            if (GoodMeetsIngredientRequirements(goodDefId) == false)
            {
                return;
            }

            GoodsDef def = GoodsManager.GetGoodsDef(goodDefId);
            foreach (KeyValuePair<string, long> currIngredient in def.IngredientsRequirement)
            {
                InventoryManager.RemoveConsumedItem(currIngredient.Key, currIngredient.Value, category, "Use", src, goodDefId);
            }
        }

        /// <summary>
        /// Matches the level exactly, so this returns the goods unlocked at that level, not all
        /// goods at or below it.
        /// </summary>
        public static List<GoodsDef> GetAllUnlockedGoodsAtAccountLevel(long accountLevel)
        {
            List<GoodsDef> result = new List<GoodsDef>();

            foreach (GoodsDef goodsDef in GetGoodsDefs())
            {
                if (goodsDef.RequiredAccountLevel == accountLevel)
                {
                    result.Add(goodsDef);
                }
            }
            return result;
        }

        /// <summary>
        /// Needs a known id, enough player level, and a building of the good's group that is
        /// unlocked and usable. Only the first such building is inspected: missing characters, or a
        /// quest lock while quests are not skipped, give false even if another match would pass.
        /// Each ingredient other than the good itself must be producible in turn.
        /// </summary>
        public static bool CanGoodBeProduced(string goodId)
        {
            if (string.IsNullOrEmpty(goodId))
            {
                return false;
            }
            GoodsDef goodsDef = ItemManager.GetItemDef<GoodsDef>(goodId);
            if (goodsDef == null)
            {
                return false;
            }
            if (PlayerModel.Instance.Level < goodsDef.RequiredAccountLevel)
            {
                return false;
            }

            List<BaseBuilding> matches = BuildingManager.GetBuildingsOfGroup(GetBuildingGroupForGood(goodId));
            if (matches.Count == 0)
            {
                return false;
            }

            BaseBuilding building = null;
            foreach (BaseBuilding match in matches)
            {
                if (BuildingManager.IsBuildingUnlockedAndUseable(match.Model.Id))
                {
                    building = match;
                    break;
                }
            }

            if (building == null ||
                building.Model.BuildingDef.RequiredCharacters.Any(id => CharacterManager.GetCharacter(id) == null) ||
                (!PlayerModel.SkipQuests && building.IsQuestLocked))
            {
                return false;
            }

            foreach (string ingredientDefId in goodsDef.IngredientsRequirement.Keys)
            {
                if (ingredientDefId == goodId)
                {
                    continue;
                }

                if (!CanGoodBeProduced(ingredientDefId))
                {
                    return false;
                }
            }

            return true;
        }

        public static GoodsDef GetGoodsDef(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return ItemManager.GetItemDef<GoodsDef>(id);
        }

        public static IEnumerable<GoodsDef> GetGoodsDefs()
        {
            return ItemManager.GetItemDefs<GoodsDef>();
        }

        /// <summary>
        /// The shared list itself, sorted by build time; it is empty before LoadDefs and after
        /// Dispose.
        /// </summary>
        public static List<GoodsBuildTime> AllGoodsBuildTimes
        {
            get
            {
                return goodsBuildTimes;
            }
        }

        public static List<GoodsDef> GetGoodsDefsForBuildingGroup(string buildingGroup)
        {
            List<GoodsDef> result = new List<GoodsDef>();
            foreach (GoodsDef goodsDef in GetGoodsDefs())
            {
                if (goodsDef.RequiredBuildingGroup == buildingGroup)
                {
                    result.Add(goodsDef);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for an empty or unknown id.
        /// </summary>
        public static string GetBuildingGroupForGood(string id)
        {
            GoodsDef goodsDef = GetGoodsDef(id);
            return goodsDef != null ? goodsDef.RequiredBuildingGroup : null;
        }

    }
}
