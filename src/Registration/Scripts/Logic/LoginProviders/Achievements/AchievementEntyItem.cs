/*
 * Shows one achievement group as a UI row and lets the player claim its reward. UpdateDisplay
 * takes the group's first tier whose quest is ACTIVE or READY_TO_COMPLETE and sets the states,
 * texts, meter and reward from it; with no such tier, the group shows as complete. Claiming hides
 * the quest, raises AchievementRewardClaimedEvent, grants the reward and plays the star-out clip.
 * When a star proxy reports that clip done, the row refreshes to the next tier and re-enables the
 * claim button. CompareTo sorts rows by completion, tier and display index.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.UI;
using Kitty.UI.Items;
using Kitty.UI.State;
using Kitty.Utils;
using Kitty.Managers;
using UnityEngine;

public class AchievementEntyItem : MonoBehaviour, System.IComparable, System.IDisposable
{
    /// <summary>
    /// The event is static, so every entry shares it. It is raised after the quest is set HIDDEN
    /// and before the reward is added to inventory.
    /// </summary>
    public static System.Action<AchievementDef, AchievementGroupDef> AchievementRewardClaimedEvent;

    public enum State
    {
        ReadyToCollect,
        InProgress,
        Complete
    }

    #region Private Variables

    [Header("UI Variables")]

    [Tooltip("Icon for the achievement group")]
    [SerializeField] private UIAsyncTexture icon;

    [Tooltip("Title for the achievement group")]
    [SerializeField] private TMPro.TextMeshPro title;

    [Tooltip("Reward Icon for the achievement group")]
    [SerializeField] private ItemIcon rewardIcon;

    [Tooltip("Reward for the achievement group")]
    [SerializeField] private TMPro.TextMeshPro reward;

    [Tooltip("Reward for the achievement tier")]
    [SerializeField] private TMPro.TextMeshPro description;

    [Tooltip("Progress meter for achievement progress")]
    [SerializeField] private UIProgressBar progressMeter;

    [Tooltip("Lable to show x/y progress")]
    [SerializeField] private TMPro.TextMeshPro meterCount;

    [Tooltip("State controller for state of achievement")]
    [SerializeField] private UIStateController overallStateController;

    [Tooltip("State controller for state of stars")]
    [SerializeField] private UIStateController starStateController;
    
    [Tooltip("Animation controller for star1")]
    [SerializeField] private Animation star1Controller;

    [Tooltip("Animation proxy for star1")]
    [SerializeField] private AnimatorProxy star1AnimatorProxy;

    [Tooltip("Animation controller for star2")]
    [SerializeField] private Animation star2Controller;

    [Tooltip("Animation proxy for star2")]
    [SerializeField] private AnimatorProxy star2AnimatorProxy;

    [Tooltip("Animation controller for star3")]
    [SerializeField] private Animation star3Controller;

    [Tooltip("Animation proxy for star3")]
    [SerializeField] private AnimatorProxy star3AnimatorProxy;

    [Tooltip("Animation controller to play flash on tier/state change")]
    [SerializeField] private Animation stateChangeGlowController;

    [Tooltip("Particle to play on star on entry that is in to collect state")]
    [SerializeField] private ParticleSystem starCollectParts;

    /// <summary>
    /// Bounds for UnityEngine.Random.Range, whose float form includes both ends, so each ready row
    /// gets its own star-in delay when staggered.
    /// </summary>
    [Tooltip("Star anim in delay for staggering in anim in stars on enter menu Min")]
    [SerializeField] private float starInMinTime;

    [Tooltip("Star anim in delay for staggering in anim in stars on enter menu Max")]
    [SerializeField] private float starInMaxTime;

    [Tooltip("Collect button")]
    [SerializeField] private UIButton claimButton;

    #endregion

    #region Private Variables

    //Animaton states name constant
    private const string IN_PROGRESS = "InProgress";
    /// <summary>
    /// The ACTIVE branch maps tier n to Stars(n-1)_Complete. The ready branch maps tier n to
    /// Stars(n)_Complete_Collect. For example, an ACTIVE tier 2 shows Stars1_Complete and a ready
    /// tier 2 shows Stars2_Complete_Collect.
    /// </summary>
    private const string READY_TO_COLLECT = "ReadyToCollect";
    private const string COMPLETE = "Complete";
    private const string STARS0__COMPLETE = "Stars0_Complete";
    private const string STARS1__COMPLETE__COLLECT = "Stars1_Complete_Collect";
    private const string STARS1__COMPLETE = "Stars1_Complete";
    private const string STARS2__COMPLETE__COLLECT = "Stars2_Complete_Collect";
    private const string STARS2__COMPLETE = "Stars2_Complete";
    private const string STARS3__COMPLETE__COLLECT = "Stars3_Complete_Collect";
    private const string STARS3__COMPLETE = "Stars3_Complete";

    private const string STAR_IN_ANIM = "UI_AchieveStar_In";
    private const string STAR_OUT_ANIM = "UI_AchieveStar_Out";

    //Model data
    private AchievementGroupDef groupDef;
    /// <summary>
    /// The tier currently shown. It is null once no tier is ACTIVE or READY_TO_COMPLETE, and
    /// UpdateDisplay and CompareTo both treat null as a complete group.
    /// </summary>
    private AchievementDef activeTierAchievementDef;
    /// <summary>
    /// Copied from groupDef in Init and used only as the sort tie-breaker.
    /// </summary>
    private int displayIndex;

    #endregion

    public State state { get; private set; }

    public void Init(AchievementGroupDef groupDef)
    {
        this.groupDef = groupDef;

        UpdateDisplay(staggerStateChange: true);
        // This is set after UpdateDisplay, which does not read it. CompareTo does read it, so rows
        // are sorted correctly only after Init.
        displayIndex = groupDef.DisplayIndex;
    }

    public void Dispose()
    {
        // Cancels a staggered TransitionInStars that is still waiting, so it does not fire on a
        // disposed row.
        Core.DelayedCallController.CancelCall(TransitionInStars);
    }

    #region Monobehvaiour
    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps one handler per proxy across
        // enable cycles.
        star1AnimatorProxy.AnimationComplete += HandleAnimationComplete;
        star2AnimatorProxy.AnimationComplete += HandleAnimationComplete;
        star3AnimatorProxy.AnimationComplete += HandleAnimationComplete;
    }

    private void OnDisable()
    {
        star1AnimatorProxy.AnimationComplete -= HandleAnimationComplete;
        star2AnimatorProxy.AnimationComplete -= HandleAnimationComplete;
        star3AnimatorProxy.AnimationComplete -= HandleAnimationComplete;
    }

    #endregion

    #region Internal
    private void UpdateDisplay(bool staggerStateChange)
    {
        //Quest Achievement Updates (Ignoring hidden quests)
        activeTierAchievementDef = null;
        // Tiers are scanned in list order and the first match wins. Claimed tiers are HIDDEN and
        // skipped, so after tier 1 is claimed the scan settles on tier 2.
        foreach (var achievDef in groupDef.AchievementDefs)
        {
            if (KittyQuestManager.GetQuestState(achievDef.Id) == KQuest.State.ACTIVE ||
                KittyQuestManager.GetQuestState(achievDef.Id) == KQuest.State.READY_TO_COMPLETE)
            {
                activeTierAchievementDef = achievDef;
                break;
            }
        }

        //Update UI
        if (activeTierAchievementDef != null)
        {
            // A Tier outside 1 to 3 leaves the star state unchanged.
            if (KittyQuestManager.GetQuestState(activeTierAchievementDef.Id) == KQuest.State.ACTIVE)
            {
                //In progress
                overallStateController.ChangeState(IN_PROGRESS);
                state = State.InProgress;

                //Star State
                switch (activeTierAchievementDef.Tier)
                {
                    case 1:
                        starStateController.ChangeState(STARS0__COMPLETE);
                        break;
                    case 2:
                        starStateController.ChangeState(STARS1__COMPLETE);
                        break;
                    case 3:
                        starStateController.ChangeState(STARS2__COMPLETE);
                        break;
                }
            }
            else
            {
                //Ready to collect
                overallStateController.ChangeState(READY_TO_COLLECT);
                state = State.ReadyToCollect;

                //Star State
                if (staggerStateChange == true)
                {
                    // Init staggers the stars with a random delay. The refresh after a claim
                    // passes false and shows them at once.
                    Core.DelayedCallController.DelayCall(UnityEngine.Random.Range(starInMinTime, starInMaxTime), TransitionInStars);
                }
                else
                {
                    TransitionInStars();
                }
            }

            // The description and the meter both use only the first completion requirement of the
            // tier.
            description.text = LocalizationUtils.Get(groupDef.DescriptionString, new Dictionary<string, string>
            {
                {"{VALUE}", activeTierAchievementDef.CompletionReqList[0].Target.ToString()},
            });

            var progress = KittyQuestManager.GetCompletionReqProgressValue(activeTierAchievementDef.Id, activeTierAchievementDef.CompletionReqList[0].Id);
            var target = activeTierAchievementDef.CompletionReqList[0].Target;

            // Progress is clamped for display: progress 12 against target 10 shows 10 as the
            // numerator and a meter of 1.0.
            if (progress > target)
            {
                progress = target;
            }

            meterCount.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>
            {
                {"{NUMERATOR}", progress.ToString()},
                {"{DENOMINATOR}", target.ToString()},
            });

            // A zero target skips the division and leaves the meter at its previous value.
            if (target != 0)
            {
                progressMeter.value = (float)progress / (float)target;
            }

            //Do this last as COMPLETE animation sets star state to completed if transitioned between, timing issue
            var activeTierReward = activeTierAchievementDef.RewardDefList[0];
            reward.text = activeTierReward.Value.ToString();
            rewardIcon.ItemId = activeTierReward.Type;
        }
        else
        {
            // All tiers have been claimed, so the description uses the last tier's target, which
            // is the group's final threshold.
            state = State.Complete;
            overallStateController.ChangeState(COMPLETE);

            starStateController.ChangeState(STARS3__COMPLETE);

            description.text = LocalizationUtils.Get(groupDef.DescriptionString, new Dictionary<string, string>
            {
                {"{VALUE}", groupDef.AchievementDefs[groupDef.AchievementDefs.Count - 1].CompletionReqList[0].Target.ToString()},
            });
        }

        title.text = LocalizationUtils.Get(groupDef.TitleString);
        icon.TextureAssetId = groupDef.IconAssetId;
    }

    //Called from UI in editor
    public void OnCollectButtonPressed()
    {
        // Re-checks READY_TO_COMPLETE, so a press after the quest became HIDDEN does nothing. The
        // button also stays disabled until the star-out clip completes.
        if (KittyQuestManager.GetQuestState(activeTierAchievementDef.Id) == KQuest.State.READY_TO_COMPLETE)
        {
            claimButton.enabled = false;

            // The quest is set HIDDEN before the event fires, so listeners and the next
            // UpdateDisplay see it as HIDDEN.
            KittyQuestManager.SetQuestState(activeTierAchievementDef.Id, KQuest.State.HIDDEN);

            AchievementRewardClaimedEvent?.Invoke(activeTierAchievementDef, groupDef);

            var reward = activeTierAchievementDef.RewardDefList[0];

            // The delta returned by the inventory is what the flying loot effect receives. The
            // effect starts near the reward label.
            var delta = InventoryManager.AddAchievementInventoryItem(reward.Type, reward.Value, activeTierAchievementDef.Id);
            LootManager.CreateTweeningLootDoober(delta, reward.Type, reward.Value, DooberManager.RandomizeUIStartPoint(this.reward.transform.position));

            // Plays the out clip on the star for the claimed tier. The row stays on this tier
            // until HandleAnimationComplete refreshes it.
            switch (activeTierAchievementDef.Tier)
            {
                case 1:
                    star1Controller.Play(STAR_OUT_ANIM);
                    break;
                case 2:
                    star2Controller.Play(STAR_OUT_ANIM);
                    break;
                case 3:
                    star3Controller.Play(STAR_OUT_ANIM);
                    break;
            }

            starCollectParts.Stop();
        }
    }

    private void TransitionInStars()
    {
        //Randomized start so object may have been destroyed if swap tabs during transition in
        //Avoid NRE
        if (starStateController == null)
        {
            return;
        }

        // A ready tier n plays the in clip on star n and starts the particles. With no active
        // tier, or no particles, the row shows all three stars complete.
        if (activeTierAchievementDef != null && starCollectParts != null)
        {
            switch (activeTierAchievementDef.Tier)
            {
                case 1:
                    starStateController.ChangeState(STARS1__COMPLETE__COLLECT);
                    if (star1Controller != null)
                    {
                        star1Controller.Play(STAR_IN_ANIM);
                    }
                    break;
                case 2:
                    starStateController.ChangeState(STARS2__COMPLETE__COLLECT);
                    if (star2Controller != null)
                    {
                        star2Controller.Play(STAR_IN_ANIM);
                    }
                    break;
                case 3:
                    starStateController.ChangeState(STARS3__COMPLETE__COLLECT);
                    if (star3Controller != null)
                    {
                        star3Controller.Play(STAR_IN_ANIM);
                    }
                    break;
            }

            starCollectParts.Play();
        }
        else
        {
            //Complete
            starStateController.ChangeState(STARS3__COMPLETE);
        }
    }

    /// <summary>
    /// Only STAR_OUT_ANIM matters here. The claim has already hidden the quest, so
    /// UpdateDisplay(false) moves to the next tier at once, then the row flashes and the claim
    /// button is re-enabled.
    /// </summary>
    private void HandleAnimationComplete(string animation)
    {
        if (animation == STAR_OUT_ANIM)
        {
            UpdateDisplay(false);
            stateChangeGlowController.Play();

            claimButton.enabled = true;
        }
    }
    #endregion

    #region Sort Implementation
    /// <summary>
    /// A null argument returns 1, so null sorts before any row. Two rows with no active tier
    /// compare by displayIndex.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj == null)
        {
            return 1;
        }

        AchievementEntyItem other = obj as AchievementEntyItem;
        if (other != null)
        {
            //Complete
            if (activeTierAchievementDef == null && other.activeTierAchievementDef == null)
            {
                return displayIndex.CompareTo(other.displayIndex);
            }
            //Complete below in progress
            else if (activeTierAchievementDef == null && other.activeTierAchievementDef != null)
            {
                // Returning -1 means that, in an ascending sort, a complete row comes before an
                // in-progress one.
                return -1;
            }
            //In progress above complete
            else if (activeTierAchievementDef != null && other.activeTierAchievementDef == null)
            {
                return 1;
            }
            else
            {
                //Get tier of quest(index), if tier of both quest match => Display Index else Tier Comparison
                var compareTo = groupDef.AchievementDefs.IndexOf(activeTierAchievementDef);
                var otherCompareTo = other.groupDef.AchievementDefs.IndexOf(other.activeTierAchievementDef);

                if (compareTo == otherCompareTo)
                {
                    return displayIndex.CompareTo(other.displayIndex);
                }

                return otherCompareTo.CompareTo(compareTo);
            }
        }

        throw new System.ArgumentException("Attempting to compare an acheievment entry item against another type");
    }
    #endregion
}
