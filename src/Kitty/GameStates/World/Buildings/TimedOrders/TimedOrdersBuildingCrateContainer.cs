/*
 * Owns one order crate and flies it between world anchors with LeanTween. Init spawns the crate
 * only while timed orders are ACTIVE and the cargo's order set is Loading, and the animate methods
 * use crate directly. Both flights end in OnReachedHoverTarget. It parents the crate under the
 * hover target stored by AnimateCrateToHoverTarget and raises ReachedHoverTargetEvent.
 */
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersBuildingCrateContainer : MonoBehaviour
    {
        public System.Action<TimedOrdersBuildingCrateContainer> ReachedHoverTargetEvent;

        /// <summary>
        /// These are seconds, as LeanTween takes them. Each flight first waits
        /// flyAnimationStaggerDelay, so with the defaults the hover flight ends 0.25 + 0.75 = 1.0 s
        /// after the call.
        /// </summary>
        [SerializeField] private float flyToHoverLocationTime = 0.75f;
        [SerializeField] private float flyToBalloonTime = 0.3f;
        [SerializeField] private float flyAnimationStaggerDelay = 0.25f;
        [SerializeField] private Transform crateAnimationSplinePoint = null;

        private TimedOrdersCargoModel cargoModel;
        private WorldTimedOrderCrate crate;
        private Transform hoverTarget = null;

        public WorldTimedOrderCrate Crate => crate;

        public TimedOrdersCargoModel CargoModel => cargoModel;

        public void Init(TimedOrdersCargoModel cargoModel)
        {
            this.cargoModel = cargoModel;

            if (TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.ACTIVE &&
                cargoModel.OrderSetModel.OrderSetState == TimedOrdersOrderSetModel.States.Loading)
            {
                CreateCrate();
            }
        }

        /// <summary>
        /// crate is cleared after it is destroyed, so a second call finds null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (crate != null)
            {
                crate.Dispose();
                Destroy(crate.gameObject);
                crate = null;
            }
        }

        private void CreateCrate()
        {
            crate = AssetManager.Instance.Instantiate<GameObject>("WorldTimedOrderCrate").GetComponent<WorldTimedOrderCrate>();
            crate.transform.SetParent(transform, false);

            crate.Init(this, cargoModel);
        }

        public void AnimateCrateToHoverTarget(Transform hoverTarget)
        {
            this.hoverTarget = hoverTarget;

            crate.BoxCollider.enabled = false;

            // LeanTween splines use the first and last points as control points. Start and end are
            // doubled so the curve runs from the crate, through crateAnimationSplinePoint, to the
            // hover target.
            Vector3[] path = new Vector3[]
            {
                crate.CachedTransform.position,
                crate.CachedTransform.position,
                crateAnimationSplinePoint.position,
                hoverTarget.position,
                hoverTarget.position,
            };

            LeanTween.moveSpline(crate.gameObject, path, flyToHoverLocationTime)
                .setDelay(flyAnimationStaggerDelay)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnStart(HideCrateShadow)
                .setOnComplete(OnReachedHoverTarget);
        }

        private void HideCrateShadow()
        {
            crate.CrateShadow.SetActive(false);
        }

        public void AnimateCrateToBalloonTarget(Transform balloonTarget)
        {
            // SetParent with the default arguments keeps the crate's world position, so the flight
            // starts from where the crate sits.
            crate.transform.SetParent(transform);

            // Move and shrink share the same duration and delay, so the crate reaches zero scale
            // as it arrives. Completion reuses OnReachedHoverTarget.
            LeanTween.move(crate.gameObject, balloonTarget, flyToBalloonTime)
                .setDelay(flyAnimationStaggerDelay)
                .setOnComplete(OnReachedHoverTarget)
                .setEase(LeanTweenType.easeInOutQuad);

            LeanTween.scale(crate.gameObject, Vector3.zero, flyToBalloonTime)
                .setDelay(flyAnimationStaggerDelay);
        }

        private void OnReachedHoverTarget()
        {
            crate.transform.SetParent(hoverTarget);

            ReachedHoverTargetEvent?.Invoke(this);
        }
    }
}
