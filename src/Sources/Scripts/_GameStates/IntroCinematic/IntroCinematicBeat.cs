/*
 * One step of the intro cinematic, linked to the next step through nextBeat. Show stores the step
 * number, logs it, activates the object and plays its animation. ShowNextBeat shows the following
 * beat with the number plus one and plays this beat's alpha tween. On the last beat, ShowNextBeat
 * ends the sequence instead. After waiting one frame, HandleAnimOver lets the last beat log step
 * -1 and notify the cinematic, and it then deactivates the beat.
 */
namespace Kitty.GameStates.IntroCinematic
{
    using System.Collections;
    using UnityEngine;
    using gs.log;
    using Kitty.Managers;
    using Kitty.Analytics;
    using Core;
    using System.Collections.Generic;

    public class IntroCinematicBeat : MonoBehaviour
    {
        private static readonly Logger logger = gs.LoggerFactory.GetLogger<IntroCinematicBeat>();

        [SerializeField]
        private Animation animator;

        [SerializeField]
        private IntroCinematicBeat nextBeat;

        [SerializeField]
        private IntroCinematic introCinematic;

        [SerializeField]
        private TweenAlpha tweenAlpha;

        /// <summary>
        /// Stays 1 unless Show is given another number; numbers are assigned by the previous beat.
        /// </summary>
        private int beatNumber = 1;

        #region Unity

        public void OnEnable()
        {
            if (introCinematic != null)
            {
                // Activating the object in Show triggers this, so the cinematic's current beat
                // switches to the newly shown beat before ShowNextBeat returns.
                introCinematic.SetCurrentBeat(this);
            }
        }

        #endregion // Unity

        public void Show(int beatNumber = 1)
        {
            this.beatNumber = beatNumber;
            AnalyticsManager.TrackEvent("GAME_TUTORIALSTEP", new Dictionary<string, object>
            {
                { "step_num", beatNumber }
            });
            gameObject.SetActive(true);
            animator.Play();
        }

        public void ShowNextBeat()
        {
            if (nextBeat != null)
            {
                // For example, if this beat is number 2, the next beat is shown as 3.
                nextBeat.Show(this.beatNumber + 1);
                tweenAlpha.PlayForward();
            }
            else
            {
                // With no next beat, skipping the last beat ends the cinematic through the same
                // path as its animation finishing.
                HandleAnimOver();
            }
        }

        public void HandleAnimOver()
        {
            // Runs through a coroutine so the work happens one frame later; every call deactivates
            // this beat, even when it has a next beat.
            StartCoroutine(HandleAnimOverAtEndOfFrame());
        }

        private IEnumerator HandleAnimOverAtEndOfFrame()
        {
            // Yielding 0 waits a single frame before continuing.
            yield return 0;
            if (nextBeat == null)
            {
                // Step -1 marks the end of the intro in analytics.
                AnalyticsManager.TrackEvent("GAME_TUTORIALSTEP", new Dictionary<string, object>
                {
                    { "step_num", -1 }
                });
                introCinematic.HandleFinalBeatOver();
            }
            gameObject.SetActive(false);
        }

        public int BeatNumber
        {
            get
            {
                return beatNumber;
            }
        }
    }
}
