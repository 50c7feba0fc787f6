using Kitty.Characters;
using Kitty.DataModel;
using Kitty.DataModel.Fishing;
using Kitty.ScrollGame;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Managers
{
    /// <summary>
    /// The FishingManager is responsible for determining what fish are available to Toki at her current level,
    /// determining what the GREAT CATCH odds are for the current fishing level, determining whether or not
    /// she has caught a GREAT CATCH, and determining what fish tier was caught, on a per-cast basis.
    /// </summary>
    public class FishingManager
    {
        #region Global Keys

        /// <summary>
        /// Global override for the great-catch amount; the default is passed to GlobalsManager.Opt
        /// together with the key.
        /// </summary>
        private const string FISH_GREAT_CATCH_AMOUNT_GLOBAL_KEY = "fish-great-catch-amount";
        private const int DEFAULT_FISH_GREAT_CATCH_AMOUNT = 2;

        /// <summary>
        /// Global override for the per-cast chunk size, with the default handed to Opt the same
        /// way.
        /// </summary>
        private const string FISH_DEFAULT_CHUNK_SIZE_GLOBAL_KEY = "fish-default-chunk-size";
        private const float DEFAULT_FISH_DEFAULT_CHUNK_SIZE = 30.0f;

        #endregion

        /// <summary>
        /// Retrieve a list of all Wildcard fish definitions.
        /// </summary>
        public static IEnumerable<FishItemDef> GetWildcardFishItemDefs()
        {
            // Re-queried on every call over all fish defs, so cache the result if calling it in a
            // loop.
            return ItemManager.GetItemDefs<FishItemDef>().Where(fishItemDef => fishItemDef.Wildcard == true);
        }

        /// <summary>
        /// Is the fish with given fish id a Wildcard.
        /// Returns false if the fish id is invalid.
        /// </summary>
        /// <param name="fishId">Fish item definition ID.</param>
        public static bool IsWildcard(string fishId)
        {
            // An unknown id returns false instead of throwing.
            FishItemDef fishItemDef = ItemManager.GetItemDef<FishItemDef>(fishId);
            if (fishItemDef == null)
            {
                return false;
            }

            return fishItemDef.Wildcard;
        }

        /// <summary>
        /// Determines whether or not Toki currently has a GREAT CATCH based on her current
        /// level in FISHING.
        /// </summary>
        public static bool IsGreatCatch(SGToolInteraction fishingToolDef)
        {
            float greatCatchOdds = 0.00f;
            // The float overload of Random.Range includes both ends, so the roll lies in 0..100
            // and the odds are read as a percentage.
            float randomValue = UnityEngine.Random.Range(0.0f, 100.0f);
            return greatCatchOdds >= randomValue;
        }

        /// <summary>
        /// The amount of fish awarded to the player, should their fish cast be considered a GREAT CATCH.
        /// </summary>
        public static int GreatCatchAmount { get { return GlobalsManager.Opt<int>(FISH_GREAT_CATCH_AMOUNT_GLOBAL_KEY, DEFAULT_FISH_GREAT_CATCH_AMOUNT); } }

        /// <summary>
        /// This is the default amount of fish given to the player after completing a cast in FISHING.
        /// GREAT CATCHES, and missing the cast altogether are other cases that would alter the quantity.
        /// </summary>
        public static float DefaultChunkSize { get { return GlobalsManager.Opt<float>(FISH_DEFAULT_CHUNK_SIZE_GLOBAL_KEY, DEFAULT_FISH_DEFAULT_CHUNK_SIZE); } }

        /// <summary>
        /// Retrieves the icon of the character associated with the building
        /// that requires the given fish.
        /// </summary>
        /// <param name="fishId"> The <see cref="Kitty.DataModel.Items.ItemDef.Id"/> of the fish. </param>
        public static string GetCharacterIconAssociatedWithFish(string fishId)
        {
            // Each step of fish → building → primary character returns null when a link is
            // missing, so callers must handle a null icon.
            if (string.IsNullOrEmpty(fishId))
            {
                return null;
            }

            // Determine which building needs this fish
            string buildingId = BuildingBonusManager.GetBuildingIdFromBonusReqItemId(fishId);
            if (string.IsNullOrEmpty(buildingId))
            {
                return null;
            }

            CharacterDef characterDef = CharacterManager.GetPrimaryCharacterDefAtBuilding(buildingId);
            if (characterDef == null)
            {
                return null;
            }

            return characterDef.IconAssetId;
        }
    }
}
