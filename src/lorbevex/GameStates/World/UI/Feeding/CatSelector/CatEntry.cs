using System;
using TMPro;
using UnityEngine;
using Kitty.Characters;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Items;
using Kitty.Utils;
using Core;
using Kitty.DataModel;
using System.Linq;

namespace Kitty.GameStates.World.UI.Feeding.CatSelector
{
    /// <summary>
    /// An extremely basic representation of a cat, and by proxy the building they're
    /// stationed in; this entry is designed to allow the player to select stations, which
    /// in turn allows them to examine the stations' inventories to see which fish they have
    /// for feeding.
    /// </summary>
    public class CatEntry : MonoBehaviour
    {
        /// <summary>
        /// State names must match those configured on levelTextController.
        /// </summary>
        private const string LEVEL_TEXT_STATE_DEFAULT = "LevelNumber";
        private const string LEVEL_TEXT_STATE_MAX = "MAX";
        private const string LEVEL_TEXT_STATE_LEVELZERO = "LevelZero";

        private const string FISH_ICON_STATE_ACTIVE = "Active";
        private const string FISH_ICON_STATE_INACTIVE = "Inactive";

        private const string PERCENT_CHANCE_BACKING_STATE_DEFAULT = "Blue";
        private const string PERCENT_CHANCE_BACKING_STATE_MAX = "Green";

        /// <summary>
        /// Displays which building the representative cat is in charge of.
        /// </summary>
        [SerializeField] private TextMeshPro catNameText;

        /// <summary>
        /// Displays the icon of the representative cat.
        /// </summary>
        [SerializeField] private UIAsyncTexture catIcon;

        /// <summary>
        /// The current mastery level of this building.
        /// </summary>
        [SerializeField] private TextMeshPro levelText;

        [SerializeField] private UIStateController levelTextController;

        /// <summary>
        /// Displays the representative, preferred fish for this building.
        /// </summary>
        [SerializeField] private ItemIcon fishIcon;

        [SerializeField] private UIStateController fishIconController;

        /// <summary>
        /// Provides a textual retelling of the how much of a percentage chance this building
        /// is currently bestowing as an additional perk; if this building is not unlocked
        /// this will appear inactive. 
        /// </summary>
        [SerializeField] private TextMeshPro percentChanceText;

        [SerializeField] private UIStateController percentChanceBackingController;

        /// <summary>
        /// Optional icon to display the building this cat cares for.
        /// </summary>
        [SerializeField] private UIAsyncTexture buildingIcon;

        /// <summary>
        /// The selection event to be fired when this cat is selected via input.
        /// </summary>
        public event EventHandler Clicked = delegate { };

        /// <summary>
        /// The building being represented by this entry.
        /// </summary>
        public BaseBuilding Building { get; private set; }

        /// <summary>
        /// The cat currently occupying the given building position.
        /// </summary>
        public CharacterDef Character { get; private set; }

        /// <summary>
        /// May be null; Init treats a null def as max level.
        /// </summary>
        public BuildingBonusDef BonusDef { get; private set; }

        /// <summary>
        /// Initializes this entry with the given building and character; sets
        /// all user-friendly data representations to their proper states.
        /// </summary>
        /// <param name="building"> The building being represented. </param>
        /// <param name="character"> The character working in this building. </param>
        public void Init(BaseBuilding building, CharacterDef character, BuildingBonusDef bonusDef)
        {
            // building and character are required; bonusDef is optional.
            if (building == null)
            {
                throw new ArgumentNullException("building");
            }

            if (character == null)
            {
                throw new ArgumentNullException("character");
            }

            // Assign data as necessary
            Building = building;
            Character = character;
            BonusDef = bonusDef;
            
            catNameText.text = LocalizationUtils.Get(character.DisplayNameId);
            catIcon.SetTextureAssetId(character.IconAssetId);

            // buildingIcon is optional and may be left unassigned.
            if (buildingIcon != null)
            {
                buildingIcon.SetTextureAssetId(building.Model.BuildingDef.IconAssetId);
            }

            int currentLevel = building.Model.BuildingBonusLevel;
            bool maxLevel = false;
            // The max check comes before the zero check, so a missing def or curve shows MAX even
            // at level 0. A curve of 5 entries reaches MAX at level 5.
            if (bonusDef == null || 
                bonusDef.BonusCurve == null || 
                currentLevel >= bonusDef.BonusCurve.Count)
            {
                levelTextController.ChangeState(LEVEL_TEXT_STATE_MAX);
                maxLevel = true;
            }
            else if (currentLevel == 0)
            {
                levelTextController.ChangeState(LEVEL_TEXT_STATE_LEVELZERO);
            }
            else
            {
                levelTextController.ChangeState(LEVEL_TEXT_STATE_DEFAULT);
                // levelText is written only in the default state; the other states leave its old
                // text.
                levelText.text = currentLevel.ToString();
            }

            // An empty ItemId counts as no fish.
            string itemId = (bonusDef != null && !string.IsNullOrEmpty(bonusDef.ItemId) ? bonusDef.ItemId : null);
            // When nothing is owned, the icon goes inactive, and its ItemId and Quantity keep
            // their previous values.
            int ownedCount = (itemId != null ? (int)InventoryManager.InventoryItemCount(itemId) : 0);
            if (ownedCount > 0)
            {
                fishIconController.ChangeState(FISH_ICON_STATE_ACTIVE);

                // Set up the icon showing off the named fish associated with this building
                fishIcon.ItemId = itemId;
                fishIcon.Quantity = ownedCount;
            }
            else
            {
                fishIconController.ChangeState(FISH_ICON_STATE_INACTIVE);
            }                       

            // The active bonus is the last production entry among the first currentLevel curve
            // entries. At level 3 with production values 5, (other), 10, 15, it is 10. Level 0
            // takes nothing and gives 0%.
            BuildingBonusCurveEntryDef activeProductionBonus = (bonusDef != null && bonusDef.BonusCurve != null ? 
                bonusDef.BonusCurve
                    .Take(currentLevel)
                    .LastOrDefault(entry => entry.BonusTypeId == "production") :
                null);

            int chance = (activeProductionBonus == null ? 0 : (int)activeProductionBonus.BonusValue);
            // Same key as PERCENT_CHANCE_LOC_KEY in CurrentBuildingBonusMenu; keep the two in
            // step.
            percentChanceText.text = LocalizationUtils.Get(
                "feeding-chalkboard-bonus-chance",
                gs.data.Data.Obj("{CHANCE}", chance));

            // A null def or curve also counts as max here, so it gets the max backing.
            percentChanceBackingController.ChangeState(maxLevel == false ? PERCENT_CHANCE_BACKING_STATE_DEFAULT : PERCENT_CHANCE_BACKING_STATE_MAX);
        }

        /// <summary>
        /// Triggered when the player clicks on this station entry.
        /// </summary>
        public void OnClicked()
        {
            Clicked(this, EventArgs.Empty);
        }
    }
}
