using UnityEngine;

namespace Kitty.UI
{
    /// <summary>
    /// Plays legacy Animation clips for button states, using clips registered in Awake under the
    /// names below. isPressed records whether the press clip ran, so release and click know to play
    /// a return clip.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class VelvoVikUIButtonStateMachine : MonoBehaviour
    {
        [Header("Pressed")]
        [SerializeField]
        private UnityEngine.AnimationClip pressedAnim = null;

        [Header("Cancel Press (If none, will play pressed in reverse)")]
        [SerializeField]
        private UnityEngine.AnimationClip cancelFromPressedAnim = null;

        [Header("Clicked from Press (If none, will play pressed in reverse)")]
        [SerializeField]
        private UnityEngine.AnimationClip clickedFromPressedAnim = null;

        [Header("Disabled State (Usually 0 length anim)")]
        [SerializeField]
        private UnityEngine.AnimationClip disabledAnim = null;

        [Header("Wait For Anim To Click")]
        [SerializeField]
        private bool delayToClick = false;

        [Tooltip("Time delay until click is called.")]
        [SerializeField]
        private float delayToClickTime = 0f;
        public float DelayToClickTime
        {
            get { return delayToClickTime; }
            set { delayToClickTime = value; }
        }
        public bool DelayToClick
        {
            get { return delayToClick; }
            set { delayToClick = value; }
        }

        /// <summary>
        /// These are keys on the Animation component. ChangeAnimation can swap the clip behind a
        /// key at runtime.
        /// </summary>
        public const string PRESSED_ANIM_NAME  = "pressedAnim";
        public const string CANCEL_ANIM_NAME   = "cancleAnim";
        public const string CLICKED_ANIM_NAME  = "clickedAnim";
        public const string DISABLED_ANIM_NAME = "disabledAnim";

        private Animation legacyAnimation = null;
        private bool isPressed = false;

        private void Awake()
        {
            legacyAnimation = GetComponent<Animation>();

            // Cache animations in legacy component
            if (pressedAnim != null)
            {
                legacyAnimation.AddClip(pressedAnim, PRESSED_ANIM_NAME);

                // Rests the button on the first frame of the pressed clip.
                PlayIdle();
            }

            if (cancelFromPressedAnim != null)
            {
                legacyAnimation.AddClip(cancelFromPressedAnim, CANCEL_ANIM_NAME);
            }

            if (clickedFromPressedAnim != null)
            {
                legacyAnimation.AddClip(clickedFromPressedAnim, CLICKED_ANIM_NAME);
            }

            if (disabledAnim != null)
            {
                legacyAnimation.AddClip(disabledAnim, DISABLED_ANIM_NAME);
            }
        }

        /// <summary>
        /// Stops any clip and samples frame 0 of the clip under the pressed key. Without that clip,
        /// the pose stays where it stopped.
        /// </summary>
        public void PlayIdle()
        {
            // Stop any animating now. Machine will be either disabled or normal after
            legacyAnimation.Stop();

            // Set pressed to 0
            AnimationClip pressedAnimClip = legacyAnimation.GetClip(PRESSED_ANIM_NAME);

            if (pressedAnimClip != null)
            {
                pressedAnimClip.SampleAnimation(gameObject, 0f);
            }
        }

        public void HandleStateChange(UIButtonColor.State state)
        {
            // State changes that arrive before Awake has cached the Animation are ignored.
            if (legacyAnimation == null)
            {
                return;
            }

            switch (state)
            {
                case UIButtonColor.State.Normal:
                    {
                    // Play the animation in reverse from a Pressed State
                        if (isPressed)
                        {
                            isPressed = false;

                            if (cancelFromPressedAnim != null)
                            {
                                legacyAnimation.Play(CANCEL_ANIM_NAME);
                            }
                            else if (pressedAnim != null)
                            {
                                // Speed -1 starting from time = length plays the pressed clip
                                // backwards from its end to its start.
                                legacyAnimation[PRESSED_ANIM_NAME].speed = -1f;

                                // No need to account for clip speed here because we aren't getting 
                                // time until end of hwen we want to play it in reverse. Time should be fine 
                                // when set by editor
                                legacyAnimation[PRESSED_ANIM_NAME].time = legacyAnimation[PRESSED_ANIM_NAME].length;

                                legacyAnimation.Play(PRESSED_ANIM_NAME);
                            }
                        }
                        else
                        {
                            // Normal without a preceding press resets to the idle pose.
                            PlayIdle();
                        }
                    }
                    break;
                case UIButtonColor.State.Pressed:
                    {
                        if (isPressed)
                        {
                        // Already played this anim. Don't play again
                        break;
                        }
                        else
                        {
                            isPressed = true;
                        }

                        if (pressedAnim != null)
                        {
                            // Forward speed is restored in case the last run was reversed.
                            legacyAnimation[PRESSED_ANIM_NAME].speed = 1f;

                        // Play clip so we can get clipspeed and correctly sample the end of the clip
                        legacyAnimation[PRESSED_ANIM_NAME].time = 0f;

                            legacyAnimation.Play(PRESSED_ANIM_NAME);
                        }
                    }
                    break;
                case UIButtonColor.State.Disabled:
                    {
                        if (disabledAnim != null)
                        {
                            legacyAnimation.Play(DISABLED_ANIM_NAME);
                        }
                    }
                    break;
                // Hover without a preceding press does nothing.
                case UIButtonColor.State.Hover:
                    {
                    //Play the animation in reverse from a PressedState
					//duplicated code from "Normal" because we get a contradicting hover state upon clicking
					if (isPressed)
                        {
                            isPressed = false;

                            // Checks the serialized field, so a clip swapped in under
                            // CLICKED_ANIM_NAME by ChangeAnimation plays only when
                            // clickedFromPressedAnim was assigned. Otherwise the pressed clip runs
                            // in reverse.
                            if (clickedFromPressedAnim != null)
                            {
                                legacyAnimation.Play(CLICKED_ANIM_NAME);
                            }
                            else if (pressedAnim != null)
                            {
                                legacyAnimation[PRESSED_ANIM_NAME].speed = -1f;

                            // No need to account for clip speed here because we aren't getting 
                            // time until end of hwen we want to play it in reverse. Time should be fine 
                            // when set by editor
                            legacyAnimation[PRESSED_ANIM_NAME].time = legacyAnimation[PRESSED_ANIM_NAME].length;

                                legacyAnimation.Play(PRESSED_ANIM_NAME);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// animName must already be a clip on this Animation, or nothing changes. Otherwise the
        /// clip under animKey is replaced, for example "clickedAnim" swapped for the begin-quest
        /// click clip.
        /// </summary>
        public void ChangeAnimation(string animKey, string animName)
        {
            var animClip = legacyAnimation.GetClip(animName);
            if (animClip != null)
            {
                legacyAnimation.RemoveClip(animKey);
                legacyAnimation.AddClip(animClip, animKey);
            }
        }
    }
}
