/*
 * Turns calls from animation clips into C# events so other scripts can react to animation
 * milestones. Each On method takes one string and forwards it to its event only when at least one
 * handler is subscribed. That public method shape is one Unity animation events can call by name.
 * ClearAllEvents drops every subscriber at once.
 */
namespace Kitty.Utils
{
    using UnityEngine;

    public class AnimatorProxy : MonoBehaviour
    {
        #region Events
        public delegate void AnimationStartedHandler(string animation);
        public event AnimationStartedHandler AnimationStarted;

        public delegate void AnimationCompleteHandler(string animation);
        public event AnimationCompleteHandler AnimationComplete;

        public delegate void AnimationEventHandler(string animation);
        public event AnimationEventHandler GenericAnimationEvent;
        #endregion

        public void OnAnimationStarted(string animation)
        {
            if (AnimationStarted != null)
            {
                AnimationStarted(animation);
            }
        }

        public void OnAnimationComplete(string animation)
        {
            if (AnimationComplete != null)
            {
                AnimationComplete(animation);
            }
        }

        public void OnGenericAnimationEvent(string eventId)
        {
            if (GenericAnimationEvent != null)
            {
                GenericAnimationEvent(eventId);
            }
        }

        /// <summary>
        /// Nulling the events removes handlers added by any object, not just the caller's own.
        /// </summary>
        public void ClearAllEvents()
        {
            AnimationStarted = null;
            AnimationComplete = null;
            GenericAnimationEvent = null;
        }
    }
}
