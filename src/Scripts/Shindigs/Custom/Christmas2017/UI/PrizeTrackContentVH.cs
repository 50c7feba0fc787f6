/*
 * Shows the event prize track. Init links each checkpoint view to its checkpoint definition and
 * the one before it, and hides the reward menu. SetProgress and SetProgressComplete drive the
 * progress text and bar. ShowRewardMenu fills the reward menu's properties for one checkpoint and
 * opens it, handing on the completion callback.
 */
using System;
using System.Collections.Generic;

using Core;
using Kitty.DataModel;
using Kitty.Shindigs.Common.PrizeTrack;
using Kitty.Shindigs.Common.UI;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class PrizeTrackContentVH : ShindigMenuContentVH
    {
        public const string ASSET_ID = "Event_Christmas17_Panel_PrizeTrack";

        [SerializeField]
        private PrizeTrackCheckpointVH[] checkpoints;
        [SerializeField]
        private UIProgressBar progressBar;
        [SerializeField]
        private TMPro.TextMeshPro progressText;
        [SerializeField]
        private PrizeTrackRewardMenu rewardMenu;

        [SerializeField]
        private float progressBarTweenSeconds = 1f;
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PrizeTrackContentVH>();

        public PrizeTrackContentVH()
        {
        }

        public void Init(PrizeTrackDef def)
        {
            // The loop stops at whichever is shorter, the serialized views or the defined
            // checkpoints. Any extra views are left without Init.
            for (int i = 0; i < checkpoints.Length && i < def.PrizeCheckpoints.Length; i++)
            {
                if (i != 0)
                {
                    checkpoints[i].Init(def.PrizeCheckpoints[i], def.PrizeCheckpoints[i - 1]);
                }
                else
                {
                    // The first checkpoint has no previous checkpoint, so null is passed.
                    checkpoints[i].Init(def.PrizeCheckpoints[i], null);
                }
            }

            if (rewardMenu != null)
            {
                rewardMenu.gameObject.SetActive(false);
            }
        }

        public void SetCheckpointState(int checkPointIndex, string state)
        {
            // An index outside the serialized views is logged and ignored instead of throwing.
            if (checkPointIndex < 0 || checkPointIndex >= checkpoints.Length)
            {
                logger.Error("CheckPointIndex '{0}' is out of range!", checkPointIndex);
                return;
            }

            checkpoints[checkPointIndex].ChangeState(state);
        }

        /// <summary>
        /// Worked example: current 45 and target 60 set the bar to 0.75. A current of 70 is clamped
        /// to 1. A target of about zero sets the bar to 0 and avoids dividing by zero. Both numbers
        /// in the text are rounded to whole values.
        /// </summary>
        public void SetProgress(float current, float target)
        {
            progressText.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>
            {
                { "{NUMERATOR}", current.ToString("0") },
                { "{DENOMINATOR}", target.ToString("0") }
            }
            );

            if (Mathf.Approximately(0f, target))
            {
                progressBar.value = 0f;
            }
            else
            {
                progressBar.value = Math.Min(current / target, 1f);
            }
        }

        public void SetProgressComplete()
        {
            progressText.text = LocalizationUtils.Get("complete-exclamation");
            progressBar.value = 1f;
        }

        public float ProgressBarTweenSeconds
        {
            get { return progressBarTweenSeconds; }
        }

        /// <summary>
        /// The reward menu gets a new PropertyContainer each time, filled before Init and Show so
        /// it can read the checkpoint index, definition, reward contexts and grand prize flag.
        /// Without a reward menu, the error is logged and onComplete still runs, so the caller's
        /// flow carries on.
        /// </summary>
        public void ShowRewardMenu(int checkPointIndex, PrizeCheckpointDef checkpointDef, IDeltaContext[] rewardContexts, bool isGrandPrize, Action onComplete)
        {
            if (rewardMenu != null)
            {
                rewardMenu.gameObject.SetActive(true);
                rewardMenu.Properties = new PropertyContainer();
                rewardMenu.Properties["prize-checkpoint-index"] = checkPointIndex;
                rewardMenu.Properties["prize-checkpoint-def"] = checkpointDef;
                rewardMenu.Properties["delta-contexts"] = rewardContexts;
                rewardMenu.Properties["is-grand-prize"] = isGrandPrize;

                rewardMenu.Init(onComplete);
                rewardMenu.Show();
            }
            else
            {
                logger.Error("Missing serialized field PrizeTrackRewardMenu!");
                if (onComplete != null)
                {
                    onComplete.Invoke();
                }
            }
        }
    }
}
