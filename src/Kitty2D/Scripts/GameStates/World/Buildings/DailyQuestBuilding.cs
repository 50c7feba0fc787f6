/*
 * Drives a world building from the daily quest manager. Init registers a response to the animator
 * leaving the "c_to_d" state and subscribes to the manager's static animation-state, alert and
 * offer-purchased events. Dispose removes those three subscriptions before the base dispose.
 * Manager events set animator flags, show or hide an in-world alert, and play a purchase particle
 * effect. Anchor transforms and the particle system are found by child name on first use and
 * cached, with the building's own transforms used when a lookup finds nothing.
 */
namespace Kitty.GameStates.World.Buildings
{
    /// <summary>
    /// Building used for the Daily Quest System 
    /// </summary>
	public class DailyQuestBuilding : BaseBuilding
	{

        // Const
        #region Guard Const
        private const string FINAL_TASK_BUILDING_ANIM_COLLECTED = "c_to_d";
        /// <summary>
        /// Child transform names searched for under this building; each lookup result is cached in
        /// the matching field below.
        /// </summary>
        private const string SYSTEM_REWARD_DOOBER_SPAWN_ANCHOR = "DooberSpawnAnchor";
        private const string OFFER_DOOBER_SPAWN_ANCHOR = "OfferDooberSpawnAnchor";
        private const string ALERT_ANCHOR = "AlertAnchor";
        #endregion // Guard Const

        private const string OFFER_PURCHASED_FX = "FX_offer_purchased";

        // The start of making this child of basebuilding is to allow polymorphism by plugging into the main update loop so other building types can show alerts.
        private UnityEngine.Transform alertAnchor;
        private UnityEngine.Transform offerDooberAnchor;
        private UnityEngine.Transform rewardDooberAnchor;
        /// <summary>
        /// Tracks whether this building currently shows its alert, so repeated show or hide events
        /// do nothing after the first one.
        /// </summary>
        private bool alertShown;
        private UnityEngine.ParticleSystem offerPurchasedFX;

        public override void Init(Kitty.DataModel.Buildings.BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);
            
            Kitty.Events.AnimationStateEvents.RespondExit(Placeable.Animator, FINAL_TASK_BUILDING_ANIM_COLLECTED, (Kitty.Events.AnimationStateEventArgs _) =>
            {
                OnAnimatorExitedFinalTaskCollected();
            });

            // The manager events are static, so this instance stays subscribed until Dispose
            // removes the same three handlers.
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAnimationStateChangeEvent += HandleBuildingStateChangeEvent;
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAlertChangeEvent += HandleInWorldAlertChangeEvent;
            Kitty.Managers.DailyQuestManager.DailyQuestOfferPurchased += HandleDailyQuestOfferPurchased;
        }

        public override void Dispose()
        {
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAnimationStateChangeEvent -= HandleBuildingStateChangeEvent;
            Kitty.Managers.DailyQuestManager.DailyQuestBuildingAlertChangeEvent -= HandleInWorldAlertChangeEvent;
            Kitty.Managers.DailyQuestManager.DailyQuestOfferPurchased -= HandleDailyQuestOfferPurchased;
            base.Dispose();
        }

        /// <summary>
        /// Gets the <see cref="offerDooberAnchor"/>
        /// </summary>
        public UnityEngine.Transform GetOfferDooberSpawnAnchor()
        {
            // A failed lookup leaves the field null, so the search runs again on every call until
            // the child exists.
            if (offerDooberAnchor == null)
            {
                offerDooberAnchor = Core.TransformUtils.FindTransformWithName(transform, OFFER_DOOBER_SPAWN_ANCHOR);
            }

            if (offerDooberAnchor != null)
            { 
                // If the child is missing, the placeable's transform is returned instead, so
                // callers never get null from here.
                return offerDooberAnchor; 
            }

            // if we cant find the fx anchor we use the default building transform
            return placeable.gameObject.transform;
        }

