/*
 * Bridges animator state callbacks to the global event dispatcher and lets code wait for a
 * particular state on a particular animator. Behaviours attached to states in an animator
 * controller dispatch entered, exited and looped events carrying the animator, state info and
 * layer. The static Respond methods register, through OneOffEventSubscriber, a handler whose
 * predicate accepts only events from the given animator whose state matches a name or tag. Every
 * animator dispatches under the same event names, so that predicate is what keeps responses apart.
 */
using Core;
using gs;
using gs.log;
using UnityEngine;

namespace Kitty.Events
{

    /// <summary>
    /// With SharedBetweenAnimators, one instance serves every animator using the controller. The
    /// class therefore keeps no fields and takes the animator from each callback.
    /// </summary>
    [SharedBetweenAnimators]
    public class AnimationStateEvents : StateMachineBehaviour
    {

        static readonly Logger logger = LoggerFactory.GetLogger<AnimationStateEvents>();

        public static void RespondEnter(Animator animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            RespondByName("ANIMATOR_STATE_ENTERED", animator, stateName, callback);
        }

        public static void RespondExit(Animator animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            RespondByName("ANIMATOR_STATE_EXITED", animator, stateName, callback);
        }

        /// <summary>
        /// The stateName argument is matched as a state tag, not a state name.
        /// </summary>
        public static void RespondEnterByTag(Animator animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            RespondByTag("ANIMATOR_STATE_ENTERED", animator, stateName, callback);
        }

        public static void RespondExitByTag(Animator animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            RespondByTag("ANIMATOR_STATE_EXITED", animator, stateName, callback);
        }

        #region StateMachineBehaviour

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            GlobalEventDispatcher.DispatchEvent("ANIMATOR_STATE_ENTERED", new AnimationStateEventArgs(animator, stateInfo, layerIndex));
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Reads what the layer is playing now. A match with the exiting state's full path hash
            // means that state is still current.
            AnimatorStateInfo animatorState = animator.GetCurrentAnimatorStateInfo(layerIndex);
            // Ignore this exit - the state machine seems to have a bug of invoking exit twice in some edge cases, which causes the animation to "flash" before its frame reset
            if (animatorState.fullPathHash == stateInfo.fullPathHash) return;

            GlobalEventDispatcher.DispatchEvent("ANIMATOR_STATE_EXITED", new AnimationStateEventArgs(animator, stateInfo, layerIndex));
        }

        #endregion

        #region Private Statics

        private static void RespondByName(string eventType, UnityEngine.Object animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            // The dispatcher is global, so the predicate rejects events from other animators and
            // from states with a different name. Because animators are compared by reference, two
            // animators with identical controllers stay separate.
            var isStateResponse = new System.Func<object, bool>(e =>
            {
                return (((AnimationStateEventArgs)e).Animator == animator && ((AnimationStateEventArgs)e).AnimatorStateInfo.IsName(stateName));
            });
            OneOffEventSubscriber.Create(eventType, ((eventId, eventData) =>
            {
                callback((AnimationStateEventArgs)eventData);
            }), isStateResponse);
        }

        private static void RespondByTag(string eventType, UnityEngine.Object animator, string tagName, System.Action<AnimationStateEventArgs> callback)
        {
            var isTagResponse = new System.Func<object, bool>(e =>
            {
                return (((AnimationStateEventArgs)e).Animator == animator && ((AnimationStateEventArgs)e).AnimatorStateInfo.IsTag(tagName));
            });
            OneOffEventSubscriber.Create(eventType, ((eventId, eventData) =>
            {
                callback((AnimationStateEventArgs)eventData);
            }), isTagResponse);
        }

        #endregion
    }

    /// <summary>
    /// This behaviour is not shared between animators, so each animator gets its own instance and
    /// its own lastNormalizedTime.
    /// </summary>
    public class AnimationStateUpdateEvents : StateMachineBehaviour
    {
        float lastNormalizedTime;

        public static void RespondLoop(Animator animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            Respond("ANIMATOR_STATE_LOOPED", animator, stateName, callback);
        }


        #region StateMachineBehaviour

        /// <summary>
        /// Seeds the last time on entry. Otherwise a value left from an earlier visit, such as 3.4,
        /// would hide the first wrap until normalizedTime reached 4.0.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            lastNormalizedTime = stateInfo.normalizedTime;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Checking on exit as well catches a wrap that happens on the state's last frame.
            CheckLoop(animator, stateInfo, layerIndex);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            CheckLoop(animator, stateInfo, layerIndex);
        }

        private void CheckLoop(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!stateInfo.loop)
                return;

            // The whole part of normalizedTime counts completed cycles. Going from 0.95 to 1.02
            // gives 0 and then 1, so one event fires. A jump of several cycles in one frame still
            // fires only one event.
            if (Mathf.FloorToInt(stateInfo.normalizedTime) > Mathf.FloorToInt(lastNormalizedTime))
            {
                GlobalEventDispatcher.DispatchEvent("ANIMATOR_STATE_LOOPED", new AnimationStateEventArgs(animator, stateInfo, layerIndex));
            }

            lastNormalizedTime = stateInfo.normalizedTime;
        }


        #endregion

        #region Private Statics

        /// <summary>
        /// Applies the same animator and state-name filter as RespondByName, but to the looped
        /// event.
        /// </summary>
        private static void Respond(string eventType, UnityEngine.Object animator, string stateName, System.Action<AnimationStateEventArgs> callback)
        {
            var isStateResponse = new System.Func<object, bool>(e =>
            {
                return (((AnimationStateEventArgs)e).Animator == animator && ((AnimationStateEventArgs)e).AnimatorStateInfo.IsName(stateName));
            });
            OneOffEventSubscriber.Create(eventType, ((eventId, eventData) =>
            {
                callback((AnimationStateEventArgs)eventData);
            }), isStateResponse);
        }
        #endregion
    }
}
