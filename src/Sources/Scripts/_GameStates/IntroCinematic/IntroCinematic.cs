/*
 * Runs the intro sequence of chained beats. Show records a load-start analytics event, starts the
 * opening beat as number 1, adds the panel, activates the object and plays the intro music without
 * looping. Each beat registers itself through SetCurrentBeat when enabled, so presses always act
 * on the beat most recently shown. When the last beat finishes, it calls HandleFinalBeatOver. The
 * cinematic then logs load end, removes its panel, stops the music and raises CompleteCallback.
 */
namespace Kitty.GameStates.IntroCinematic
{
    using UnityEngine;
    using gs.log;
    using Kitty.Managers;
    using Core;
    using Kitty.Analytics;
    using System;

    public class IntroCinematic : BaseGameStateContainer
    {
        private static readonly Logger logger = gs.LoggerFactory.GetLogger<IntroCinematic>();

        public const string ASSET_ID = "IntroCinematic";

        [SerializeField]
        private IntroCinematicBeat openingBeat;

        [SerializeField]
        private Animation showSkipAnimator;

        private IntroCinematicBeat currentBeat;
        private bool skipPressedOnce;

        /// <summary>
        /// Starts with an empty delegate, so it can be raised with no subscribers.
        /// </summary>
        public event Action CompleteCallback = delegate { };

        public void Show()
        {
            AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("introvideo", -1));
            openingBeat.Show(1);
            PanelManager.AddPanel(gameObject.GetComponent<UIPanel>(), true, false, string.Empty);
            gameObject.SetActive(true);
            AudioManager.PlayMusic("mus_intro", AudioManager.MusicTransition.IMMEDIATE_NO_LOOP);
        }

        private void OnComplete()
        {
            AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("introvideo"));
            PanelManager.RemovePanel(gameObject.GetComponent<UIPanel>());
            AudioManager.StopMusic();
            CompleteCallback();
        }

        private void OnPress(bool pressed)
        {
            // The first press only plays the skip prompt animation. Each later press logs a skip
            // with the current beat number and advances one beat. skipPressedOnce is never reset.
            if (pressed)
            {
                if (!skipPressedOnce)
                {
                    skipPressedOnce = true;
                    showSkipAnimator.Play();
                }
                else if (currentBeat != null)
                {
                    AnalyticsManager.TrackEvent("GAME_TUTORIALSKIP", new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "step_num", currentBeat.BeatNumber }
                    });
                    currentBeat.ShowNextBeat();
                }
            }
        }

        public void HandleFinalBeatOver()
        {
            OnComplete();
        }

        public void SetCurrentBeat(IntroCinematicBeat beat)
        {
            currentBeat = beat;
        }
    }
}
