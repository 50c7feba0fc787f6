/*
 * A building placeable that is opened once, with its collected flag kept in the placeable's
 * instance data. A box that is not collected starts hidden and plays its Show trigger the first
 * time its collider enters the camera frustum. Open marks the box collected and calls onFinished
 * when the "open" animator state exits. A box already collected despawns at Init. Leaving the
 * "exit" animator state destroys the placeable.
 */
using Core;
using Kitty.DataModel.Buildings;
using Kitty.Events;
using Kitty.Managers;
using System;
using UnityEngine;
namespace Kitty.GameStates.World.Buildings
{
    public class LockboxBuilding : BaseBuilding
    {
		public const string COLLECTED_INSTANCE_DATA_KEY = "collected";

		public const string IS_FRIEND_INSTANCE_DATA_KEY = "isfriend";

		private const string OPEN_ANIMATOR_STATE_NAME = "open";

		private const string OPEN_TRIGGER_NAME = "Open";

		private const string EXIT_ANIMATOR_STATE_NAME = "exit";

		private const string DESPAWN_TRIGGER_NAME = "Despawn";

		private const string SHOW_TRIGGER_NAME = "Show";

		private bool hidden;

        public bool IsFriend
        {
            get
            {
				bool value;
                // A missing key reads as false, for this flag and for Collected.
                return Placeable.PlaceableModel.TryGetInstanceData(IS_FRIEND_INSTANCE_DATA_KEY, out value) && value;
            }
        }

        public bool Collected
        {
            get
            {
				bool value;
                return Placeable.PlaceableModel.TryGetInstanceData(COLLECTED_INSTANCE_DATA_KEY, out value) && value;
            }
            set
            {
                Placeable.PlaceableModel.SetInstanceData(COLLECTED_INSTANCE_DATA_KEY, value);
            }
        }

        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);
            // The exit listener is registered before Init can call Despawn, so a despawn animation
            // that leaves the exit state still destroys the placeable.
            AnimationStateEvents.RespondExit(Placeable.Animator, EXIT_ANIMATOR_STATE_NAME, delegate(AnimationStateEventArgs _)
            {
                OnAnimatorExited();
            });
            if (!Collected)
            {
                hidden = true;
            }
            else
            {
                Despawn();
            }
        }

        public void Open(Action onFinished)
        {
            // Calling Open on a box already collected does nothing, and onFinished is not called.
            if (!Collected)
            {
                Collected = true;
                // If the trigger cannot be set, onFinished runs at once so the caller is not left
                // waiting.
                if (AnimationUtils.TrySetTrigger(Placeable.Animator, OPEN_TRIGGER_NAME))
                {
                    AnimationStateEvents.RespondExit(Placeable.Animator, OPEN_ANIMATOR_STATE_NAME, delegate(AnimationStateEventArgs _)
					{
						onFinished();
					});
				}
                else
				{
					onFinished();
				}
			}
		}

        public void Despawn()
        {
            Collected = true;
            // Without a despawn animation the placeable is destroyed at once.
            if (!AnimationUtils.TrySetTrigger(Placeable.Animator, DESPAWN_TRIGGER_NAME))
            {
                OnAnimatorExited();
            }
        }

		private void OnAnimatorExited()
		{
			Kitty.Managers.PlaceableManager.DestroyPlaceable(Placeable.Id);
		}

		private void Update()
		{
			// Runs every frame while hidden; clearing the flag makes the Show trigger fire only
			// once.
			if (hidden && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(CameraManager.ActiveCamera.Camera), BoxCollider.bounds))
			{
				hidden = false;
				AnimationUtils.TrySetTrigger(Placeable.Animator, SHOW_TRIGGER_NAME);
			}
		}
    }
}
