/*
 * Runs the prize-track tab: Show binds the track view to the menu definition's prize track and
 * draws it. UpdateView sets each checkpoint's state and the progress bar. The currency gained
 * within the current checkpoint and the checkpoint index are saved in PlayerPrefs, so the bar
 * animates from zero only when progress changed since it was last shown. After the animation it
 * tries to claim the current checkpoint, which opens a reward menu whose close callback runs
 * UpdateView again. cancelUpdate stops pending tween callbacks from acting after Hide or Dispose.
 */
namespace Kitty.Shindigs.Custom.Christmas2017.UI {

    using Kitty.DataModel;
    using Kitty.Shindigs.Common.PrizeTrack;
    using Kitty.Shindigs.Common.UI;

    using System;

    using UnityEngine;

    /// <summary>
    /// A UserControl for the prize track.
    /// </summary>
    public class PrizeTrackContentUC : IShindigMenuUC {
        /// <summary>
        /// PlayerPrefs keys for the last currency and checkpoint shown; ProgressChanged compares
        /// against them.
        /// </summary>
        private const string LAST_COLLECTED_PRIZETRACK_CURRENCY_KEY = "PrizeTrackContentUC_lcpc";
        private const string LAST_COLLECTED_PRIZETRACK_CHECKPOINT_KEY = "PrizeTrackContentUC_lcpcp";

        private Christmas2017Menu menu;
        private PrizeTrackContentVH prizeTrackContent;
        /// <summary>
        /// Currency collected beyond the previous checkpoint's target, that is, progress within the
        /// current segment.
        /// </summary>
        private Int64 curPrizeCurrencyCollected;
        /// <summary>
        /// Set by Hide and Dispose, so a tween completing later neither claims rewards nor writes
        /// PlayerPrefs.
        /// </summary>
        private Boolean cancelUpdate;

        public PrizeTrackContentUC() {
            // Deliberately left blank.
        }

        public void Init(ShindigMenu menu) {
            this.menu = menu as Christmas2017Menu;
        }

        public void Dispose() {
            this.cancelUpdate = true;
            if (this.prizeTrackContent != null) {
                LeanTween.cancel(this.prizeTrackContent.gameObject);
                this.prizeTrackContent.UnregisterPanels();
            }
            this.menu = null;
        }

        public void Show() {
            this.cancelUpdate = false;
            this.prizeTrackContent = this.menu.GetContentVH<PrizeTrackContentVH>();
            this.prizeTrackContent.RegisterPanels();
            this.prizeTrackContent.Init(this.menu.Def.PrizeTrack);
            this.menu.SetActiveContent(this.prizeTrackContent);

            this.UpdateView();
        }

        public void Hide() {
            this.menu.UpdateView(false, true);

            this.cancelUpdate = true;
            this.menu.SetActiveContent(null);
            
            if (this.prizeTrackContent != null) {
                LeanTween.cancel(this.prizeTrackContent.gameObject);
                this.prizeTrackContent.UnregisterPanels();
            }
        }

        public void Update() {
            
        }

        public void UpdateView() {
            if (this.cancelUpdate ||
                this.prizeTrackContent == null) {
                return;
            }

            this.UpdateCheckpointStates();

            var model = this.menu.Model.PrizeTrackModel;
            var def = this.menu.Model.PrizeTrackModel.Def;

            // An index past the last checkpoint means every checkpoint has been passed, so the bar
            // is shown complete and no tween runs.
            if (model.CurrentCheckpointIndex >= def.PrizeCheckpoints.Length) {
                this.prizeTrackContent.SetProgressComplete();
                return;
            }

            // Example: 130 collected, last target 100 and current target 200 give 30 collected
            // against a relative target of 100, so the bar reads 30/100.
            this.curPrizeCurrencyCollected = Math.Max(model.PrizeCurrencyCollected - model.LastCheckpointTarget, 0);

            var currentCollected = Convert.ToSingle(this.curPrizeCurrencyCollected);
            var relativeTarget = Convert.ToSingle(Math.Max(model.CurrentCheckpointTarget - model.LastCheckpointTarget, 0));
            // Unchanged progress is drawn directly, with no animation.
            if (!this.ProgressChanged) {
                this.prizeTrackContent.SetProgress(currentCollected, relativeTarget);
                this.menu.UpdateView(false, true);
            } else {
                // The tween end is clamped to the target so the bar doesn't overshoot; 250
                // collected against a relative target of 100 animates to 100.
                LeanTween.value(this.prizeTrackContent.gameObject, 0, Math.Min(currentCollected, relativeTarget), this.prizeTrackContent.ProgressBarTweenSeconds)
                     .setOnUpdate((float value) => {
                         this.prizeTrackContent.SetProgress(value, relativeTarget);
                     })
                     .setOnComplete(() => {
                         if (!this.cancelUpdate) {
                            // The saved currency is updated only when no checkpoint was claimed.
                            // After a claim, the reward menu's close callback runs UpdateView
                            // again.
                            if (!this.TryClaimCurrentCheckpointRewards()) {
                                PlayerPrefs.SetInt(LAST_COLLECTED_PRIZETRACK_CURRENCY_KEY, Convert.ToInt32(this.curPrizeCurrencyCollected));
                            }

                            PlayerPrefs.SetInt(LAST_COLLECTED_PRIZETRACK_CHECKPOINT_KEY, model.CurrentCheckpointIndex);
                            this.menu.UpdateView(false, true);
                        }
                     });
            }
        }

        private void UpdateCheckpointStates() {
            for (int i = 0; i < this.menu.Def.PrizeTrack.PrizeCheckpoints.Length; ++i) {
                // Example: with the current index at 2, checkpoints 0 and 1 are complete, 2 is
                // active and 3 onward are plain prizes.
                var state = i < this.menu.Model.PrizeTrackModel.CurrentCheckpointIndex ? "PrizeComplete" :
                            i == this.menu.Model.PrizeTrackModel.CurrentCheckpointIndex ? "ActivePrize" :
                            "Prize";
                this.prizeTrackContent.SetCheckpointState(i, state);
            }
        }

        private Boolean TryClaimCurrentCheckpointRewards() {
            var checkpointIndex = this.menu.Model.PrizeTrackModel.CurrentCheckpointIndex;

            IDeltaContext[] deltaContexts;
            // Returns false without showing anything when the model refuses the claim.
            if (!this.menu.Model.PrizeTrackModel.TryClaimCheckpointRewards(checkpointIndex, out deltaContexts)) {
                return false;
            }

            this.prizeTrackContent.ShowRewardMenu(
                checkpointIndex,
                this.menu.Model.PrizeTrackModel.Def.PrizeCheckpoints[checkpointIndex],
                deltaContexts,
                checkpointIndex >= this.menu.Model.PrizeTrackModel.Def.PrizeCheckpoints.Length - 1,
                this.UpdateView);
            return true;
        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab) {
            return false;
        }

        public Boolean ProgressChanged {
            get {
                // Missing prefs read as 0, so on a first open at checkpoint 0 with nothing
                // collected this is false and the bar is set without animation.
                return PlayerPrefs.GetInt(LAST_COLLECTED_PRIZETRACK_CURRENCY_KEY, 0) != this.curPrizeCurrencyCollected ||
                       !(PlayerPrefs.GetInt(LAST_COLLECTED_PRIZETRACK_CHECKPOINT_KEY, 0) == this.menu.Model.PrizeTrackModel.CurrentCheckpointIndex);
            }
        }
    }
}
