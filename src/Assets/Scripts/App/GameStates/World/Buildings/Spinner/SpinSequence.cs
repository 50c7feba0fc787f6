/*
 * Runs one spin of a spinner wheel as an asynchronous task driven by animator states. StartTask
 * works out how many slot-to-slot ticks the spin needs and writes that count and the Spinning flag
 * to the animator. It then listens for each loop of the Tick state. Every finished tick lowers the
 * count, renews the listener while ticks remain and raises Ticked. When a state tagged Slowdown
 * exits, the task clears Spinning and completes.
 */
using System;
using Core.AsyncTasks;
using Kitty.Events;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings.Spinner
{
    public class SpinSequence : AsyncTask
    {
        /// <summary>
        /// Raised after every tick, including the last one.
        /// </summary>
        public event EventHandler Ticked = delegate { };

        private const string MIN_EXTRA_REVOLUTIONS_ANIMATOR_PARAM_NAME = "MinExtraSpins";
        private const string MAX_EXTRA_REVOLUTIONS_ANIMATOR_PARAM_NAME = "MaxExtraSpins";
        private const string SPINNING_ANIMATOR_PARAM_NAME = "Spinning";
        private const string REMAINING_TICKS_ANIMATOR_PARAM_NAME = "RemainingTicks";

        private const string TICK_ANIMATION_STATE_NAME = "Tick";
        private const string SLOWDOWN_ANIMATION_STATE_NAME = "Slowdown";
        private const string SLOWDOWN_ANIMATION_TAG_NAME = "Slowdown";

        private readonly Animator animator;
        private readonly int startingSlotIndex;
        private readonly int targetSlotIndex;
        private readonly int totalSlots;

        private int remainingTicks;

        public SpinSequence(Animator animator, int startingSlotIndex, int targetSlotIndex, int totalSlots) : base(null)
        {
            this.animator = animator;
            this.startingSlotIndex = startingSlotIndex;
            this.targetSlotIndex = targetSlotIndex;
            this.totalSlots = totalSlots;
        }

        public override void StartTask()
        {
            AnimationStateEvents.RespondExitByTag(animator, SLOWDOWN_ANIMATION_TAG_NAME, OnSlowdownFinished);

            // Calculate the total number of ticks that we need to perform.
            int extraRevolutions = UnityEngine.Random.Range(animator.GetInteger(MIN_EXTRA_REVOLUTIONS_ANIMATOR_PARAM_NAME),
                (animator.GetInteger(MAX_EXTRA_REVOLUTIONS_ANIMATOR_PARAM_NAME) + 1));

            // Random.Range with integers excludes its upper bound, hence the +1 above. Adding
            // totalSlots before % keeps the distance non-negative: start 6, target 2 and 8 slots
            // give (2 - 6 + 8) % 8 = 4, and 2 extra revolutions add 16, for 20 ticks.
            remainingTicks = ((this.targetSlotIndex - this.startingSlotIndex) + this.totalSlots) % this.totalSlots + (extraRevolutions * this.totalSlots);

            // Start spinning!
            AnimationStateUpdateEvents.RespondLoop(animator, TICK_ANIMATION_STATE_NAME, OnTickFinished);
            animator.SetInteger(REMAINING_TICKS_ANIMATOR_PARAM_NAME, remainingTicks);
            animator.SetBool(SPINNING_ANIMATOR_PARAM_NAME, true);
        }

        private void OnTickFinished(AnimationStateEventArgs e)
        {
            remainingTicks--;
            animator.SetInteger(REMAINING_TICKS_ANIMATOR_PARAM_NAME, remainingTicks);

            // The loop response is registered once per tick, so it is renewed only while ticks
            // remain.
            if (remainingTicks > 0)
            {
                // Need another round initiated, keep going
                AnimationStateUpdateEvents.RespondLoop(animator, TICK_ANIMATION_STATE_NAME, OnTickFinished);
            }

            Ticked(this, EventArgs.Empty);
        }

        private void OnSlowdownFinished(AnimationStateEventArgs e)
        {
            animator.SetBool(SPINNING_ANIMATOR_PARAM_NAME, false);
            Complete();
        }
    }
}