        /// <summary>
        /// Triggered when the building animator changes a flag of the system state 
        /// </summary>
        private void HandleBuildingStateChangeEvent(Kitty.Managers.DailyQuestManager.DailyQuestSystemOverallState data, bool shouldForceUpdate)
        {
            // Trigger the building animator
            placeable.Animator.SetBool("task1Complete", data.Task1Complete);
            // Each flag copies one field of the overall state, so the animator always mirrors the
            // manager's latest snapshot.
            placeable.Animator.SetBool("task2Complete", data.Task2Complete);
            placeable.Animator.SetBool("task3Complete", data.Task3Complete);
            placeable.Animator.SetBool("rewardCollected", data.RewardCollected);

            if (shouldForceUpdate == true)
            {
                // Only a forced update fires this trigger; ordinary changes just move the bools
                // and let the animator transition normally.
                placeable.Animator.SetTrigger("ForceUpdateIdle");
            }
        }

        private void HandleInWorldAlertChangeEvent(bool show)
        {
            // Outside the world state the event is dropped entirely, and neither the alert nor
            // alertShown changes.
            if (KittyGameStateController.Instance.CurrentState is WorldState)
            {
                if (alertAnchor == null)
                {
                    alertAnchor = Core.TransformUtils.FindTransformWithName(transform, ALERT_ANCHOR);
                }

                // For example, two show=true events in a row give one ShowBuildingAlert call,
                // because alertShown is already true on the second.
                if (show == true && alertShown == false)
                {
                    // Without an alert anchor the alert attaches to the building's own game
                    // object, with a zero offset in both cases.
                    ShowBuildingAlert(alertAnchor != null ? alertAnchor.gameObject : gameObject, UnityEngine.Vector3.zero, true);
                    alertShown = true;
                }
                else if (show == false && alertShown == true)
                {
                    HideBuildingAlert();
                    alertShown = false;
                }
            }
        }

        private void HandleDailyQuestOfferPurchased()
        {
            if (offerPurchasedFX == null)
            {
                // When the child or its ParticleSystem is missing, nothing is cached and the
                // lookup repeats on the next purchase.
                UnityEngine.Transform offerPurchasedTransformFX = Core.TransformUtils.FindTransformWithName(transform, OFFER_PURCHASED_FX);

                if (offerPurchasedTransformFX != null)
                {
                    UnityEngine.ParticleSystem offerPurchasedPFX = offerPurchasedTransformFX.GetComponent<UnityEngine.ParticleSystem>();

                    if (offerPurchasedPFX != null)
                    {
                        offerPurchasedFX = offerPurchasedPFX;
                    }
                }
            }

            if (offerPurchasedFX != null)
            {
                // A purchase without a found effect plays nothing and raises no error.
                offerPurchasedFX.Play();
            }
        }
        

        /// <summary>
        /// Triggered when the animation state exits the opening chest animation
        /// </summary>
        private void OnAnimatorExitedFinalTaskCollected()
        {
            if (rewardDooberAnchor == null)
            {
                rewardDooberAnchor = Core.TransformUtils.FindTransformWithName(transform, SYSTEM_REWARD_DOOBER_SPAWN_ANCHOR);
            }

            if (rewardDooberAnchor != null)
            {
                // The reward spawns at the named anchor when it exists; otherwise it spawns at the
                // building's transform.
                Kitty.Managers.DailyQuestManager.TrySpawnSystemRewardDoober(rewardDooberAnchor);
            }
            else
            {
                Kitty.Managers.DailyQuestManager.TrySpawnSystemRewardDoober(transform);
            }

            // The same exit response is registered again before returning, matching the
            // registration made in Init.
            Kitty.Events.AnimationStateEvents.RespondExit(Placeable.Animator, FINAL_TASK_BUILDING_ANIM_COLLECTED,
                                                           (Kitty.Events.AnimationStateEventArgs _) =>
                                                           {
                                                               OnAnimatorExitedFinalTaskCollected();
                                                           });
        }
	}
}
