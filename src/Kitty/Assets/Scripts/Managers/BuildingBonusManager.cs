/*
 * Answers questions about building bonus levels from a config-loaded BuildingBonusesDef; LoadDefs
 * must run before any other member, since they all read that field, and Dispose clears it along
 * with every event subscriber. Each building has an ordered bonus curve, and its model's
 * BuildingBonusLevel counts how many entries are unlocked. Entries before that index are active
 * bonuses, and entries from it onward are the upcoming requirements. SetBuildingBonusLevel moves
 * the level, grants auto-bonuses and raises BuildingBonusLevelChanged. The value helpers apply an
 * active entry's percentage to a base value, and RollBonusChance either consumes an auto-bonus or
 * rolls against the entry's percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using gs;

using Core;
using Kitty.DataModel;
using Kitty.DataModel.Fishing;
using Kitty.GameStates.World.Buildings;
using Kitty.Utils;

namespace Kitty.Managers
{
    public static class BuildingBonusManager
    {
        private readonly static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        #region Constants + Public Properties

        /// <summary>
        /// Bonus type ids in the form compared against an entry's BonusTypeId by the
        /// buildingBonusType and bonusType lookups below.
        /// </summary>
        public const string ORDER_INCREASED_CURRENCY = "order-increased-currency";
        public const string ORDER_INCREASED_XP       = "order-increased-xp";
        public const string PRODUCTION_INCREASED_XP  = "production-increased-xp";
        public const string PRODUCTION_DECREASED_TIME = "production-decreased-time";
        public const string EXTRA_PRODUCTION_CHANCE  = "production";
        #endregion

        /// <summary>
        /// Raised at the end of SetBuildingBonusLevel, even for buildings with no bonus definition.
        /// </summary>
        public static event Action<BaseBuilding> BuildingBonusLevelChanged;

        #region Fields

        /// <summary>
        /// Null until LoadDefs runs and again after Dispose.
        /// </summary>
        private static BuildingBonusesDef def;

        #endregion

        #region Properties

        /// <summary>
        /// Keeps only buildings with a non-null curve, ordered by SortIndex. The query is lazy, so
        /// each enumeration reads the current def.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, BuildingBonusDef>> ValidBuildings
        {
            get
            {
                return def.BuildingBonuses
                    .Where(kvp => kvp.Value != null && kvp.Value.BonusCurve != null)
                    .OrderBy(kvp => kvp.Value.SortIndex);
            }
        }

        public static bool BuildingUpgradesAvailable
        {
            get
            {
                // True when any valid building has a curve entry past its current level. A
                // building id not found in BuildingManager logs an error, yields null, and so
                // counts as unavailable.
                return ValidBuildings.Any(x =>
                {
                    BuildingBonusReqVO requirement = BuildingBonusManager.FindNextBuildingBonusReqVO(x.Key);

                    bool available = (requirement != null);
                    return available;
                });
            }
        }

        #endregion

        #region Static Constructor

        public static void LoadDefs()
        {
            def = new BuildingBonusesDef(KittyDataManager.Config);
        }

        public static void Dispose()
        {
            // Clearing the event drops every subscriber, so a later LoadDefs starts with none
            // attached.
            def = null;
            BuildingBonusLevelChanged = null;
        }

        #endregion

        #region Building Bonus Logic

        // Levels a bonus. Assumes a requirement is being met, to pass through callback
        public static void SetBuildingBonusLevel(BaseBuilding building, int bonusLevel)
        {
            // Auto-bonuses are granted only when a definition with a curve exists. The level
            // itself is stored and the event raised in every case.
            BuildingBonusDef bonusDef;
            if (def.BuildingBonuses.TryGetValue(building.Id, out bonusDef) && bonusDef.BonusCurve != null)
            {
                // Give auto bonuses from levelling up
                int oldBonusLevel = building.Model.BuildingBonusLevel;
                // Selects the entries unlocked by this change. With oldBonusLevel 2 and bonusLevel
                // 5, Skip(2).Take(3) yields the entries at indices 2, 3 and 4. A lower or equal
                // new level gives a Take of zero or less, so nothing is granted and existing auto
                // flags are left set.
                IEnumerable<BuildingBonusCurveEntryDef> bonuses = bonusDef.BonusCurve.Skip(oldBonusLevel).Take(bonusLevel - oldBonusLevel);

                // Distinct sets each auto-bonus type once, even when several unlocked entries
                // share it. The flag stays set until RollBonusChance consumes it.
                foreach (string bonusType in bonuses
                    .Where(entry => entry.BonusType.AutoBonusOnLevelUp)
                    .Select(entry => entry.BonusTypeId)
                    .Distinct())
                {
                    building.Model.SetAutoBonus(bonusType, true);
                }
            }

            building.Model.BuildingBonusLevel = bonusLevel;

            if (BuildingBonusLevelChanged != null)
            {
                BuildingBonusLevelChanged(building);
            }
        }

        /// <summary>
        /// Gets the building bonus curve so UI elements can get the details.
        /// </summary>
        public static IList<BuildingBonusCurveEntryDef> GetBuildingBonusCurve(string buildingId)
        {
            BuildingBonusDef bonusDef;
            // Unknown buildings give null. A known building whose definition has no curve also
            // returns null, via BonusCurve.
            if (!def.BuildingBonuses.TryGetValue(buildingId, out bonusDef))
            {
                return null;
            }

            return bonusDef.BonusCurve;
        }

        public static bool BuildingHasBonus(string buildingId)
        {
            BuildingBonusDef bonusDef;
            if (!def.BuildingBonuses.TryGetValue(buildingId, out bonusDef))
            {
                return false;
            }
            bool hasBonus = bonusDef.BonusCurve.IsNotEmpty();
            return hasBonus;
        }

        /// <summary>
        /// Gets the basic data from the config about what upgrades a given building.
        /// </summary>
        public static BuildingBonusDef GetBaseBuildingBonusDef(string buildingId)
        {
            BuildingBonusDef bonusDef;
            if (!def.BuildingBonuses.TryGetValue(buildingId, out bonusDef))
            {
                return null;
            }

            return bonusDef;
        }

        public static BuildingBonusReqVO FindNextBuildingBonusReqVO(string buildingId)
        {
            // Resolves the id to a live building. A missing building is logged and treated as
            // having no next requirement.
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find BaseBuilding with id '{0}'!", buildingId);
                return null;
            }
            return FindNextBuildingBonusReqVO(building);

        }

        public static BuildingBonusReqVO FindNextBuildingBonusReqVO(BaseBuilding building)
        {
            // The first upcoming requirement is the one for the next level. It is null at the end
            // of the curve or when the definition is missing.
            return GetNextBuildingBonusReqVOs(building).FirstOrDefault();
        }

        public static IEnumerable<BuildingBonusReqVO> GetNextBuildingBonusReqVOs(BaseBuilding building)
        {
            BuildingBonusDef bonusDef;
            if (!def.BuildingBonuses.TryGetValue(building.Id, out bonusDef) || bonusDef.BonusCurve == null)
            {
                logger.Error("Could not find BuildingBonusDef for building with id '{0}'!", building.Id);
                return Enumerable.Empty<BuildingBonusReqVO>();
            }

            // For a 4-entry curve at level 1, entries 1 to 3 become requirements, each carrying
            // the definition's ItemId, that entry's Requirement and the building id. The query is
            // lazy, so the level is read when it is enumerated, not when this method returns.
            return bonusDef.BonusCurve
                .Skip(building.Model.BuildingBonusLevel)
                .Select(bonus => new BuildingBonusReqVO(bonusDef.ItemId, bonus.Requirement, building.Id));
        }

        public static BuildingBonusCurveEntryDef FindNextBuildingBonusDef(string buildingId)
        {
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find BaseBuilding with id '{0}'!", buildingId);
                return null;
            }

            return FindNextBuildingBonusDef(building);
        }

        public static BuildingBonusCurveEntryDef FindNextBuildingBonusDef(BaseBuilding building)
        {
            // A null building throws here, whereas the string overload logs and returns null for
            // an unknown id.
            if (building == null)
            {
                throw new ArgumentNullException("building");
            }

            BuildingBonusDef bonusDef;
            if (!def.BuildingBonuses.TryGetValue(building.Id, out bonusDef) || bonusDef.BonusCurve == null)
            {
                logger.Error("Could not find BuildingBonusDef for building with id '{0}'!", building.Id);
                return null;
            }

            int currentBonusLevel = building.Model.BuildingBonusLevel;

            // The entry at index currentBonusLevel is the next one to unlock. Past the end of the
            // curve, FirstOrDefault gives null, which is only logged at debug level.
            var nextBonusLevel = bonusDef.BonusCurve.Skip(currentBonusLevel).FirstOrDefault();
            if (nextBonusLevel == null)
            {
                logger.Debug("There is no bonus level after the current level '{0}'.", currentBonusLevel);
            }
            return nextBonusLevel;
        }

        public static BuildingBonusTypeDef FindNextBuildingBonusTypeDef(string buildingId)
        {
            BuildingBonusCurveEntryDef nextBonusLevel = FindNextBuildingBonusDef(buildingId);
            if (nextBonusLevel != null)
            {
                // This local shadows the static def field inside this block.
                BuildingBonusTypeDef def = nextBonusLevel.BonusType;

                if (def == null)
                {
                    logger.Error("Could not find BuildingBonusTypeDef with id '{0}'!", nextBonusLevel.BonusTypeId);
                    return null;
                }

                return def;
            }

            return null;
        }

        public static bool CanAffordNextBuildingBonus(BaseBuilding building)
        {
            if (building == null)
            {
                throw new ArgumentNullException("building");
            }

            // With no next level, because the curve is maxed or the definition is missing, there
            // is nothing to afford.
            BuildingBonusReqVO bonusReq = FindNextBuildingBonusReqVO(building);
            if (bonusReq == null)
            {
                return false;
            }

            //Getting a references to the items to consume
            //we need to consider all items that count towards the required value
            IEnumerable<FishItemDef> consumerItems = new FishItemDef[]{ItemManager.GetItemDef<FishItemDef>(bonusReq.ItemId)}.Concat(FishingManager.GetWildcardFishItemDefs()).Distinct();
            
            //I can sum all my items by multiplying how many I have by their value, then aggregating that
            //if I have an amount of points greater than or equal to the required points, I can afford the bonus level
            long fishAmount = consumerItems.Sum(fish => InventoryManager.InventoryItemCount(fish.Id) * fish.FeedingValue);

            // Compares feeding-value points, not item counts. Distinct above counts an item that
            // is both the required fish and a wildcard only once. Example: 10 of the required fish
            // at FeedingValue 2 plus 3 wildcards at FeedingValue 5 give 35 points. Against
            // ItemAmount 50 minus a BuildingBonusAmount of 20, 30 points are needed, so the result
            // is true.
            return fishAmount >= bonusReq.ItemAmount - building.Model.BuildingBonusAmount;
        }

        public static bool CanAffordNextBuildingBonus(string buildingId)
        {
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find BaseBuilding with id '{0}'!", buildingId);
                return false;
            }

            return CanAffordNextBuildingBonus(building);
        }

        public static IEnumerable<BuildingBonusCurveEntryDef> GetActiveBuildingBonuses(BaseBuilding building)
        {
            if (building == null)
            {
                throw new ArgumentNullException("building");
            }

            BuildingBonusDef bonusDef;
            if (!def.BuildingBonuses.TryGetValue(building.Id, out bonusDef) || bonusDef.BonusCurve == null)
            {
                logger.Warn("Could not find BuildingBonusDef for building with id '{0}'!", building.Id);
                return Enumerable.Empty<BuildingBonusCurveEntryDef>();
            }

            // Take keeps only unlocked entries. GroupBy keeps types in first-appearance order, and
            // Last picks the latest unlocked entry of each type, so a later entry replaces an
            // earlier one. At level 3 with entries [xp 5, time 10, xp 15], the result is xp 15 and
            // time 10.
            return bonusDef.BonusCurve
                .Take(building.Model.BuildingBonusLevel)
                .GroupBy(entry => entry.BonusTypeId)
                .Select(group => group.Last());
        }

        public static IEnumerable<BuildingBonusCurveEntryDef> GetActiveBuildingBonuses(string buildingId)
        {
            var building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find BaseBuilding with id '{0}'!", buildingId);
                return Enumerable.Empty<BuildingBonusCurveEntryDef>();
            }
            return GetActiveBuildingBonuses(building);
        }

        public static BuildingBonusTypeDef GetBuildingBonusTypeDef(string buildingBonusTypeId)
        {
            BuildingBonusTypeDef bonusTypeDef;
            // An unknown type id is logged and gives null.
            if (!def.BonusTypes.TryGetValue(buildingBonusTypeId, out bonusTypeDef))
            {
                logger.Error("Could not find BuildingBonusTypeDef with id '{0}'!", buildingBonusTypeId);
                return null;
            }

            return bonusTypeDef;
        }

        public static IEnumerable<BaseBuilding> GetActiveBuildingsWithBonuses()
        {
            // Drops buildings whose curve is empty and buildings that BuildingManager does not
            // return.
            return def.BuildingBonuses
                .Where(kvp => kvp.Value.BonusCurve.IsNotEmpty())
                .Select(kvp => BuildingManager.GetBuilding(kvp.Key))
                .Where(building => building != null);
        }

        public static IEnumerable<BuildingBonusVO> GetActiveBuildingVOsWithBonuses()
        {
            return GetActiveBuildingsWithBonuses().Select(building => new BuildingBonusVO(building));
        }

        public static BuildingBonusCurveEntryDef GetActiveBonusOfType(BaseBuilding building, string buildingBonusType)
        {
            if (building == null)
            {
                throw new ArgumentNullException("building");
            }

            // Because GetActiveBuildingBonuses already keeps one entry per type, there is at most
            // one match here.
            var bonus = GetActiveBuildingBonuses(building)
                .FirstOrDefault(entry => entry.BonusTypeId == buildingBonusType);

            return bonus;
        }

        public static BuildingBonusCurveEntryDef GetActiveBonusOfType(string buildingId, string buildingBonusType)
        {
            var building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find BaseBuilding with id '{0}'!", buildingId);
                return null;
            }
            return GetActiveBonusOfType(building, buildingBonusType);
        }

        public static float GetBonusModifiedValue(string buildingId, string buildingBonusType, float baseValue)
        {
            var activeBonus = GetActiveBonusOfType(buildingId, buildingBonusType);

            // With no active bonus, the base value comes back unrounded. A modified value is
            // always rounded up by CalculateModifiedBonus.
            float modifiedValue = activeBonus != null
                ? CalculateModifiedBonus(baseValue, activeBonus.BonusValue)
                : baseValue;
            return modifiedValue;
        }

        public static float GetBonusModifiedItemValue(string goodId, string buildingBonusType, float baseValue)
        {
            // This local shadows the static def field. An unknown good returns the base value
            // unchanged.
            var def = GoodsManager.GetGoodsDef(goodId);
            if (def == null)
            {
                return baseValue;
            }

            // Every building in the good's required group is considered, and each one is looked up
            // again by id.
            var buildingsWithBonus = BuildingManager.GetBuildingsOfGroup(def.RequiredBuildingGroup);

            // Find all the bonus curve entries that are
            // (a) in buildings that produce this good, and
            // (b) are of the right type for this bonus
            var activeBonuses = buildingsWithBonus
                .Select(building => GetActiveBonusOfType(building.Id, buildingBonusType))
                .Where(bonus => bonus != null);

            // Get the active bonus with the highest numeric value (disregarding plus/minus, of course)
            var highestActiveBonus = activeBonuses
                .OrderByDescending(bonus => Math.Abs(bonus.BonusValue))
                .FirstOrDefault();

            float modifiedValue = (highestActiveBonus != null
                ? CalculateModifiedBonus(baseValue, highestActiveBonus.BonusValue)
                : baseValue);

            return modifiedValue;
        }

        public static bool RollBonusChance(BaseBuilding building, string bonusType, System.Random rng = null)
        {
            bool result = false;
            var bonus = GetActiveBonusOfType(building.Id, bonusType);
            if (bonus != null)
            {
                //check for auto bonuses first.
                //we do not want to roll a chance in this case, the bonus is certain
                if (bonus.BonusType.AutoBonusOnLevelUp && building.Model.HasAutoBonus(bonusType))
                {
                    result = true;

                    //reset the auto-bonus for this bonus type.
                    building.Model.SetAutoBonus(bonusType, false);
                }
                else
                {
                    //otherwise, we should roll the bonus chance randomly
                    rng = rng ?? new System.Random();
                    // BonusValue is a percentage. NextDouble()*100 lies in [0, 100), so a value of
                    // 25 succeeds when the roll is under 25. A value of 100 or more always
                    // succeeds, and 0 or less never does.
                    result |= bonus.BonusValue > rng.NextDouble() * 100;
                }
            }
            return result;
        }

        private static float CalculateModifiedBonus(float baseValue, float modifierPercentage)
        {
            // Base 10 with +15 gives 11.5, rounded up to 12. Base 10 with -30 gives exactly 7.
            // Ceiling rounds toward positive infinity, so a negative result of -1.5 becomes -1.
            float calculatedBonus = baseValue + baseValue * (modifierPercentage/100f);
            return (float) Math.Ceiling(calculatedBonus);
        }

        public static string GetBuildingIdFromBonusReqItemId(string itemId)
        {
            // Returns the key of the first building whose bonus ItemId matches the item. With no
            // match the result is null and an error is logged.
            var buildingId = def.BuildingBonuses
                .Where(kvp => kvp.Value.ItemId == itemId)
                .Select(kvp => kvp.Key)
                .FirstOrDefault();

            if (buildingId == null)
            {
                logger.Error("Could not find BuldingId associated with Bonus Req Item Id '{0}'!", itemId);
            }

            return buildingId;
        }

        #endregion
    }
}
