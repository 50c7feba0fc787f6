/*
 * Shows an alert over the town hall while any achievement is collectable. The check runs on Init,
 * when AchievementsManager reports an achievement able to be completed, and when an entry's reward
 * is claimed. Dispose removes both static handlers and hides the alert.
 */
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TownHallBuilding : BaseBuilding
    {
        /// <summary>
        /// The alert sits 2.25 units above the building.
        /// </summary>
        private Vector3 alertOffset = new Vector3(0f, 2.25f, 0);

        /// <inheritdoc />
        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);
            CheckShouldShowAchievementAlert();

            // These static events keep a reference to this building until Dispose removes the
            // handlers, so Init and Dispose must stay paired.
            AchievementsManager.AchievementAbleToBeCompletedEvent += HandleAchievementAbleToBeCompleted;
            AchievementEntyItem.AchievementRewardClaimedEvent += HandleAchievementClaimedEvent;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
            AchievementsManager.AchievementAbleToBeCompletedEvent -= HandleAchievementAbleToBeCompleted;
            AchievementEntyItem.AchievementRewardClaimedEvent -= HandleAchievementClaimedEvent;

            HideBuildingAlert();
        }

        private void HandleAchievementAbleToBeCompleted(AchievementDef achievDef)
        {
            CheckShouldShowAchievementAlert();
        }

        private void HandleAchievementClaimedEvent(AchievementDef achievDef, AchievementGroupDef groupDef)
        {
            CheckShouldShowAchievementAlert();
        }

        private void CheckShouldShowAchievementAlert()
        {
            // Outside WorldState the alert is neither shown nor hidden, so it keeps its last
            // visibility.
            if (KittyGameStateController.Instance.CurrentState is WorldState)
            {
                if (AchievementsManager.GetNumberOfCollectableAchievements() > 0)
                {
                    ShowBuildingAlert(gameObject, alertOffset, true);
                }
                else
                {
                    HideBuildingAlert();
                }
            }
        }
    }
}
