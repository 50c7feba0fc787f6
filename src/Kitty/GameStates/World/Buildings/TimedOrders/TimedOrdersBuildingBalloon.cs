/*
 * Drives a balloon prop's Animator and reports when its enter or exit clip ends. PlayAnimation
 * turns the object on and restarts a state. OnAnimationComplete is given the lowercase clip keys
 * and raises EnteredEvent or ExitedEvent; an exit also turns the object off.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersBuildingBalloon : MonoBehaviour
    {
        public const string ANIM_STATE_ENTER = "Enter";
        public const string ANIM_STATE_EXIT = "Exit";
        public const string ANIM_STATE_IDLE = "Idle";
        public const string ANIM_STATE_FILL = "Fill";

        public const string ANIM_ENTER = "enter";
        public const string ANIM_EXIT = "exit";

        [SerializeField] private Transform crateDestination = null;
        [SerializeField] private Animator animator = null;

        public System.Action EnteredEvent;
        public System.Action ExitedEvent;

        public Transform CrateDestination => crateDestination;

        public void PlayAnimation(string animationName)
        {
            // The object is turned on first because a finished exit leaves it inactive.
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
            }

            // Layer 0 at normalized time 0 restarts the state from its start, even if it is
            // already playing.
            animator.Play(animationName, 0, 0f);
        }

        public void OnAnimationComplete(string animationName)
        {
            switch (animationName)
            {
                case ANIM_ENTER:
                {
                    EnteredEvent?.Invoke();
                }
                break;

                case ANIM_EXIT:
                {
                    // Listeners run before deactivation, while the object is still active.
                    ExitedEvent?.Invoke();
                    gameObject.SetActive(false);
                }
                break;
            }
        }
    }
}
