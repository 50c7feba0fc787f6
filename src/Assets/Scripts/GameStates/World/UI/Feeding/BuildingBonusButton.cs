/*
 * Shows a building's bonus level on a button and opens the bonus menu when the button is tapped.
 * Init stores the building id, subscribes to the manager's BuildingBonusLevelChanged event, sets
 * the Off state and looks up the building. UpdateView switches to On only if a feeding building
 * exists and is available and this building has bonuses. Every bonus-level change for the same
 * building id reruns UpdateView. Dispose removes the subscription.
 */
using System;

using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.Utils;

using gs.log;

using UnityEngine;

namespace Kitty.GameStates.World
{
    public class BuildingBonusButton : MonoBehaviour, IDisposable
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingBonusButton>();

        public const string STATE_ON = "On";
        public const string STATE_OFF = "Off";
        public const string STATE_CAN_AFFORD = "CanAfford";

        [SerializeField]
        private UIStateController uiStateController = null;

        [SerializeField]
        private TMPro.TextMeshPro bonusLevelLabel;

        [SerializeField]
        private UI2DSprite levelZeroSprite;


        /// <summary>
        /// Kept separately from building so that level-change events can be matched by id.
        /// </summary>
        private string buildingId;

        /// <summary>
        /// Null when the lookup in Init found nothing; in that case Init returns without calling
        /// UpdateView.
        /// </summary>
        private BaseBuilding building;


        public void Init(string buildingId)
        {
            this.buildingId = buildingId;

            // Subscribed before the lookup, so the handler stays attached even when the building
            // is missing and Dispose is needed in every case.
            BuildingBonusManager.BuildingBonusLevelChanged += OnBuildingBonusLevelChanged;

            // Starts in Off, and only a full pass through UpdateView switches the button to On.
            uiStateController.ChangeState(BuildingBonusButton.STATE_OFF);
            building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Could not find a Building with id '{0}'!", buildingId);
                return;
            }

            UpdateView();
        }

        public void Dispose()
        {
            BuildingBonusManager.BuildingBonusLevelChanged -= OnBuildingBonusLevelChanged;   
        }

        public void OnClick()
        {
            // The completion callback passed to the menu is empty.
            Kitty.GameStates.World.UI.Feeding.BuildingBonus.CurrentBuildingBonusMenu.Display(building, () =>
            {
            });
        }

        private void UpdateView()
        {
            var feedingBuildings = BuildingManager.GetBuildingsOfType(typeof(FeedingBuilding));
            // Each early return leaves the button in the state it already had: Off right after
            // Init, or On if an earlier pass succeeded.
            if (feedingBuildings == null || feedingBuildings.Count == 0)
            {
                logger.Warn("Could not find a FeedingBuilding instance. The feeding bonus button will remain disabled.");
                return;
            }

            // Only the first feeding building returned is checked.
            var feedingBuilding = feedingBuildings[0];
            if (!feedingBuilding.Available)
            {
                logger.Warn("Feeding Building is currently unavailable. The feeding bonus button will remain disabled.");
                return;
            }

            if (!BuildingBonusManager.BuildingHasBonus(buildingId))
            {
                logger.Warn("The Building with id '{0}' does not have bonuses. The feeding bonus button will remain disabled.", buildingId);
                return;
            }

            // A null result means the building is at its last bonus level.
            BuildingBonusCurveEntryDef nextBuildingBonusDef = BuildingBonusManager.FindNextBuildingBonusDef(buildingId);


            //We are not at the last level
            if (nextBuildingBonusDef != null)
            {
                // Level 0 shows the sprite instead of a number. For example, level 3 with a next
                // level shows the label "3", and any level with no next definition shows the
                // localized max text.
                if (building.Model.BuildingBonusLevel == 0)
                {
                    bonusLevelLabel.gameObject.SetActive(false);
                    levelZeroSprite.gameObject.SetActive(true);
                }
                else
                {
                    bonusLevelLabel.gameObject.SetActive(true);
                    levelZeroSprite.gameObject.SetActive(false);
                    bonusLevelLabel.text = building.Model.BuildingBonusLevel.ToString();
                }
            }
            else
            {
                //We are at the last level
                bonusLevelLabel.gameObject.SetActive(true);
                levelZeroSprite.gameObject.SetActive(false);
                bonusLevelLabel.text = LocalizationUtils.Get("max");
            }
            uiStateController.ChangeState(STATE_ON);
        }

        private void OnBuildingBonusLevelChanged(BaseBuilding building)
        {
            // The parameter shadows the building field, and the id comparison filters out events
            // for other buildings.
            if (building.Id == buildingId)
            {
                UpdateView();
            }
        }

    }
}
