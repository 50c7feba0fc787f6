/*
 * Drives one epic-quest entry in the quest log. UpdateView stores the model and maps its state,
 * with a level-based override, to one of three UI states. It fills the call-to-action, locked and
 * progress texts, tweens the progress bar, replays the meter animation only when the quest or
 * shown state changes, and sets the button's click delay and click animation. OnClick and the
 * tooltip handler read the model that UpdateView last stored, so UpdateView must run before them.
 * Init wires the tooltip before any of this, and ShowCompleteFlow and PlayCatHeadAnimation run
 * one-off animations with completion callbacks.
 */
using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class QuestLogEpicQuestView : MonoBehaviour
    {
        /// <summary>
        /// Names of states on uiStateController. GetUIStateFromQuestState picks one of them, and
        /// UpdateView compares CurrentStateName against STATE_START.
        /// </summary>
        public const string STATE_IN_PROGRESS = "InProgress";
        public const string STATE_START = "Start";
        public const string STATE_LEVEL_LOCKED = "LevelLocked";

        public const string ANIMATION_LOOP_CAT_HEAD_BOUNCE = "UI_Animation_HUDQuestLog_EpicQuestCatHeadBounce";
        public const string ANIMATION_QUEST_PROGRESS = "UI_Animation_HUDQuestLog_EpicQuestProgress";
        public const string ANIMATION_QUEST_COMPLETE = "UI_Animation_HUDQuestLog_EpicQuestComplete";

        public const string DEFAULT_QUEST_BTN_CLICK = "UI_Anim_But_TxtReg_Click";
        public const string START_EPIC_QUEST_BTN_CLICK = "UI_Animation_HUDQuestLog_EpicQuestBeginAltButtonClick";

        [SerializeField]
        private UIStateController uiStateController = null;

        [SerializeField]
        private TextMeshPro ctaText = null;

        [SerializeField]
        private TextMeshPro lockedText = null;

        [SerializeField]
        private UIAsyncTexture questIconTexture = null;

        [SerializeField]
        private TextMeshPro progressText = null;

        [SerializeField]
        private UIProgressBar progressBar = null;

        [SerializeField]
        private TooltipReceiver tooltipReceiver = null;

        [SerializeField]
        private ParticleSystem finishParticleSystem = null;

        /// <summary>
        /// Seconds between starting the completion animation and firing the finish particle burst.
        /// </summary>
        [SerializeField]
        float finishQuestBurstDelay = 0.6f;

        /// <summary>
        /// Seconds the progress bar takes to tween to each new value.
        /// </summary>
        [SerializeField]
        float progressTweenTime = 0.2f;

        [SerializeField]
        private VelvoVikUIButton button = null;

        [SerializeField]
        private Animation buttonAnimation = null;

        [SerializeField]
        private AnimatorProxy buttonAnimatorProxy = null;

        [SerializeField]
        private AnimatorProxy catHeadAnimatorProxy = null;

        [SerializeField]
        private Animation catHeadAnimation = null;

        [SerializeField]
        private Animation meterAnimation = null;

        private EpicQuestModel model = null;
        private QuestLogView parentView = null;
        /// <summary>
        /// Shown state and quest id from the previous UpdateView, compared on the next call to
        /// decide whether to replay the meter animation. questId starts null, so the first call for
        /// a quest with a non-null id replays it.
        /// </summary>
        private int lastState = 0;
        private string questId = null;

        public EpicQuestModel Model { get { return model; } }
        public QuestLogView ParentView { get { return parentView; } }
        public VelvoVikUIButton Button {  get { return button; } }

        /// <summary>
        /// Hooks OnShowTooltip as the receiver's callback when a receiver is assigned, so it must
        /// run before any tooltip can show.
        /// </summary>
        public void Init(QuestLogView parentView)
        {
            this.parentView = parentView;

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                // The receiver field is nulled so a second Dispose does not dispose it again.
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }

            model = null;
        }

        public void Show()
        {
            ResetButtonState();
        }

        public void UpdateView(EpicQuestModel model, bool forcePlayProgress = false)
        {
            this.model = model;

            // Local copy so the display state can differ from model.State; the model itself is not
            // changed.
            int uiModelState = model.State;

            // Treat a locked quest as unlocked once the player meets its level requirement
            if (uiModelState == EpicQuestModel.EpicQuestState.Locked &&
                PlayerModel.Instance.Level >= model.Def.UnlockRequirement.LevelRequirement)
            {
                uiModelState = EpicQuestModel.EpicQuestState.Unlocked;
            }

            uiStateController.ChangeState(GetUIStateFromQuestState(uiModelState));

            // Start shows the looping cat-head bounce. Every other state stops it and puts the
            // button back to unit scale.
            if (uiStateController.CurrentStateName == STATE_START)
            {
                PlayAnimation(catHeadAnimation, ANIMATION_LOOP_CAT_HEAD_BOUNCE);
            }
            else
            {
                button.transform.localScale = Vector3.one;
                StopAnimation(catHeadAnimation);
            }

            ctaText.text = LocalizationUtils.Get(model.Def.CTAStringId);
            
            int levelRequirement = model.Def.UnlockRequirement.LevelRequirement;

            // A requirement within the player's max level shows the level text with {LEVEL} filled
            // in; a higher one shows coming-soon. Example: requirement 30 with MaxLevel 25 shows
            // coming-soon.
            if (levelRequirement <= PlayerModel.Instance.MaxLevel)
            {
                lockedText.text = LocalizationUtils.Get("level-locked", new Dictionary<string, string>()
                {
                    { "{LEVEL}", levelRequirement.ToString() }
                });
            }
            else
            {
                lockedText.text = LocalizationUtils.Get("coming-soon");
            }

            questIconTexture.TextureAssetId = model.Def.IconId;

            int visibleCompletedSubQuests = model.VisibleCompletedSubQuests;
            int visibleTotalSubQuests = model.VisibleTotalSubQuests;

            progressText.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>
            {
                    { "{NUMERATOR}", visibleCompletedSubQuests.ToString() },
                    { "{DENOMINATOR}", visibleTotalSubQuests.ToString() }
            });

            // Fraction of visible sub-quests done. It stays 0 when there are none, so nothing
            // divides by zero. Example: 3 of 4 gives 0.75.
            float progress = 0f;
            if (visibleTotalSubQuests > 0)
            {
                progress = (float)visibleCompletedSubQuests / visibleTotalSubQuests;
            }

            TweenProgressBar(progress);
            
            // The meter animation replays when forced, when a different quest is shown, or when
            // the shown state changed. Repeated updates for the same quest and state only tween
            // the bar. The tracking fields are written afterwards, so the next call compares
            // against this one.
            if (forcePlayProgress || model.Def.Id != questId || uiModelState != lastState)
            {
                PlayAnimation(meterAnimation, ANIMATION_QUEST_PROGRESS);
            }
            
            questId = model.Def.Id;
            lastState = uiModelState;

            // In the Start state the button waits 1 second before its click fires, and the
            // alternate begin animation is put into the clickedAnim slot. Other states clear the
            // delay and restore the default clicked animation. ChangeAnimation only swaps when a
            // clip with that name is already on the button's Animation component.
            if (uiModelState == EpicQuestModel.EpicQuestState.Unlocked)
            {
                button.VelvoVikUIButtonStateMachine.DelayToClick = true;
                button.VelvoVikUIButtonStateMachine.DelayToClickTime = 1f;
                button.VelvoVikUIButtonStateMachine.ChangeAnimation("clickedAnim", START_EPIC_QUEST_BTN_CLICK);
            }
            else
            {
                button.VelvoVikUIButtonStateMachine.DelayToClick = false;
                button.VelvoVikUIButtonStateMachine.ChangeAnimation("clickedAnim", DEFAULT_QUEST_BTN_CLICK);
            }
        }

        /// <summary>
        /// Cancels any running tween on the bar first so rapid updates don't leave two tweens
        /// writing the value. The new tween starts from the bar's current value, not from zero.
        /// </summary>
        private void TweenProgressBar(float progress)
        {
            LeanTween.cancel(progressBar.gameObject);
            LeanTween.value(progressBar.gameObject,
                progressBar.value,
                progress,
                progressTweenTime).setOnUpdate((newVal) =>
                {
                    progressBar.value = newVal;
                });
        }

        public void EnableButton(bool enable)
        {
            button.isEnabled = enable;
        }

        /// <summary>
        /// Checks model.State itself, not the level-adjusted state that UpdateView shows.
        /// </summary>
        public void OnClick()
        {
            if (model.State == EpicQuestModel.EpicQuestState.Unlocked)
            {
                parentView.StartEpicQuest(model.Def.Id);
            }
        }

        /// <summary>
        /// Builds the tooltip payload from the stored model. Locked quests get the level tooltip or
        /// coming-soon, using the same MaxLevel rule as the locked text. States above Unlocked get
        /// the quest's unlocked tooltip string. Unlocked adds nothing, and the tooltip is still
        /// shown with an empty payload.
        /// </summary>
        private void OnShowTooltip(GameObject tooltipTarget)
        {
            if (model == null)
            {
                return;
            }

            Core.PropertyContainer payload = new Core.PropertyContainer();

            if (model.State == EpicQuestModel.EpicQuestState.Locked)
            {
                int levelRequirement = model.Def.UnlockRequirement.LevelRequirement;

                if (levelRequirement <= PlayerModel.Instance.MaxLevel)
                {
                    payload.Add(new PropertyContainer.Property("loc_id", "epic-quest-locked-tooltip"));
                    payload.Add(new PropertyContainer.Property("loc_replacements", new Dictionary<string, string>
                {
                    { "{LEVEL}", model.Def.UnlockRequirement.LevelRequirement.ToString() }
                }));
                }
                else
                {
                    payload.Add(new PropertyContainer.Property("loc_id", "coming-soon"));
                }
            }
            else if (model.State > EpicQuestModel.EpicQuestState.Unlocked)
            {
                payload.Add(new PropertyContainer.Property("loc_id", model.Def.UnlockedTooltipStringId));
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.BODY, TooltipManager.TooltipShowSide.RIGHT, transform, payload);
        }

        /// <summary>
        /// Plays the meter animation and the completion animation on the button, calls onComplete
        /// when the button animator proxy next raises AnimationComplete, and fires the particle
        /// burst after finishQuestBurstDelay.
        /// </summary>
        public void ShowCompleteFlow(Action onComplete)
        {
            PlayAnimation(meterAnimation, ANIMATION_QUEST_PROGRESS);

            // Clears earlier listeners so only this call's callback runs.
            buttonAnimatorProxy.ClearAllEvents();
            buttonAnimatorProxy.AnimationComplete += (string _) =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            };

            buttonAnimation.Play(ANIMATION_QUEST_COMPLETE);

            DelayedCallController.DelayCall(finishQuestBurstDelay, () => 
            {
                // The particle object may start inactive, so it is switched on before Play.
                if(!finishParticleSystem.gameObject.activeSelf)
                {
                    finishParticleSystem.gameObject.SetActive(true);
                }

                finishParticleSystem.Play();
            }, false);
        }

        /// <summary>
        /// Clears previous listeners on every call, so a callback from an earlier call is dropped
        /// even when onComplete is null.
        /// </summary>
        public void PlayCatHeadAnimation(string animationName, Action<string> onComplete = null)
        {
            catHeadAnimatorProxy.ClearAllEvents();

            if (onComplete != null)
            {
                catHeadAnimatorProxy.AnimationComplete += animation =>
                {
                    if (onComplete != null)
                    {
                        onComplete(animation);
                    }
                };
            }

            catHeadAnimation.Play(animationName);
        }

        /// <summary>
        /// Stops before playing so the clip restarts from its beginning. A null Animation is
        /// skipped.
        /// </summary>
        private void PlayAnimation(Animation animation, string animationName)
        {
            StopAnimation(animation);

            if (animation != null)
            {
                animation.Play(animationName);
            }
        }

        private void StopAnimation(Animation animation)
        {
            if (animation != null)
            {
                animation.Stop();
            }
        }

        /// <summary>
        /// Returns the button to unit scale and to its idle pose, which is the pressed clip sampled
        /// at time 0.
        /// </summary>
        private void ResetButtonState()
        {
            button.transform.localScale = Vector3.one;
            button.VelvoVikUIButtonStateMachine.PlayIdle();
        }

        /// <summary>
        /// Locked maps to LevelLocked, Unlocked to Start, and every other state value to
        /// InProgress.
        /// </summary>
        private string GetUIStateFromQuestState(int questState)
        {
            switch (questState)
            {
                case EpicQuestModel.EpicQuestState.Locked:
                    {
                        return STATE_LEVEL_LOCKED;
                    }
                case EpicQuestModel.EpicQuestState.Unlocked:
                    {
                        return STATE_START;
                    }
                default:
                    {
                        return STATE_IN_PROGRESS;
                    }
            }
        }
    }
}
