/*
 * Shows the spinner wheel and its slots, turning the wheel about its local X axis to face the
 * current slot. SpinTo runs a SpinSequence on the nearest Animator up the hierarchy and advances
 * CurrentSlotIndex by one on every tick, calling onComplete when the sequence finishes.
 */
using System;
using Core.AsyncTasks;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings.Spinner
{
    public class SpinnerWheelView : MonoBehaviour
    {
        public int NumSlots => slotViews.Length;

        public int CurrentSlotIndex
        {
            get
            {
                return currentSlotIndex;
            }
            set
            {
                currentSlotIndex = value;

                // The stored index is not wrapped; only the rotation uses the remainder. With 8
                // slots each slot is -45 degrees, so index 10 gives 2 * -45 = -90 plus
                // rotationOffset.
                float degreesPerSlot = -360f / slotViews.Length;
                float rotation = ((value % slotViews.Length) * degreesPerSlot) + rotationOffset;

                transform.localRotation
                    = Quaternion.Euler(new Vector3(rotation, 0f, 0f));
            }
        }

        public bool SpinAvailable
        {
            set
            {
                // GetComponentInParent also checks this object itself.
                GetComponentInParent<Animator>().SetBool(AFFORDABLE_ANIMATOR_PARAM_NAME, value);
            }
        }

        private const string AFFORDABLE_ANIMATOR_PARAM_NAME = "Affordable";

        [SerializeField] private SpinnerWheelSlotView[] slotViews;

        [SerializeField] private float rotationOffset;

        private int currentSlotIndex;

        public void CleanUp()
        {
            foreach (var slotView in slotViews)
            {
                slotView.IconAssetId = null;
            }
        }

        public void SetSlotClaimed(int slotIndex, bool claimed)
        {
            slotViews[slotIndex].Claimed = claimed;
        }

        public void SetSlotIcon(int slotIndex, string textureAssetId)
        {
            slotViews[slotIndex].IconAssetId = textureAssetId;
        }

        public void SpinTo(int slotIndex, Action onComplete)
        {
            SpinSequence spinSequence = new SpinSequence(GetComponentInParent<Animator>(), CurrentSlotIndex, slotIndex, NumSlots);

            spinSequence.Ticked += delegate { CurrentSlotIndex += 1; };
            // The task's completion argument is ignored.
            spinSequence.StartTask(_ => onComplete());
        }
    }
}
