/*
 * Runs the social competition screen, a menu whose tab bar picks one of five tab controllers; each
 * controller shows a panel that is created on first use under a shared content target. Show does
 * nothing until CompetitionDataManager has loaded. Once loaded, it subscribes to global events,
 * picks the opening tab (the end-of-competition flow tab when client rewards are ready) and
 * registers for help-request counts, and Hide removes those subscriptions again. Every panel
 * created through the lazy properties records its asset load id, so Init and Dispose can release
 * all loaded assets together. While data is loaded, Update refreshes the score, the countdown and
 * the active tab controller every frame.
 */
using Core;
using Core.AssetManager;
using gs;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Doobers;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
    public class CompetitionVH : BaseMenu, IEventHandler, ISocialNotificationListener
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CompetitionVH>();

        public const string ASSET_ID = "SocialCompetitionContainer";
        /// <summary>
        /// Localization key written to the timer label once the countdown target time has been
        /// reached or passed.
        /// </summary>
        private const string TIME_ENDED_LOC = "GuildCompetitionComplete_Time_Ended";
        /// <summary>
        /// State names given to helpBadgeSC; UpdateHelpBadge changes state only when the wanted
        /// name differs from the current one.
        /// </summary>
        private const string BADGE_ACTIVE = "Active";
        private const string BADGE_INACTIVE = "Inactive";


        [SerializeField]
        [Header("Competition")]
        private TextMeshPro timerLabel;
        [SerializeField]
        private TextMeshPro scoreLabel;
        [SerializeField]
        private Kitty.Social.Competitions.TaskRewardDooberReceiver taskRewardDooberReceiver;

        [SerializeField]
        private SocialHubTabContainer tabContainer;
        [SerializeField]
        private Transform contentTarget;

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;
        [SerializeField]
        private TooltipReceiver timerTooltipReceiver;
        [SerializeField]
        private TooltipReceiver scoreTooltipReceiver;

        [SerializeField]
        [Header("Help")]
        private UIStateController helpBadgeSC;
        [SerializeField]
        private TextMeshPro helpBadgeLabel;

        /// <summary>
        /// Builds a new array on every access, so callers can change the result without affecting
        /// anyone else; the lazy panel properties below load keys from this list.
        /// </summary>
        static public string[] AssetIds
        {
            get
            {
                return new[]
                {
                    "SocialCompetition_TasksPanel",
                    "SocialCompetition_CompetitionPanel",
                    "SocialCompetition_BadgesPanel",
                    "SocialCompetition_RewardsPanel",
                    "SocialCompetition_MyClubsPanel",
                    "SocialCompetitionToolTip",
                    "SocialCompetition_FundraiserComplete",
                    "SocialCompetition_GlobalLeaderboardPopup",
                    "SocialCompetition_RaceStart",

                };
            }
        }

        public SocialHubTabContainer TabContainer { get { return tabContainer; } }
        /// <summary>
        /// Created on first access: the asset is loaded synchronously and its load id is kept for
        /// UnloadAssets, then it is instantiated and parented under contentTarget with
        /// worldPositionStays false so the prefab's local layout is kept. Later calls return the
        /// cached component, and the other panel properties follow the same pattern.
        /// </summary>
        public TaskContentVH TaskContent
        {
            get
            {
                if (taskContent == null)
                {
                    LoadAsset("SocialCompetition_TasksPanel");
                    taskContent = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_TasksPanel").GetComponent<TaskContentVH>();
                    taskContent.transform.SetParent(contentTarget, false);
                }
                return taskContent;
            }
        }
        public ClanStandingsVH ClanStandings
        {
            get
            {
                if (clanStandings == null)
                {
                    LoadAsset("SocialCompetition_CompetitionPanel");
                    clanStandings = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_CompetitionPanel").GetComponent<ClanStandingsVH>();
                    clanStandings.transform.SetParent(contentTarget, false);
                }
                return clanStandings;
            }
        }
        public LeagueContentVH LeagueContent
        {
            get
            {
                if (leagueContent == null)
                {
                    LoadAsset("SocialCompetition_BadgesPanel");
                    leagueContent = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_BadgesPanel").GetComponent<LeagueContentVH>();
                    leagueContent.transform.SetParent(contentTarget, false);
                }
                return leagueContent;
            }
        }
        public CompetitionRewardsVH RewardContent
        {
            get
            {
                if (rewardContent == null)
                {
                    LoadAsset("SocialCompetition_RewardsPanel");
                    rewardContent = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_RewardsPanel").GetComponent<CompetitionRewardsVH>();
                    rewardContent.transform.SetParent(contentTarget, false);
                }
                return rewardContent;
            }
        }
        public ClanLeaderboardVH ClanLeaderboard
        {
            get
            {
                if (clanLeaderboard == null)
                {
                    LoadAsset("SocialCompetition_MyClubsPanel");
                    clanLeaderboard = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_MyClubsPanel").GetComponent<ClanLeaderboardVH>();
                    clanLeaderboard.transform.SetParent(contentTarget, false);
                }
                return clanLeaderboard;
            }
        }
        public CompetitionTooltip Tooltip
        {
            get
            {
                if (tooltip == null)
                {
                    LoadAsset("SocialCompetitionToolTip");
                    tooltip = AssetManager.Instance.Instantiate<GameObject>("SocialCompetitionToolTip").GetComponent<CompetitionTooltip>();
                    tooltip.transform.SetParent(contentTarget, false);
                }
                return tooltip;
            }
        }

        /// <summary>
        /// Unlike the tab panels, this popup is hidden right after creation, so first access only
        /// builds it and callers must show it themselves.
        /// </summary>
        public GlobalLeaderboardVH GlobalLeaderboard
        {
            get
            {
                if (globalLeaderboard == null)
                {
                    LoadAsset("SocialCompetition_GlobalLeaderboardPopup");
                    globalLeaderboard = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_GlobalLeaderboardPopup").GetComponent<GlobalLeaderboardVH>();
                    globalLeaderboard.transform.SetParent(contentTarget, false);
                    globalLeaderboard.Hide();
                }
                return globalLeaderboard;
            }
        }

        /// <summary>
        /// Also hidden as soon as it is created; OnHelpPressed is what shows it, with the
        /// "HowToPlay" argument.
        /// </summary>
        public RaceStartVH RaceStart
        {
            get
            {
                if (raceStart == null)
                {
                    LoadAsset("SocialCompetition_RaceStart");
                    raceStart = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_RaceStart").GetComponent<RaceStartVH>();
                    raceStart.transform.SetParent(contentTarget, false);
                    raceStart.Hide(true);
                }
                return raceStart;
            }
        }

        public Competitions.TaskRewardDooberReceiver DooberReceiver { get { return taskRewardDooberReceiver; } }

        /// <summary>
        /// Backing fields for the lazy properties, null until first access; SetActiveContent and
        /// Hide test these fields so they can act on existing panels without creating new ones.
        /// </summary>
        private TaskContentVH taskContent;
        private ClanStandingsVH clanStandings;
        private LeagueContentVH leagueContent;
        private CompetitionRewardsVH rewardContent;
        private ClanLeaderboardVH clanLeaderboard;
        private CompetitionTooltip tooltip;
        private GlobalLeaderboardVH globalLeaderboard;
        private RaceStartVH raceStart;

        /// <summary>
        /// Tab indices, matching positions in uiControllers: task 0, standings 1, league 2, reward
        /// 3, leaderboard 4. The array order must stay in step with these values.
        /// </summary>
        public const int TASK_TAB = 0;
        public const int STANDINGS_TAB = 1;
        public const int LEAGUE_TAB = 2;
        public const int REWARD_TAB = 3;
        public const int LEADERBOARD_TAB = 4;

        /// <summary>
        /// Load ids recorded by LoadAsset and released all at once by UnloadAssets.
        /// </summary>
        private List<int> assetLoadIds = new List<int>();
        private ICompetitionUC currentUIController;
        /// <summary>
        /// Last score written to scoreLabel; starting at -1 means the first UpdateScore with any
        /// other value writes the label.
        /// </summary>
        private int currentScore = -1;
        /// <summary>
        /// One controller per tab index; UpdateUIController takes the entry at
        /// tabContainer.CurrentTab, and Init and Dispose skip null entries.
        /// </summary>
        public ICompetitionUC[] uiControllers = new ICompetitionUC[]
        {
            new CompetitionTaskUC(),
            new StandingsUC(),
            new LeagueContentUC(),
            new CompetitionRewardUC(),
            new ClanLeaderboardUC(),
        };

        /// <summary>
        /// Set through Show(onVisit) and cleared in Hide, so visit requests after the screen closes
        /// do nothing.
        /// </summary>
        private WorldUI.VisitPlayer onVisit = null;

        /// <summary>
        /// Clan info view loaded on demand by OnViewClanClicked, reused afterwards, and destroyed
        /// in Dispose.
        /// </summary>
        private ClanVH clanInfo;

        /// <summary>
        /// Unloads every recorded load, then clears the list so no id is unloaded twice by a later
        /// call.
        /// </summary>
        private void UnloadAssets()
        {
            for (var i = 0; i < assetLoadIds.Count; i++)
            {
                AssetManager.Instance.UnloadAssets(assetLoadIds[i]);
            }
            assetLoadIds.Clear();
        }

        /// <summary>
        /// Synchronous load, so the asset is ready when the calling property instantiates it on the
        /// next line.
        /// </summary>
        void LoadAsset(string assetId)
        {
            SyncAssetLoadResult loadedAsset = AssetManager.Instance.LoadAssetSync(assetId);
            int loadId = loadedAsset.AssetLoadProxy.LoadId;
            assetLoadIds.Add(loadId);
        }

        /// <summary>
        /// Leftover loads from earlier use are released before anything else.
        /// SetActiveContent(null) transitions out any panel that already exists and is active, and
        /// each controller then receives this view through Init.
        /// </summary>
        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            UnloadAssets();

            timerTooltipReceiver.ShowTooltipEvent += OnShowTimerTooltip;
            scoreTooltipReceiver.ShowTooltipEvent += OnShowScoreTooltip;



            SetActiveContent(null);

            foreach (var uc in uiControllers)
            {
                if (uc != null)
                {
                    uc.Init(this);
                }
            }
        }

        /// <summary>
        /// Order of tear-down: base first, then the clan view is disposed and its GameObject
        /// destroyed, then each controller is hidden and disposed, then the tooltip handlers are
        /// detached, and the assets are unloaded last.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (clanInfo != null)
            {
                clanInfo.Dispose();
                UnityEngine.GameObject.Destroy(clanInfo.gameObject);
                clanInfo = null;
            }

            foreach (var uc in uiControllers)
            {
                if (uc != null)
                {
                    uc.Hide();
                    uc.Dispose();
                }
            }
            timerTooltipReceiver.ShowTooltipEvent -= OnShowTimerTooltip;
            scoreTooltipReceiver.ShowTooltipEvent -= OnShowScoreTooltip;


            UnloadAssets();
        }

        public void Show(WorldUI.VisitPlayer onVisit)
        {
            this.onVisit = onVisit;
            Show();
        }

        /// <summary>
        /// If data has not loaded, the menu does not open at all: a Reset is started unless a load
        /// is already running, and the method returns before base.Show or any subscription. If data
        /// is loaded but UpdateRequired is set, Reset is called before the menu shows.
        /// </summary>
        public override void Show()
        {
            Kitty.GameStates.World.WorldUI.Instance.HideHud(true, true, true);
            CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
            if (!competitionDataManager.IsLoaded)
            {
                if (!competitionDataManager.IsLoading)
                {
                    competitionDataManager.Reset();
                }
                return;
            }

            if (competitionDataManager.UpdateRequired)
            {
                competitionDataManager.Reset();
            }

            base.Show();
            // Fresh state is requested on every open, after the menu is shown; no callback is
            // passed.
            competitionDataManager.TryFetchState(null);
            if (badgeRenderer != null)
            {
                // The badge is pointed at the client's own clan on every open.
                badgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
            }
            GlobalEventDispatcher.Subscribe("CLAN_COMP_TAB_CLICKED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_MANAGER_RELOADED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_STARTED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_ENDED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_ON_VISIT_PRESSED", this, true);

            // Tab 0 (tasks) unless client rewards are ready; in that case the end flow decides,
            // for example the standings tab while league rewards are still uncollected.
            int initialTab = 0;
            if (competitionDataManager.ClientRewardsReady)
            {
                initialTab = GetTabForCompetitionEndFlow();
            }
            tabContainer.Init("CLAN_COMP_TAB_CLICKED_EVENT", initialTab);

            // Registers for help-request notifications, then seeds the count from the data
            // manager's current help request count.
            SocialNotificationCenter.Instance.Register(SocialNotificationType.CompHelp, this, false);
            SocialNotificationCenter.Instance.SetNotificationCount(SocialNotificationType.CompHelp, competitionDataManager.GetHelpRequestCount(false));
        }

        /// <summary>
        /// Popups are hidden only if they were ever created, which avoids building them just to
        /// hide them. After the subscriptions are removed and the tab container is disposed, an
        /// update event is dispatched and the HUD is shown again.
        /// </summary>
        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            onVisit = null;
            if (tooltip != null)
            {
                tooltip.Hide();
            }
            if (globalLeaderboard != null)
            {
                globalLeaderboard.Hide();
            }
            if (raceStart != null)
            {
                raceStart.Hide(false);
            }
            SocialNotificationCenter.Instance.Deregister(SocialNotificationType.CompHelp, this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_ON_VISIT_PRESSED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_ENDED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_STARTED", this);

            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_MANAGER_RELOADED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_TAB_CLICKED_EVENT", this);
            tabContainer.Dispose();

            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
            Kitty.GameStates.World.WorldUI.Instance.ShowHud(true, false);
        }

        /// <summary>
        /// Called every frame, but does nothing until the data manager reports that it has loaded.
        /// </summary>
        void Update()
        {
            CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
            if (competitionDataManager.IsLoaded)
            {
                UpdateScore(competitionDataManager.ClientClanScore);
                UpdateTimer();
                if (currentUIController != null)
                {
                    currentUIController.Update();
                }
            }
        }

        public void ShowComingSoon()
        {
            InvalidActionParams invalidActionParams = new InvalidActionParams
            {
                Type = InvalidActionType.JoinClan,
                UIPosition = Vector3.zero,
                FloatingText = "coming-soon"
            };

            Kitty.GameStates.World.WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
        }

        public void ShowTabClickRejectedMessage(string message, int tabIndex)
        {
            InvalidActionParams invalidActionParams = new InvalidActionParams()
            {
                Type = InvalidActionType.CompetitionTabClickRejected,
                UIPosition = TabContainer.TabPosition(tabIndex),
                FloatingText = message
            };

            Kitty.GameStates.World.WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
        }

        /// <summary>
        /// Counts down to the end time once a competition has started or the next start time has
        /// already passed; otherwise it counts down to the next start. For example, with no
        /// competition started and the next start 90 minutes away, a 90-minute span goes to the
        /// countdown text. When the chosen time is at or before now, the ended text is shown
        /// instead.
        /// </summary>
        private void UpdateTimer()
        {
            CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
            DateTime otherTime;
            if (competitionDataManager.CompetitionStarted || competitionDataManager.NextCompetitionStartTime <= ServerTimestampManager.Now)
            {
                otherTime = competitionDataManager.CompetitionEndTime;
            }
            else
            {
                otherTime = competitionDataManager.NextCompetitionStartTime;
            }

            // Tick difference from now to the chosen time; zero or below means that time has been
            // reached.
            TimeSpan timeDifference = new TimeSpan(otherTime.Ticks - ServerTimestampManager.Now.Ticks);
            if (timeDifference.Ticks > 0)
            {
                timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeDifference);
            }
            else
            {
                timerLabel.text = LocalizationUtils.Get(TIME_ENDED_LOC);
            }
        }

        /// <summary>
        /// Skips the string allocation and text write when the score is unchanged, which matters
        /// because this runs every frame.
        /// </summary>
        private void UpdateScore(int newScore)
        {
            if (newScore == currentScore)
            {
                return;
            }
            currentScore = newScore;
            scoreLabel.text = newScore.ToString();
        }

        /// <summary>
        /// A count of zero selects Inactive and leaves the label text unchanged. Any nonzero count,
        /// negative ones included, selects Active and writes the number, e.g. 3 gives Active with
        /// "3".
        /// </summary>
        private void UpdateHelpBadge(int helpCount)
        {
            bool show = helpCount != 0;
            var state = show ? BADGE_ACTIVE : BADGE_INACTIVE;
            if (state != helpBadgeSC.CurrentStateName)
            {
                helpBadgeSC.ChangeState(state);
            }

            if (show)
            {
                helpBadgeLabel.text = helpCount.ToString();
            }
        }

        /// <summary>
        /// Forwards to the callback given to Show(onVisit); does nothing if the screen was opened
        /// with plain Show or has since been hidden.
        /// </summary>
        public void OnVisitPlayerClicked(string userId, IDictionary<string, object> extraData = null)
        {
            if (onVisit != null)
            {
                onVisit(userId, extraData);
            }
        }

        /// <summary>
        /// Closing on a veil click is turned off while the clan view is open and turned back on in
        /// the clan view's close callback. The clan view is loaded once under this menu's parent
        /// and then reused.
        /// </summary>
        public void OnViewClanClicked(string clanId)
        {
            EnableCloseOnVeilClick(false);
            PropertyContainer container = new PropertyContainer();
            container.Add("clanid", clanId);
            if (clanInfo == null)
            {
                clanInfo = Kitty.GameStates.World.WorldUI.Instance.TryLoadClanVH(transform.parent);
            }
            if (clanInfo != null)
            {
                clanInfo.Show(ClanVH.ClanVHStates.ClanInfo, 0, container, () =>
                    {
                        EnableCloseOnVeilClick(true);
                    }, OnVisitPlayerClicked);
            }

        }

        /// <summary>
        /// Pairs contexts, spawn positions and loot entries by index, and a context with no
        /// matching position or loot entry is applied at once with no doober. onComplete is
        /// attached to the first doober created, so it runs when that doober's tween finishes, or
        /// immediately if no doober was made. Example: 3 contexts, 2 positions and 3 loot entries
        /// give two doobers and one direct Apply.
        /// </summary>
        public void ShowDoobers(List<IDeltaContext> contexts, List<Vector3> spawnPos, LootEntry[] lootEntires, Action onComplete)
        {
            Doober longestTail = null;
            for (int i = 0; i < contexts.Count; i++)
            {
                IDeltaContext context = contexts[i];
                if (i >= spawnPos.Count || i >= lootEntires.Length)
                {
                    context.Apply();
                    continue;
                }
                LootEntry lootEntry = lootEntires[i];
                Doober doober = LootManager.CreateTweeningLootDoober(context, lootEntry.Id, lootEntry.Amount, spawnPos[i]);
                if (longestTail == null)
                {
                    longestTail = doober;
                }
            }

            if (longestTail != null)
            {
                longestTail.TweenCompleteCallback += (doober) =>
                {
                    onComplete();
                };
            }
            else
            {
                onComplete();
            }

        }

        /// <summary>
        /// Ignored while the menu is hiding or hidden, so the help popup is not created or shown on
        /// a screen that is closing.
        /// </summary>
        public void OnHelpPressed()
        {
            if(CurrentState == MenuState.Hiding || CurrentState == MenuState.Hidden)
            {
                return;
            }
            RaceStart.Show("HowToPlay");
        }

        /// <summary>
        /// The header key depends on the phase: end-time text while a competition is ready or
        /// running, and start-time text while waiting for rewards to be ready. When client rewards
        /// are ready, no tooltip is shown.
        /// </summary>
        private void OnShowTimerTooltip(GameObject go)
        {
            CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
            string header = null;
            if (competitionDataManager.CompetitionReady ||
                competitionDataManager.CompetitionStarted)
            {
                header = "clan-comp-timer-tooltip-end-time";
            }
            else if (!competitionDataManager.ClientRewardsReady)
            {
                header = "clan-comp-timer-tooltip-start-time";
            }
            else
            {
                return;
            }

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.BOTTOM, go.transform, new PropertyContainer
                {
                    { "header_loc_id", header},
                });
        }

        private void OnShowScoreTooltip(GameObject go)
        {
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.BOTTOM, go.transform, new PropertyContainer
                {
                    { "header_loc_id", "clan-comp-score-tooltip"},
                });
        }

        /// <summary>
        /// The tab is range-checked before indexing; an out-of-range tab logs an error and leaves
        /// the current controller shown. Otherwise the old controller, the tooltip and the clan
        /// view are hidden before the new controller is shown. A null entry still replaces the
        /// current controller, so after the error log nothing is shown.
        /// </summary>
        private void UpdateUIController()
        {
            if (tabContainer.CurrentTab < 0 || tabContainer.CurrentTab >= uiControllers.Length)
            {
                logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
                return;
            }

            ICompetitionUC newUIController = uiControllers[tabContainer.CurrentTab];
            if (currentUIController != null)
            {
                currentUIController.Hide();
            }
            if (tooltip != null)
            {
                tooltip.Hide();
            }
            if (clanInfo != null)
            {
                clanInfo.Hide();
            }

            currentUIController = newUIController;

            if (currentUIController == null)
            {
                logger.Error("No UIController for Tab {0}", tabContainer.CurrentTab);
                return;
            }
            currentUIController.Show();

        }

        /// <summary>
        /// Each panel that exists is transitioned in if it is the target. If it is not the target
        /// but is active, it is transitioned out and deactivated when that transition finishes.
        /// Testing the backing fields first means this never instantiates a panel; passing null
        /// transitions out every active panel.
        /// </summary>
        public void SetActiveContent(GameObject targetContent)
        {

            if (taskContent != null)
            {
                if (targetContent == TaskContent.gameObject)
                {
                    TaskContent.menuTransition.TransitionIn();
                }
                else if (TaskContent.gameObject.activeSelf)
                {
                    TaskContent.menuTransition.TransitionOut(() =>
                    {
                        TaskContent.gameObject.SetActive(false);
                    });
                }
            }

            if (clanStandings != null)
            {
                if (targetContent == ClanStandings.gameObject)
                {
                    ClanStandings.menuTransition.TransitionIn();
                }
                else if (ClanStandings.gameObject.activeSelf)
                {
                    ClanStandings.menuTransition.TransitionOut(() =>
                    {
                        ClanStandings.gameObject.SetActive(false);
                    });
                }
            }

            if (leagueContent != null)
            {
                if (targetContent == LeagueContent.gameObject)
                {
                    LeagueContent.menuTransition.TransitionIn();
                }
                else if (LeagueContent.gameObject.activeSelf)
                {
                    LeagueContent.menuTransition.TransitionOut(() =>
                    {
                        LeagueContent.gameObject.SetActive(false);
                    });
                }
            }

            if (rewardContent != null)
            {
                if (targetContent == RewardContent.gameObject)
                {
                    RewardContent.menuTransition.TransitionIn();
                }
                else if (RewardContent.gameObject.activeSelf)
                {
                    RewardContent.menuTransition.TransitionOut(() =>
                    {
                        RewardContent.gameObject.SetActive(false);
                    });
                }
            }

            if (clanLeaderboard != null)
            {
                if (targetContent == ClanLeaderboard.gameObject)
                {
                    ClanLeaderboard.menuTransition.TransitionIn();
                }
                else if (ClanLeaderboard.gameObject.activeSelf)
                {
                    ClanLeaderboard.menuTransition.TransitionOut(() =>
                    {
                        ClanLeaderboard.gameObject.SetActive(false);
                    });
                }
            }

        }

        /// <summary>
        /// Tasks when a competition is running that the client is not part of. When rewards are
        /// ready: standings until league rewards are collected, then rewards until checkpoint
        /// rewards are collected, then standings again. Tasks in every other case. Example: league
        /// collected and checkpoint not gives REWARD_TAB (3).
        /// </summary>
        public int GetTabForCompetitionEndFlow()
        {
            CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
            if (competitionDataManager.CompetitionStarted && !competitionDataManager.IsClientParticipating)
            {
                return TASK_TAB;
            }
            else if (competitionDataManager.ClientRewardsReady)
            {
                if (!competitionDataManager.State.CollectedLeagueRewards)
                {
                    return STANDINGS_TAB;
                }
                else if (!competitionDataManager.State.CollectedCheckpointRewards)
                {
                    return REWARD_TAB;
                }
                else
                {
                    return STANDINGS_TAB;
                }
            }
            else
            {
                return TASK_TAB;
            }
        }

        public void HandleEvent(string eventType, object eventData)
        {

            switch (eventType)
            {
                case "CLAN_COMP_TAB_CLICKED_EVENT":
                    {
                        // The active controller gets first say. If HandlesTabClick returns true,
                        // the container moves to overrideTab when it differs from the current tab,
                        // and the controller is not swapped here; otherwise the controller for the
                        // current tab is activated.
                        int targetTab = tabContainer.CurrentTab;
                        int overrideTab = -1;
                        if (currentUIController != null && currentUIController.HandlesTabClick(targetTab, ref overrideTab))
                        {
                            if (tabContainer.CurrentTab != overrideTab)
                            {
                                tabContainer.SelectTab(overrideTab, false);
                            }
                        }
                        else
                        {
                            UpdateUIController();
                        }
                    }
                    break;
                case "CLAN_COMP_MANAGER_RELOADED":
                    {
                        // On reload the tooltip is hidden. With rewards ready, the container jumps
                        // to the end-flow tab if it differs from the current one; otherwise the
                        // current controller just refreshes its view.
                        CompetitionDataManager competitionDataManager = CompetitionDataManager.Instance;
                        if(tooltip != null)
                        {
                            tooltip.Hide();
                        }
                        if (competitionDataManager.ClientRewardsReady)
                        {
                            int flowTab = GetTabForCompetitionEndFlow();
                            if (flowTab != tabContainer.CurrentTab)
                            {
                                TabContainer.SelectTab(flowTab, true);
                            }
                            else
                            {
                                currentUIController.UpdateView();
                            }
                        }
                        else
                        {
                            currentUIController.UpdateView();
                        }
                    }
                    break;
                case "CLAN_COMP_ON_VISIT_PRESSED":
                    // The cast needs eventData to be a string (or null) holding the user id; any
                    // other type throws InvalidCastException.
                    string userId = (string)eventData;
                    OnVisitPlayerClicked(userId);
                    break;
            }

        }

        /// <summary>
        /// Only help notifications reach the badge; other notification types are ignored.
        /// </summary>
        void ISocialNotificationListener.OnNotificationUpdate(SocialNotificationType type, int value)
        {
            if (type == SocialNotificationType.CompHelp)
            {
                UpdateHelpBadge(value);
            }
        }
    }
}
