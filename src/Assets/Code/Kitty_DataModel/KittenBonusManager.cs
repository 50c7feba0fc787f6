/*
 * Holds static kitten bonus definitions loaded from the "kittenbonuses" config section and maps
 * each one to the character that carries it. The bonus percentage comes from that character's
 * kitten model level, and item values are scaled by that percentage. LoadDefs must run before any
 * lookup, and Dispose empties both maps.
 */
namespace Kitty.Managers {
    using System.Collections.Generic;
    using System.Linq;

    using gs.log;
    using gs.data;

    using Kitty.DataModel;
    using Kitty.DataModel.Buildings;
    using Core;

    public static class KittenBonusManager {

        public const string KITTEN_BONUS_PROD_ANIMAL     = "kitten-bonus-prod-animal";
        public const string KITTEN_BONUS_PROD_FARM_TREE  = "kitten-bonus-prod-farm-tree";
        public const string KITTEN_BONUS_PROD_FOOD_FEED  = "kitten-bonus-prod-food-feed";
        public const string KITTEN_BONUS_PROD_FOOD_CRAFT = "kitten-bonus-prod-craft";
        public const string KITTEN_BONUS_QUEST_COIN      = "kitten-bonus-quest-coin";
        public const string KITTEN_BONUS_QUEST_XP        = "kitten-bonus-quest-xp";
        public const string KITTEN_BONUS_TRAIN_COIN      = "kitten-bonus-train-coin";
        public const string KITTEN_BONUS_TRAIN_XP        = "kitten-bonus-train-xp";
        public const string KITTEN_BONUS_MEWPS_COIN      = "kitten-bonus-mewps-coin";
        public const string KITTEN_BONUS_MEWPS_XP        = "kitten-bonus-mewps-xp";
        public const string KITTEN_BONUS_SHOP_DECORATIONS= "kitten-bonus-shop-decos";
        public const string KITTEN_BONUS_SHOP_BUILDINGS  = "kitten-bonus-shop-buildings";
        public const string KITTEN_BONUS_SHOP_ROADS      = "kitten-bonus-shop-roads";
        public const string KITTEN_BONUS_HARVESTABLE     = "kitten-bonus-harvestable";



        /// <summary>
        /// Keyed by each bonus's config key. LoadDefs uses Add, so calling it twice without Dispose
        /// in between throws on the repeated keys.
        /// </summary>
        static Dictionary<string, KittenBonusDef> kittenBonusDefMap = new Dictionary<string, KittenBonusDef>();
        /// <summary>
        /// Replaced as a whole by LoadDefs, with one entry per loaded def.
        /// </summary>
        static Dictionary<KittenBonusDef, CharacterDef> characterDefsByBonus = new Dictionary<KittenBonusDef, CharacterDef>();

        public static void LoadDefs() {
            var kittenBonusDefsData = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "kittenbonuses");
            foreach(var bonusDef in kittenBonusDefsData.Keys) {
                KittenBonusDef def = new KittenBonusDef(bonusDef);
                kittenBonusDefMap.Add(bonusDef, def);
            }

            // Runs after every def has been created, looking up each def's character through
            // KittenManager by the def's id.
            characterDefsByBonus = kittenBonusDefMap.ToDictionary(kvp => kvp.Value, kvp => KittenManager.GetCharacterDefByBonusId(kvp.Key));
        }

        public static void Dispose(){
            kittenBonusDefMap.Clear ();
            characterDefsByBonus.Clear ();
        }

        public static KittenBonusDef GetBonusDef(string id) {
            if(!kittenBonusDefMap.ContainsKey(id)) {
                return null;
            }
            return kittenBonusDefMap[id];
        }

        /// <summary>
        /// Returns the first def whose BuildingTypes contains the given type, or null if none does.
        /// When several match, enumeration order of the map decides which one is returned.
        /// </summary>
        public static KittenBonusDef GetBonusDefForProductionBuilding(string buildingBonusType) {
            return kittenBonusDefMap.Values.FirstOrDefault(bonusDef => bonusDef.BuildingTypes.Contains(buildingBonusType));
        }

        /// <summary>
        /// Returns 0 when the def, its character or a BonusKittenModel for that character is
        /// missing. Otherwise, for each level from 1 to the kitten's CurrentLevel, it adds the
        /// increment of the latest level at or below it that has one. Example: increments {1: 2, 3:
        /// 5} at level 4 give 2 + 2 + 5 + 5 = 14.
        /// </summary>
        public static float GetCurrentBonusPercentage(string bonusDefId) {
            // Get KittenBonusDef and KittenDef(s).
            KittenBonusDef bonusDef = GetBonusDef(bonusDefId);
            if(bonusDef == null) {
                return 0f;
            }
            CharacterDef characterDef;
            if(!characterDefsByBonus.TryGetValue(bonusDef, out characterDef)) {
                return 0f;
            }

            // Get KittenModel(s).
            Kitty.DataModel.BonusKittenModel bonusKittenModel = KittenManager.GetKittenModel(characterDef.Id) as Kitty.DataModel.BonusKittenModel;
            if(bonusKittenModel == null) {
                return 0f;
            }

            // Compute bonus.
            float accruedBonus = 0f;
            float currentBonus = 0f;
            Dictionary<int, float> bonusIncrements = bonusDef.BonusIncrements;
            // Levels with no entry repeat the last increment seen, and levels before the first
            // entry add 0.
            for(int i = 1; i <= bonusKittenModel.CurrentLevel; ++i) {
                if(bonusIncrements.ContainsKey(i)) {
                    currentBonus = bonusIncrements[i];
                }
                accruedBonus += currentBonus;
            }

            // Return value.
            return accruedBonus;
        }

        /// <summary>
        /// Rounds up; a base of 10 with a 14 percent bonus gives 11.4, which becomes 12.
        /// </summary>
        public static int GetCeiledBonusModifiedItemValue(float baseValue, string bonusDefId)
        {
            return (int)System.Math.Ceiling(GetBonusModifiedItemValue(baseValue, bonusDefId));
        }

        /// <summary>
        /// The bonus is a percentage; a base of 50 with 14 gives 50 + 50 × 0.14 = 57.
        /// </summary>
        public static float GetBonusModifiedItemValue(float baseValue, string bonusDefId)
        {
            float percentageBonus = GetCurrentBonusPercentage(bonusDefId);
            return baseValue + (baseValue * (percentageBonus / 100));
        }
    }
}
