/*
 * Loads the clan competition in a fixed chain of asynchronous server operations, each started from
 * the previous one's success or failure handler: Reset, then LoadCompetition, then
 * LoadActiveLeagues, then LoadClan, then FinishLoad. The player's bookkeeping lives in State, a
 * CompetitionState stored in the player's state; it carries the cached competition instance, task
 * choices, cooldown and rolled rewards between sessions. The clan's and players' live numbers are
 * read each time from the client clan proxy through ClanCompetitionsData, so refreshing the proxy
 * refreshes them. The task methods share one pattern: they check the started task, start an op,
 * and call onComplete after success or failure, dispatching COMPETITION_UPDATED_EVENT on success.
 * Start and end timers are scheduled with DelayedCallController once a load finishes and are
 * cancelled before each new load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs;
using gs.clan;
using gs.data;
using gs.log;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;
using Kitty.Social.Competitions.Exceptions;
using Kitty.Social.Competitions.Ops;
using Kitty.Social.Contacts;
using Kitty.Tracking;

namespace Kitty.Managers
{
    /// <summary>
    /// The player's clan competition: the schedule (CurrentLobby), the competition the clan is in (State.CachedData,
    /// the clans and their points), the clan's and the player's part in it (kept by the server in the clan's data:
    /// ClanCompetitionsData), the player's tasks and the rewards.
    ///
    /// Reset loads it all from the server: the lobby (GetLobbyOp), the competition (GetCompetitionInstanceOp), the
    /// active leagues (GetActiveLeaguesOp) and the clan; IsLoading until then, IsLoaded after, OnLoaded and the
    /// global event CLAN_COMP_MANAGER_RELOADED when done. Without a clan or a server nothing loads (IsLoaded stays
    /// false). The player's own bookkeeping (task choices, cooldown, rewards collected ...) is CompetitionState,
    /// kept in the player's state under CompetitionState.STATE_PATH.
    ///
    /// Times: CompetitionReady from the lobby's forming until its start time (tasks can be picked), CompetitionStarted
    /// from the start time to the end time, CompetitionEnded after (rewards are collected). The events
    /// CLAN_COMP_COMPETITION_STARTED and CLAN_COMP_COMPETITION_ENDED are dispatched when those times pass.
    ///
    /// Tasks: a player is offered one task of each difficulty (GetTaskChoices, from the config's tasks for the
    /// player's level), starts one (StartTask), fills its buckets (FillBucket; a clan mate may fill the bucket the
    /// player asked help for: RequestHelp), and completes it (CompleteTask) or gives it up (AbortTasks); either way
    /// a cooldown (globals "clan-comp-task-cooldown") follows, which premium currency can skip (SkipCooldownCost,
    /// globals "clan-comp-task-cooldown-skip-cost" for a whole cooldown). A player has the league's TaskCount tasks;
    /// after them the bonus task is unlocked when the clan has reached its first checkpoint.
    /// </summary>
    public class CompetitionDataManager
    {
        /// <summary>
        /// All of these are dispatched through GlobalEventDispatcher with no payload. The reloaded
        /// event follows each successful FinishLoad and each finished TryFetchState fetch; the
        /// updated event follows each successful start, complete, abort or bucket fill.
        /// </summary>
        public const string MANAGER_RELOADED_EVENT = "CLAN_COMP_MANAGER_RELOADED";
        public const string COMPETITION_STARTED_EVENT = "CLAN_COMP_COMPETITION_STARTED";
        public const string COMPETITION_ENDED_EVENT = "CLAN_COMP_COMPETITION_ENDED";
        public const string COMPETITION_UPDATED_EVENT = "CLAN_COMP_COMPETITION_UPDATED";

        /// <summary>
        /// The cooldown global is a formatted time string read through TimeUtils; with its default
        /// of "0s" a completed or aborted task sets TaskCooldown to the current time, so
        /// PlayerOnTaskCooldown is false straight away.
        /// </summary>
        private const string TASK_COOLDOWN_KEY = "clan-comp-task-cooldown";
        private const string TASK_COOLDOWN_SKIP_COST_KEY = "clan-comp-task-cooldown-skip-cost";
        /// <summary>
        /// TryFetchState makes no server call while the last fetch is younger than this interval
        /// (30 seconds unless the global says otherwise).
        /// </summary>
        private const string FETCH_INTERVAL_KEY = "clan-comp-fetch-interval";
        /// <summary>
        /// Passed to FinalizeCompetitionOp; 1 when the global is not set.
        /// </summary>
        private const string MIN_POINT_THRESHOLD_KEY = "clan-comp-min-point-threshold";
        private const string DEFAULT_FETCH_INTERVAL = "30s";
        private const string ANALYTICS_CATEGORY = "Guild event";

        /// <summary>
        /// The difficulties the choice list is made from; the resulting choices are ordered by
        /// their TaskDifficulty value, not by this array's order.
        /// </summary>
        private static readonly string[] CHOICE_DIFFICULTIES = { "easy", "medium", "hard" };
        /// <summary>
        /// Bonus tasks are never among the choices; only StartBonusTask looks them up.
        /// </summary>
        private static readonly string BONUS_DIFFICULTY = "bonus";

        private static readonly Logger logger = LoggerFactory.GetLogger<CompetitionDataManager>();
        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the session.
        /// </summary>
        private static CompetitionDataManager instance;

        /// <summary>
        /// The clan id as of the last Reset (null without a clan). UpdateRequired compares it with
        /// the current clan, and ClientClanScore and ClanStandings use it to find the player's clan
        /// among the cached competition's clans.
        /// </summary>
        private string loadedClanId;
        /// <summary>
        /// Replaced on each load; left empty when the active leagues request fails.
        /// </summary>
        private List<string> activeLeagueIds = new List<string>();
        /// <summary>
        /// Callers of TryFetchState wait here while a fetch is running, so several callers share
        /// one fetch and are all answered when it ends.
        /// </summary>
        private readonly List<Action> fetchCallbacks = new List<Action>();
        /// <summary>
        /// True from the start of a fetch until OnFetched or the failure handler clears it; Dispose
        /// also clears it.
        /// </summary>
        private bool fetching;

        public static CompetitionDataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CompetitionDataManager();
                }
                return instance;
            }
        }

        /// <summary>Raised when a load (Reset) has completed.</summary>
        public event Action OnLoaded;

        /// <summary>
        /// Set true only by a successful FinishLoad; Reset and Dispose set it false. The schedule
        /// properties and help entries all report nothing while it is false.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Replaced by Reset (only when there is a clan and GS.Api) and by ClearState; otherwise it
        /// keeps its value, even across Dispose.
        /// </summary>
        public CompetitionState State { get; private set; }

        /// <summary>The clan's competition schedule: the competition being formed or run, or null.</summary>
        public LobbyClanData CurrentLobby { get; private set; }

        public List<string> ActiveLeagueIds
        {
            get { return activeLeagueIds; }
        }

        #region Loading

        /// <summary>True when what was loaded no longer fits: another clan, a competition day that began since, or a finished competition whose rewards are collected.</summary>
        public bool UpdateRequired
        {
            get
            {
                ClanProxy clan = ClientClanManager.ClientClanProxy();
                // Comparing ids, not proxies, means a player with no clan before and after (both
                // null) does not force a reload.
                if ((clan == null ? null : clan.ClanId) != loadedClanId)
                {
                    return true;
                }
                if (State == null)
                {
                    return false;
                }
                // With no competition cached, a reload is due once the lobby's start time has
                // passed, since LoadCompetition can then fetch the instance that was refused as
                // not set up before its day.
                if (State.CachedData == null)
                {
                    return CurrentLobby != null && ServerTimestampManager.Now >= CurrentLobby.StartTime;
                }
                // After the cached competition ends and the lobby has moved on to another one, a
                // reload is due only when the player did not take part or has collected both kinds
                // of reward. Example: competition A ended, lobby shows B, league rewards collected
                // but checkpoint rewards not, so false; after ClaimCheckpointRewards, true. This
                // keeps the rule of LoadCompetition, which reloads A while its rewards are
                // pending.
                return CompetitionEnded && CurrentLobby != null && CurrentLobby.Id != State.CachedData.Id
                    && (!IsClientParticipating || (State.CollectedLeagueRewards && State.CollectedCheckpointRewards));
            }
        }

        /// <summary>Loads everything again (see the class comment).</summary>
        public void Reset()
        {
            // Timers of the previous load are cancelled first so a reload does not leave a second
            // start or end callback waiting.
            CancelTimers();
            IsLoaded = false;
            IsLoading = true;
            CurrentLobby = null;

            ClanProxy clan = ClientClanManager.ClientClanProxy();
            // Recorded before the clan check so that even a failed load stores the clan it was
            // made for; UpdateRequired then asks for a reload only when the clan changes.
            loadedClanId = clan == null ? null : clan.ClanId;
            if (clan == null || GS.Api == null)
            {
                // IsLoaded stays false and neither OnLoaded nor the reloaded event is raised.
                FinishLoad(false, "the player has no clan");
                return;
            }

            // State is read from the player's state before any server call, because
            // LoadCompetition compares the lobby with State.CachedData.
            State = LoadState();

            GetLobbyOp lobbyOp = new GetLobbyOp();
            lobbyOp.OperationSucceeded += _ =>
            {
                CurrentLobby = lobbyOp.Result;
                LoadCompetition();
            };
            lobbyOp.OperationFailed += error =>
            {
                // No current competition is not an error: CurrentLobby stays null and the load
                // goes on, ending up loaded with no lobby.
                if (error is NoCurrentCompetitionException)
                {
                    LoadCompetition();
                }
                else
                {
                    // Any other lobby error stops the whole load.
                    FinishLoad(false, error.Message);
                }
            };
            lobbyOp.StartTask();
        }

        /// <summary>Fetches the competition's points and the clan again if the last fetch is older than globals "clan-comp-fetch-interval"; onComplete (may be null) is called after.</summary>
        public void TryFetchState(Action onComplete)
        {
            if (onComplete != null)
            {
                // The callback is queued before the fetching check so that a call made during a
                // running fetch is answered when that fetch ends.
                fetchCallbacks.Add(onComplete);
            }
            if (fetching)
            {
                return;
            }
            TimeSpan interval = TimeUtils.FormattedTimeToTimeSpan(GlobalsManager.Opt<string>(FETCH_INTERVAL_KEY, DEFAULT_FETCH_INTERVAL), true);
            // Nothing is fetched when the manager is not loaded, no competition is cached, or the
            // last fetch is younger than the interval; queued callbacks are then answered at once.
            // Example: FetchTs 10:00:00, now 10:00:20, interval 30s gives 20s < 30s, so no fetch.
            if (!IsLoaded || State == null || State.CachedData == null || ServerTimestampManager.Now - State.FetchTs < interval)
            {
                CallFetchCallbacks();
                return;
            }

            fetching = true;
            GetCompetitionInstanceOp op = new GetCompetitionInstanceOp(State.CachedData.Id);
            op.OperationSucceeded += _ =>
            {
                // A null result keeps the old cached instance, but the clan proxy is still
                // refreshed below.
                if (op.Result != null && State != null)
                {
                    State.CachedData = op.Result;
                    State.FetchTs = ServerTimestampManager.Now;
                }
                // OnFetched runs on both outcomes of the clan refresh, so the reloaded event and
                // the callbacks always follow a successful instance fetch.
                ClientClanManager.UpdateClientClanProxy(OnFetched, OnFetched);
            };
            // On failure the reloaded event is not dispatched, but waiting callbacks are still
            // answered.
            op.OperationFailed += error =>
            {
                logger.Warn("Cannot fetch the competition: {0}", error.Message);
                fetching = false;
                CallFetchCallbacks();
            };
            op.StartTask();
        }

        /// <summary>Forgets the player's competition bookkeeping (after leaving the clan).</summary>
        public void ClearState()
        {
            object state = PlayerState;
            if (state != null)
            {
                // The stored subtree is replaced by an empty dictionary and State is rebuilt from
                // it, so every choice, cooldown and rolled reward of the player is dropped.
                // IsLoaded and loadedClanId are left as they are.
                Data.Set(state, CompetitionState.STATE_PATH, new Dictionary<string, object>());
            }
            State = state != null ? new CompetitionState(Data.Get<object>(state, CompetitionState.STATE_PATH)) : null;
            CurrentLobby = null;
            activeLeagueIds = new List<string>();
        }

        /// <summary>Stops the manager; a Reset loads it again.</summary>
        public void Dispose()
        {
            // State and CurrentLobby are kept; only the load flags, timers and fetch bookkeeping
            // are cleared.
            CancelTimers();
            IsLoaded = false;
            IsLoading = false;
            loadedClanId = null;
            fetching = false;
            // Waiting fetch callbacks are dropped without being called.
            fetchCallbacks.Clear();
        }

        private static object PlayerState
        {
            // Null when there is no server API; callers treat that as having no state at all.
            get { return GS.Api != null ? (object)KittyDataManager.State : null; }
        }

        private static CompetitionState LoadState()
        {
            object state = PlayerState;
            if (state == null)
            {
                return null;
            }
            // A missing subtree reads as an empty dictionary, which gives a fresh
            // CompetitionState.
            object data = Data.GetOSD<object>(state, CompetitionState.STATE_PATH, new Dictionary<string, object>());
            try
            {
                return new CompetitionState(data);
            }
            catch (Exception e)
            {
                // When the stored data cannot be parsed, the player's competition bookkeeping is
                // replaced by an empty one rather than failing the load.
                logger.Error("Bad competition state, starting again: {0}", e.Message);
                Data.Set(state, CompetitionState.STATE_PATH, new Dictionary<string, object>());
                // The empty dictionary is read back from the player state so that State is built
                // on what is now stored there.
                return new CompetitionState(Data.Get<object>(state, CompetitionState.STATE_PATH));
            }
        }

        private void LoadCompetition()
        {
            // The competition to load is normally the one the lobby names; null when there is no
            // lobby.
            string competitionId = CurrentLobby != null ? CurrentLobby.Id : null;
            CompetitionInstance cached = State.CachedData;
            // Only a cached competition that differs from the lobby's (or any cached one when
            // there is no lobby) needs deciding on here; the same id is simply fetched again.
            if (cached != null && cached.Id != competitionId)
            {
                // Rewards are pending when the cached competition has ended, the player took part
                // in it and one of the two reward kinds is uncollected. Example: cached A ended,
                // lobby B, the player took part and took league rewards only, so A is fetched
                // instead of B.
                bool rewardsPending = ServerTimestampManager.Now >= cached.EndTime && IsClientParticipatingIn(cached.Id)
                    && !(State.CollectedLeagueRewards && State.CollectedCheckpointRewards);
                if (rewardsPending)
                {
                    // The rewards of the competition that ended come first; the next one loads after.
                    competitionId = cached.Id;
                }
                else
                {
                    // Otherwise the old competition's bookkeeping is thrown away and the cache
                    // emptied, so the lobby's competition (if any) is fetched from scratch.
                    StartNewCompetitionState();
                    State.CachedData = null;
                }
            }

            // No lobby and nothing pending: the instance fetch is skipped and the load goes on
            // without a competition.
            if (competitionId == null)
            {
                LoadActiveLeagues();
                return;
            }

            GetCompetitionInstanceOp op = new GetCompetitionInstanceOp(competitionId);
            op.OperationSucceeded += _ =>
            {
                if (op.Result != null)
                {
                    // A result whose id differs from the cache starts fresh bookkeeping; the same
                    // id keeps the player's choices, cooldown and rolled rewards.
                    if (State.CachedData == null || State.CachedData.Id != op.Result.Id)
                    {
                        StartNewCompetitionState();
                    }
                    State.CachedData = op.Result;
                    State.FetchTs = ServerTimestampManager.Now;
                }
                LoadActiveLeagues();
            };
            op.OperationFailed += error =>
            {
                if (error is CompetitionException)
                {
                    // The competition has not been set up yet (before its day).
                    LoadActiveLeagues();
                }
                else
                {
                    // Errors other than CompetitionException stop the load.
                    FinishLoad(false, error.Message);
                }
            };
            op.StartTask();
        }

        private void LoadActiveLeagues()
        {
            GetActiveLeaguesOp op = new GetActiveLeaguesOp();
            op.OperationSucceeded += _ =>
            {
                // A null result counts as no active leagues.
                activeLeagueIds = op.Result ?? new List<string>();
                LoadClan();
            };
            op.OperationFailed += error =>
            {
                // A failed leagues request does not fail the load; the list is emptied and the
                // clan is still refreshed.
                logger.Warn("Cannot get the active leagues: {0}", error.Message);
                activeLeagueIds = new List<string>();
                LoadClan();
            };
            op.StartTask();
        }

        private void LoadClan()
        {
            // Both outcomes of the clan refresh finish the load as loaded, so a failed refresh
            // still ends loaded with the clan data already held.
            ClientClanManager.UpdateClientClanProxy(() => FinishLoad(true, null), () => FinishLoad(true, null));
        }

        private void StartNewCompetitionState()
        {
            // Resets every per-competition field except CachedData and FetchTs, which callers set
            // themselves. TaskCooldown at DateTime.MinValue means no cooldown; the empty
            // CheckpointRewards array makes RollCheckpointRewards roll again unless the league has
            // no checkpoint rewards at all.
            State.TaskChoices = new Task[0];
            State.TrashedTask = new string[0];
            State.TaskCooldown = DateTime.MinValue;
            State.TaskHelpAcknowledged = false;
            State.TaskProgressAnchor = 0;
            State.LastViewedPoints = new Dictionary<string, int>();
            State.Finalized = false;
            State.CollectedLeagueRewards = false;
            State.LeagueRewards = null;
            State.CollectedCheckpointRewards = false;
            State.CheckpointRewards = new LootEntry[0][];
        }

        private void FinishLoad(bool loaded, string error)
        {
            // IsLoading is cleared on both outcomes; a failed load only logs and raises nothing.
            IsLoading = false;
            IsLoaded = loaded;
            if (!loaded)
            {
                logger.Info("Competition not loaded: {0}", error);
                return;
            }
            State.Sync();
            // Timers are scheduled only after a successful load, when State and CurrentLobby are
            // final.
            ScheduleTimers();
            // OnLoaded listeners run before the global reloaded event is dispatched.
            if (OnLoaded != null)
            {
                OnLoaded();
            }
            GlobalEventDispatcher.DispatchEvent(MANAGER_RELOADED_EVENT, null);
        }

        private void OnFetched()
        {
            // Cleared before the callbacks run so a callback that calls TryFetchState is not
            // treated as arriving during this fetch.
            fetching = false;
            GlobalEventDispatcher.DispatchEvent(MANAGER_RELOADED_EVENT, null);
            CallFetchCallbacks();
        }

        private void CallFetchCallbacks()
        {
            // The list is copied and emptied before any callback runs, since a callback may call
            // TryFetchState, which can add to fetchCallbacks and answer them again from inside
            // this loop.
            List<Action> callbacks = new List<Action>(fetchCallbacks);
            fetchCallbacks.Clear();
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }

        private void ScheduleTimers()
        {
            DateTime now = ServerTimestampManager.Now;
            // A start event is scheduled while the lobby's competition is being formed, or while
            // the cached one has not started yet. The delay is the seconds to
            // NextCompetitionStartTime: now 12:00 and start 14:30 give 9000 seconds.
            if (CompetitionReady || (State.CachedData != null && State.CachedData.StartTime > now))
            {
                DelayedCallController.DelayCall((float)(NextCompetitionStartTime - now).TotalSeconds, OnCompetitionStarted);
            }
            // The end event is scheduled only for a cached competition that has not ended; times
            // already past dispatch nothing here.
            if (State.CachedData != null && State.CachedData.EndTime > now)
            {
                DelayedCallController.DelayCall((float)(State.CachedData.EndTime - now).TotalSeconds, OnCompetitionEnded);
            }
        }

        private void CancelTimers()
        {
            // Calls are cancelled by their target method, so each of the two pending callbacks is
            // removed whatever delay it was given.
            DelayedCallController.CancelCall(OnCompetitionStarted);
            DelayedCallController.CancelCall(OnCompetitionEnded);
        }

        private void OnCompetitionStarted()
        {
            GlobalEventDispatcher.DispatchEvent(COMPETITION_STARTED_EVENT, null);
        }

        private void OnCompetitionEnded()
        {
            GlobalEventDispatcher.DispatchEvent(COMPETITION_ENDED_EVENT, null);
        }

        #endregion

        #region Schedule

        /// <summary>The competition being formed: its tasks can be picked until it starts.</summary>
        public bool CompetitionReady
        {
            get
            {
                // A lobby counts as ready only when no other competition is cached. While an ended
                // competition with pending rewards is kept, the next one is not offered yet.
                return IsLoaded && CurrentLobby != null && ServerTimestampManager.Now < CurrentLobby.StartTime
                    && (State.CachedData == null || State.CachedData.Id == CurrentLobby.Id);
            }
        }

        public bool CompetitionStarted
        {
            get
            {
                DateTime now = ServerTimestampManager.Now;
                // Started covers the half-open span from StartTime up to but not including
                // EndTime; at EndTime CompetitionEnded takes over, so the two are never true
                // together.
                return IsLoaded && State.CachedData != null && State.CachedData.StartTime <= now && now < State.CachedData.EndTime;
            }
        }

        public bool CompetitionEnded
        {
            // Stays true after the end until a reload replaces the cached competition.
            get { return IsLoaded && State.CachedData != null && ServerTimestampManager.Now >= State.CachedData.EndTime; }
        }

        public DateTime NextCompetitionStartTime
        {
            // DateTime.MaxValue when there is no lobby, which reads as never.
            get { return CurrentLobby != null ? CurrentLobby.StartTime : DateTime.MaxValue; }
        }

        public DateTime CompetitionEndTime
        {
            // The cached competition's end comes first; then the lobby's; DateTime.MinValue when
            // there is neither.
            get
            {
                if (State != null && State.CachedData != null)
                {
                    return State.CachedData.EndTime;
                }
                return CurrentLobby != null ? CurrentLobby.EndTime : DateTime.MinValue;
            }
        }

        public TimeSpan TimeUntilCompetitionEnd
        {
            get
            {
                // Never negative: a past end, or DateTime.MinValue, gives TimeSpan.Zero.
                TimeSpan left = CompetitionEndTime - ServerTimestampManager.Now;
                return left.Ticks > 0 ? left : TimeSpan.Zero;
            }
        }

        #endregion

        #region Clan and player

        /// <summary>The id of the competition the player's data is about: the one loaded, else the one being formed.</summary>
        private string CurrentCompetitionId
        {
            get
            {
                // The cached instance comes first, so after an ended competition is kept for its
                // rewards, the player's data is read for that competition and not for the lobby's
                // next one.
                if (State != null && State.CachedData != null)
                {
                    return State.CachedData.Id;
                }
                return CurrentLobby != null ? CurrentLobby.Id : null;
            }
        }

        private static Clan ClientClan
        {
            get
            {
                // Null when the player has no clan proxy.
                ClanProxy proxy = ClientClanManager.ClientClanProxy();
                return proxy == null ? null : proxy.Clan;
            }
        }

        public string ClientLeagueId
        {
            // The league is read from the clan's own data, so it follows the latest clan proxy.
            get { return new ClanCompetitionsData(ClientClan).League; }
        }

        private LeagueDef ClientLeague
        {
            get
            {
                LeagueDef league = null;
                // Null when the clan's league id has no definition; callers then report no tasks
                // and no checkpoints.
                return ClanDataManager.LeagueDefs.TryGetValue(ClientLeagueId, out league) ? league : null;
            }
        }

        /// <summary>The player's clan's part in the current competition, or null.</summary>
        public CompetitionInstanceClanData CurrentCompetitionInstanceClanData
        {
            // Built anew on each read from the current clan proxy; a refreshed proxy is visible at
            // once.
            get { return new ClanCompetitionsData(ClientClan).GetCompetitionInstanceData(CurrentCompetitionId); }
        }

        private CompetitionPlayerData ClientPlayerData
        {
            get
            {
                CompetitionInstanceClanData clanData = CurrentCompetitionInstanceClanData;
                // The player's entry is looked up by their server identity.
                return clanData == null ? null : clanData.GetPlayer(ServerIdentityManager.ClientIdentity);
            }
        }

        public bool IsClientParticipating
        {
            get { return IsClientParticipatingIn(CurrentCompetitionId); }
        }

        private bool IsClientParticipatingIn(string competitionId)
        {
            // Taking part means the clan's data for that competition has an entry for the player.
            CompetitionInstanceClanData clanData = new ClanCompetitionsData(ClientClan).GetCompetitionInstanceData(competitionId);
            return clanData != null && clanData.GetPlayer(ServerIdentityManager.ClientIdentity) != null;
        }

        public bool IsClientOptedOut
        {
            get { return ClanDataManager.IsClientOptedOut; }
        }

        /// <summary>Whether the clan building and the HUD should call the player to the competition.</summary>
        public bool ShouldShowPlayerNotifications
        {
            // Opting out hides every call to the competition; otherwise it shows while the player
            // takes part or a competition is being formed.
            get { return IsLoaded && !IsClientOptedOut && (IsClientParticipating || CompetitionReady); }
        }

        public int ClientClanScore
        {
            get
            {
                // The clan's own competition data is preferred; the cached instance's points for
                // the loaded clan are the fallback; 0 when neither has the clan.
                CompetitionInstanceClanData clanData = CurrentCompetitionInstanceClanData;
                if (clanData != null)
                {
                    return clanData.CurrentScore;
                }
                CompetitionInstance.ClanInfo info;
                if (State != null && State.CachedData != null && loadedClanId != null && State.CachedData.Clans.TryGetValue(loadedClanId, out info))
                {
                    return info.Points.Points;
                }
                return 0;
            }
        }

        /// <summary>The league's checkpoint scores for the clan's number of taking-part members.</summary>
        private int[] ClientCheckpoints
        {
            get
            {
                LeagueDef league = ClientLeague;
                if (league == null)
                {
                    return new int[0];
                }
                CompetitionInstanceClanData clanData = CurrentCompetitionInstanceClanData;
                // Thresholds depend on how many members take part, counted as at least 1, so a
                // clan with no participants gets the one-member thresholds.
                int members = clanData != null ? Math.Max(1, clanData.Players.Count) : 1;
                return league.GetCheckpointThresholdsFromActiveMemberCount(members);
            }
        }

        public bool HasReachedFirstCheckpoint
        {
            get
            {
                int[] checkpoints = ClientCheckpoints;
                // A league with no checkpoints never reaches the first one.
                return checkpoints.Length > 0 && ClientClanScore >= checkpoints[0];
            }
        }

        #endregion

        #region Tasks

        public Task StartedTask
        {
            get
            {
                CompetitionPlayerData player = ClientPlayerData;
                return player == null ? null : player.Task;
            }
        }

        public int TotalTasksTaken
        {
            get
            {
                CompetitionPlayerData player = ClientPlayerData;
                // Counts completed tasks plus the started one, bonus tasks included.
                return player == null ? 0 : player.TasksCompleted + (player.Task != null ? 1 : 0);
            }
        }

        /// <summary>The tasks the player has still to take, the started one not counted.</summary>
        public int ClientTasksRemaining
        {
            get
            {
                LeagueDef league = ClientLeague;
                if (league == null)
                {
                    return 0;
                }
                CompetitionPlayerData player = ClientPlayerData;
                int taken = 0;
                if (player != null)
                {
                    taken = player.TasksCompleted;
                    // A started bonus task is not counted against the league's TaskCount. Example:
                    // TaskCount 5, 3 completed and a normal task started gives 5 - 4 = 1
                    // remaining.
                    if (player.Task != null && !IsBonus(player.Task))
                    {
                        taken++;
                    }
                }
                // Clamped at 0 so completions beyond TaskCount do not give a negative count.
                return Math.Max(0, league.TaskCount - taken);
            }
        }

        public bool BonusTaskUnlocked
        {
            // The bonus opens only after all regular tasks are taken and the clan score reaches
            // the first checkpoint.
            get { return ClientTasksRemaining <= 0 && HasReachedFirstCheckpoint; }
        }

        public bool BonusTaskComplete
        {
            get
            {
                CompetitionPlayerData player = ClientPlayerData;
                return player != null && player.BonusComplete;
            }
        }

        public bool PlayerOnTaskCooldown
        {
            // The cooldown is an end time in the player's state, compared with server time.
            get { return State != null && State.TaskCooldown > ServerTimestampManager.Now; }
        }

        /// <summary>The premium currency that skips what is left of the cooldown; 0 when there is none.</summary>
        public long SkipCooldownCost
        {
            get
            {
                if (!PlayerOnTaskCooldown)
                {
                    return 0;
                }
                // The global is the price of a whole cooldown; 0 when it is not set.
                long fullCost = GlobalsManager.Opt<long>(TASK_COOLDOWN_SKIP_COST_KEY, 0L);
                TimeSpan cooldown = TaskCooldownDuration;
                if (fullCost <= 0 || cooldown.Ticks <= 0)
                {
                    // With no price or a zero cooldown duration the full price is returned, never
                    // below 0.
                    return Math.Max(0L, fullCost);
                }
                // The price is scaled by the share of the cooldown still left, capped at 1 in case
                // the cooldown global was shortened, and rounded up with a minimum of 1. Example:
                // price 10, cooldown 4h, 1h left gives 0.25 and ceil(2.5) = 3.
                double left = (State.TaskCooldown - ServerTimestampManager.Now).TotalSeconds / cooldown.TotalSeconds;
                return Math.Max(1L, (long)Math.Ceiling(fullCost * Math.Min(1.0, left)));
            }
        }

        private static TimeSpan TaskCooldownDuration
        {
            // Parsed on each read, so a changed global takes effect on the next completion or
            // abort.
            get { return TimeUtils.FormattedTimeToTimeSpan(GlobalsManager.Opt<string>(TASK_COOLDOWN_KEY, "0s"), true); }
        }

        /// <summary>How far the started task is: items in its filled buckets (TurnIn), items owned (Have), or the actions counted since it started.</summary>
        public long TaskProgress
        {
            get
            {
                Task task = StartedTask;
                return task == null ? 0 : GetTaskProgress(task);
            }
        }

        public bool StartedTaskIsExpired
        {
            get
            {
                Task task = StartedTask;
                if (task == null)
                {
                    return false;
                }
                // Once the competition has ended any started task counts as expired, whatever its
                // duration.
                if (CompetitionEnded)
                {
                    return true;
                }
                TaskDef def = task.Def;
                // Tasks without a duration, or without a start time, never expire by time.
                // Example: started 09:00 with a 2h duration is expired from 11:00 on.
                return def != null && def.Duration.Ticks > 0 && task.StartedTs != DateTime.MinValue
                    && task.StartedTs + def.Duration <= ServerTimestampManager.Now;
            }
        }

        public bool StartedTaskIsComplete
        {
            get
            {
                Task task = StartedTask;
                if (task == null || task.Def == null)
                {
                    return false;
                }
                // TurnIn tasks are complete only when every bucket is filled; the other types
                // compare their counted progress with the task's total size.
                return task.Def.Type == TaskType.TurnIn ? task.AllBucketsFilled : GetTaskProgress(task) >= task.TotalSize;
            }
        }

        /// <summary>True when a clan mate filled the bucket the player asked help for and the player has not seen it yet.</summary>
        public bool TaskAwaitingHelpAcknowledgement()
        {
            Task task = StartedTask;
            // A negative HelpBucket means no help was asked; out-of-range indexes are treated the
            // same way. TaskHelpAcknowledged is reset to false each time a task starts.
            if (task == null || State == null || State.TaskHelpAcknowledged || task.HelpBucket < 0 || task.HelpBucket >= task.BucketStates.Length)
            {
                return false;
            }
            TaskBucket bucket = task.BucketStates[task.HelpBucket];
            // A bucket the player filled themselves needs no acknowledgement.
            return bucket.IsFilled && bucket.FilledBy != ServerIdentityManager.ClientIdentity;
        }

        /// <summary>The tasks offered to the player: kept until one is started or they are trashed; made from the config for the player's level.</summary>
        public Task[] GetTaskChoices()
        {
            if (State == null)
            {
                return new Task[0];
            }
            // Choices are kept in the player's state, so the same offer is shown until a task
            // starts or the choices are trashed.
            if (State.TaskChoices != null && State.TaskChoices.Length > 0)
            {
                return State.TaskChoices;
            }
            // Task ids trashed before are left out of the new offer.
            HashSet<string> ignore = new HashSet<string>(State.TrashedTask ?? new string[0]);
            List<string> ids = ClanDataManager.GetTaskChoices(PlayerModel.Instance.Level, ignore, new HashSet<string>(CHOICE_DIFFICULTIES));
            // When excluding trashed tasks leaves nothing for the player's level, the trashed list
            // is cleared and the offer is made from every task again.
            if (ids.Count == 0 && ignore.Count > 0)
            {
                // Everything was trashed once: offer from the whole list again.
                State.TrashedTask = new string[0];
                ids = ClanDataManager.GetTaskChoices(PlayerModel.Instance.Level, new HashSet<string>(), new HashSet<string>(CHOICE_DIFFICULTIES));
            }
            // Unknown ids are dropped, the rest sorted by difficulty, and each gets its points
            // rolled once here; the rolled points stay with the stored choice.
            State.TaskChoices = ids
                .Select(id => ClanDataManager.GetTaskDef(id))
                .Where(def => def != null)
                .OrderBy(def => def.Difficulty)
                .Select(def => Task.Create(def, ClanDataManager.RollPointsForTask(def.Id)))
                .ToArray();
            return State.TaskChoices;
        }

        /// <summary>Throws the offered tasks away; new ones (not those) are offered next.</summary>
        public void TrashTasks()
        {
            if (State == null)
            {
                return;
            }
            Task[] choices = State.TaskChoices ?? new Task[0];
            // The offered task ids are added to the trashed list without duplicates, and the
            // emptied choices make the next GetTaskChoices roll a new offer.
            State.TrashedTask = (State.TrashedTask ?? new string[0]).Concat(choices.Select(task => task.DefId)).Distinct().ToArray();
            State.TaskChoices = new Task[0];
        }

        public void StartTask(Task task, Action onComplete)
        {
            // Nothing is started while another task is running; onComplete is still called.
            if (task == null || StartedTask != null)
            {
                Call(onComplete);
                return;
            }
            StartTaskOp op = new StartTaskOp(task);
            op.OperationSucceeded += _ =>
            {
                // A started task ends the offer, so the next choices are rolled afresh.
                State.TaskChoices = new Task[0];
                State.TaskHelpAcknowledged = false;
                // Counted tasks measure progress from this anchor: the tracked count at start.
                // Example: count 120 at start and 135 later gives progress 15. The server's task
                // is used when returned, else the one sent.
                State.TaskProgressAnchor = GetTrackedCount(op.Result ?? task);
                GlobalEventDispatcher.DispatchEvent(COMPETITION_UPDATED_EVENT, null);
                Call(onComplete);
            };
            op.OperationFailed += error =>
            {
                logger.Error("Cannot start task {0}: {1}", task.DefId, error.Message);
                Call(onComplete);
            };
            op.StartTask();
        }

        /// <summary>Starts the bonus task (a task of the Bonus difficulty for the player's level).</summary>
        public void StartBonusTask(Action onComplete)
        {
            // Bonus tasks are looked up for the player's level without exclusions; the first with
            // a known definition is started.
            List<string> ids = ClanDataManager.GetTaskChoices(PlayerModel.Instance.Level, new HashSet<string>(), new HashSet<string> { BONUS_DIFFICULTY });
            TaskDef def = ids.Select(id => ClanDataManager.GetTaskDef(id)).FirstOrDefault(x => x != null);
            if (def == null)
            {
                logger.Warn("No bonus task for level {0}", PlayerModel.Instance.Level);
                Call(onComplete);
                return;
            }
            StartTask(Task.Create(def, ClanDataManager.RollPointsForTask(def.Id)), onComplete);
        }

        public void CompleteTask(Action onComplete)
        {
            Task task = StartedTask;
            if (task == null)
            {
                Call(onComplete);
                return;
            }
            // Progress is measured before the request so the analytics event records it as it was
            // at completion.
            long progress = GetTaskProgress(task);
            CompleteTaskOp op = new CompleteTaskOp(task.Id, task.Points);
            op.OperationSucceeded += _ =>
            {
                AnalyticsManager.TrackEvent(new TaskUpdateHook(task, progress, TaskUpdateHook.COMPLETE_RESULT_TYPE, task.HelpBucket >= 0));
                // Completing a bonus task starts no cooldown; completing any other task does.
                if (!IsBonus(task))
                {
                    // The cooldown end is kept in the player's state as server time plus the
                    // cooldown duration.
                    State.TaskCooldown = ServerTimestampManager.Now + TaskCooldownDuration;
                }
                GlobalEventDispatcher.DispatchEvent(COMPETITION_UPDATED_EVENT, null);
                Call(onComplete);
            };
            op.OperationFailed += error =>
            {
                logger.Error("Cannot complete task {0}: {1}", task.Id, error.Message);
                Call(onComplete);
            };
            op.StartTask();
        }

        /// <summary>Gives the started task up; the cooldown follows.</summary>
        public void AbortTasks(Action onComplete)
        {
            Task task = StartedTask;
            if (task == null)
            {
                Call(onComplete);
                return;
            }
            long progress = GetTaskProgress(task);
            AbortTaskOp op = new AbortTaskOp(task.Id);
            op.OperationSucceeded += _ =>
            {
                AnalyticsManager.TrackEvent(new TaskUpdateHook(task, progress, TaskUpdateHook.ABORT_RESULT_TYPE, task.HelpBucket >= 0));
                // Aborting starts the cooldown for every task, bonus included.
                State.TaskCooldown = ServerTimestampManager.Now + TaskCooldownDuration;
                GlobalEventDispatcher.DispatchEvent(COMPETITION_UPDATED_EVENT, null);
                Call(onComplete);
            };
            op.OperationFailed += error =>
            {
                logger.Error("Cannot abort task {0}: {1}", task.Id, error.Message);
                Call(onComplete);
            };
            op.StartTask();
        }

        /// <summary>Fills a bucket of the started task with the player's items (given back if the server refuses).</summary>
        public void FillBucket(int bucketIndex, Action onComplete)
        {
            Task task = StartedTask;
            if (task == null || !task.CanBucketBeFilled(bucketIndex))
            {
                Call(onComplete);
                return;
            }
            // The bucket's item comes from the task definition and its size from that bucket's own
            // state.
            string itemId = task.Def.Bucket.Argument;
            int size = task.BucketStates[bucketIndex].Size;
            // The items are removed before the server answers.
            InventoryManager.RemoveInventoryItem(itemId, size, new InventoryItemUseTracking(itemId, size, null, ANALYTICS_CATEGORY, "Fill", task.Id));
            FillBucketOp op = new FillBucketOp(task.Id, bucketIndex);
            op.OperationSucceeded += _ =>
            {
                GlobalEventDispatcher.DispatchEvent(COMPETITION_UPDATED_EVENT, null);
                Call(onComplete);
            };
            op.OperationFailed += error =>
            {
                logger.Error("Cannot fill bucket {0} of task {1}: {2}", bucketIndex, task.Id, error.Message);
                // When the server refuses, the same items are added back and applied at once.
                InventoryManager.AddInventoryItem(itemId, size, null).Apply();
                Call(onComplete);
            };
            op.StartTask();
        }

        /// <summary>Asks the clan for help with a bucket of the started task.</summary>
        public void RequestHelp(int bucketIndex, Action onComplete)
        {
            Task task = StartedTask;
            // Only the task's CanRequestHelp is checked here; bucketIndex is passed to the server
            // as given.
            if (task == null || !task.CanRequestHelp)
            {
                Call(onComplete);
                return;
            }
            RequestHelpOp op = new RequestHelpOp(task.Id, bucketIndex);
            op.OperationSucceeded += _ => Call(onComplete);
            op.OperationFailed += error =>
            {
                logger.Error("Cannot ask help for task {0}: {1}", task.Id, error.Message);
                Call(onComplete);
            };
            op.StartTask();
        }

        /// <summary>The started task of a clan mate, or null.</summary>
        public Task GetTaskForPlayer(string userId)
        {
            CompetitionInstanceClanData clanData = CurrentCompetitionInstanceClanData;
            // Null when the clan has no data for the current competition or the user has no entry.
            CompetitionPlayerData player = clanData == null ? null : clanData.GetPlayer(userId);
            return player == null ? null : player.Task;
        }

        private long GetTaskProgress(Task task)
        {
            TaskDef def = task.Def;
            if (def == null)
            {
                return 0;
            }
            switch (def.Type)
            {
                // TurnIn progress is what the filled buckets hold.
                case TaskType.TurnIn:
                    return task.FilledSize;
                // Have progress is the player's current item count, so it can go down again when
                // items are spent.
                case TaskType.Have:
                    return InventoryManager.InventoryItemCount(def.Bucket.Argument);
                default:
                    // Other types count tracked actions since the task started, never below 0 even
                    // if the tracked count falls under the anchor.
                    return Math.Max(0L, GetTrackedCount(task) - (State != null ? State.TaskProgressAnchor : 0L));
            }
        }

        /// <summary>The ActionTracker count the task's type counts (config "tasktypeinfo.&lt;type&gt;.tracking"), or 0.</summary>
        private static long GetTrackedCount(Task task)
        {
            TaskDef def = task.Def;
            if (def == null)
            {
                return 0;
            }
            TaskTypeInfoDef info = GetTaskTypeInfo(def.Type);
            // The tracking path is built from the type's info and the bucket's argument; a missing
            // info or path gives 0.
            string path = info == null ? null : info.GetTrackingPath(def.Bucket.Argument);
            return string.IsNullOrEmpty(path) ? 0 : ActionTracker.GetTrackCount(path);
        }

        private static TaskTypeInfoDef GetTaskTypeInfo(TaskType type)
        {
            // The config is read on each call; the type info is found by matching the key
            // case-insensitively with the enum name, so "turnin" matches TaskType.TurnIn.
            IDictionary<string, object> infos = Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, "tasktypeinfo", null);
            if (infos == null)
            {
                return null;
            }
            foreach (KeyValuePair<string, object> kvp in infos)
            {
                if (string.Equals(kvp.Key, type.ToString(), StringComparison.OrdinalIgnoreCase) && kvp.Value != null)
                {
                    return new TaskTypeInfoDef(kvp.Value);
                }
            }
            return null;
        }

        private static bool IsBonus(Task task)
        {
            TaskDef def = task.Def;
            // A task without a definition is not a bonus task.
            return def != null && def.Difficulty == TaskDifficulty.Bonus;
        }

        #endregion

        #region Help

        /// <summary>The help requests of the clan mates' started tasks (those whose help bucket is still empty).</summary>
        public List<SocialHelpManager.SocialHelpRequestEntry> CompetitionRequestEntries()
        {
            List<SocialHelpManager.SocialHelpRequestEntry> entries = new List<SocialHelpManager.SocialHelpRequestEntry>();
            // No requests are listed unless the manager is loaded, the clan has data for the
            // competition, and it has not ended.
            CompetitionInstanceClanData clanData = IsLoaded ? CurrentCompetitionInstanceClanData : null;
            if (clanData == null || CompetitionEnded)
            {
                return entries;
            }
            string self = ServerIdentityManager.ClientIdentity;
            foreach (KeyValuePair<string, CompetitionPlayerData> player in clanData.Players)
            {
                // The player's own request is left out; only clan mates whose data has
                // HelpRequested set are listed.
                if (player.Key != self && player.Value.HelpRequested)
                {
                    entries.Add(CreateHelpEntryFromTask(player.Key, player.Value.Task));
                }
            }
            return entries;
        }

        /// <summary>The number of clan mates waiting for help; onlyFillable counts those the player has the items for.</summary>
        public int GetHelpRequestCount(bool onlyFillable)
        {
            // Each call rebuilds the request list. With onlyFillable, only requests whose items
            // the player already holds in full are counted.
            return CompetitionRequestEntries().Count(entry => !onlyFillable || InventoryManager.HasAtleast(entry.GoodId, entry.GoodCount));
        }

        /// <summary>A clan mate's help request, or null.</summary>
        public SocialHelpManager.SocialHelpRequestEntry GetPlayerHelpRequest(string userId)
        {
            // The first request of the user, or null when they have none.
            return CompetitionRequestEntries().FirstOrDefault(entry => entry.UserId == userId);
        }

        /// <summary>The help request a task makes: the items of its help bucket.</summary>
        public SocialHelpManager.SocialHelpRequestEntry CreateHelpEntryFromTask(string userId, Task task)
        {
            TaskDef def = task.Def;
            // An out-of-range help bucket gives no bucket, so GoodCount is 0 and no helper is
            // named.
            TaskBucket bucket = task.HelpBucket >= 0 && task.HelpBucket < task.BucketStates.Length ? task.BucketStates[task.HelpBucket] : null;
            // MinorEntry holds the help bucket's index as text; CreationTimestamp is the start
            // time in milliseconds, or 0 for an unstamped task.
            return new SocialHelpManager.SocialHelpRequestEntry
            {
                UserId = userId,
                RequestId = task.Id,
                Type = SocialHelpManager.HELP_TYPE_COMP,
                MajorEntry = task.Id,
                MinorEntry = task.HelpBucket.ToString(),
                GoodId = def != null ? def.Bucket.Argument : null,
                GoodCount = bucket != null ? bucket.Size : 0,
                CreationTimestamp = task.StartedTs != DateTime.MinValue ? task.StartedTs.ToTimestampMS() : 0L,
                HelperUserId = bucket != null ? bucket.FilledBy : null
            };
        }

        #endregion

        #region Standings and leaderboards

        /// <summary>The clans of the competition by score; previousScore is each clan's score when the player last looked (then updated).</summary>
        public List<ClanStandingsVO> ClanStandings
        {
            get
            {
                List<ClanStandingsVO> standings = new List<ClanStandingsVO>();
                if (State == null || State.CachedData == null)
                {
                    return standings;
                }
                // Reading standings has side effects: it replaces LastViewedPoints and asks for
                // the listed clans' proxies to be updated.
                IDictionary<string, int> lastViewed = State.LastViewedPoints ?? new Dictionary<string, int>();
                foreach (KeyValuePair<string, CompetitionInstance.ClanInfo> clan in State.CachedData.Clans)
                {
                    bool isClient = clan.Key == loadedClanId;
                    // The player's own clan uses ClientClanScore, read from the live clan data,
                    // instead of the cached instance's points.
                    int score = isClient ? ClientClanScore : clan.Value.Points.Points;
                    // previousScore is capped at the current score and is 0 for a clan not seen
                    // before. Example: viewed at 80, now 120 shows 80 to 120; viewed at 150, now
                    // 120 shows 120.
                    int previous;
                    standings.Add(new ClanStandingsVO
                    {
                        clanId = clan.Key,
                        currentScore = score,
                        previousScore = lastViewed.TryGetValue(clan.Key, out previous) ? Math.Min(previous, score) : 0,
                        isClientClan = isClient,
                        checkpoints = isClient ? ClientCheckpoints : new int[0]
                    });
                }
                // Sorted by current score, highest first.
                standings = standings.OrderByDescending(vo => vo.currentScore).ToList();
                // The scores just shown become the last viewed ones, so reading the property twice
                // shows no change the second time.
                State.LastViewedPoints = standings.ToDictionary(vo => vo.clanId, vo => vo.currentScore);
                // The clans in the standings are refreshed in the clan proxies.
                ClientClanManager.UpdateClanProxy(standings.Select(vo => vo.clanId).ToList());
                return standings;
            }
        }

        public List<LeaderboardEntryVO> ClientClanLeaderboardVOs
        {
            // The members' part in the current competition (the cached one first, else the
            // lobby's).
            get { return GetLeaderboardVOs(CurrentCompetitionId); }
        }

        public List<LeaderboardEntryVO> PreviousClientClanLeaderboardVOs
        {
            // The clan's data names its previous competition, whose members are listed the same
            // way.
            get { return GetLeaderboardVOs(new ClanCompetitionsData(ClientClan).PreviousCompetition); }
        }

        /// <summary>The clan's members and their part in a competition, best score first.</summary>
        private List<LeaderboardEntryVO> GetLeaderboardVOs(string competitionId)
        {
            Clan clan = ClientClan;
            CompetitionInstanceClanData clanData = new ClanCompetitionsData(clan).GetCompetitionInstanceData(competitionId);
            List<LeaderboardEntryVO> entries = new List<LeaderboardEntryVO>();
            if (clan == null || clanData == null)
            {
                return entries;
            }
            // Current members and everyone with competition data are both listed, so those who
            // left the clan still appear.
            foreach (string userId in clan.players.Keys.Union(clanData.Players.Keys))
            {
                CompetitionPlayerData player = clanData.GetPlayer(userId);
                bool inClan = clan.players.ContainsKey(userId);
                // The opt-out flag is read from the member's data in the clan, false when missing.
                bool optedOut = inClan && Data.Opt<bool>(clan.players[userId], "optedOut", false);
                LeaderboardEntryVO.ParticipationType participation;
                // Participation is decided in this order: left the clan, opted out, no data in
                // this competition (joined later), active.
                if (!inClan)
                {
                    participation = LeaderboardEntryVO.ParticipationType.Abandoned;
                }
                else if (optedOut)
                {
                    participation = LeaderboardEntryVO.ParticipationType.OptOut;
                }
                else if (player == null)
                {
                    participation = LeaderboardEntryVO.ParticipationType.NewMember;
                }
                else
                {
                    participation = LeaderboardEntryVO.ParticipationType.Active;
                }
                entries.Add(new LeaderboardEntryVO
                {
                    playerContact = ContactsManager.GetContactById(userId),
                    playerScore = player != null ? player.Points : 0,
                    taskStarted = player != null ? player.TasksCompleted + (player.Task != null ? 1 : 0) : 0,
                    bonusCompleted = player != null && player.BonusComplete,
                    participation = participation,
                    helpRequested = player != null && player.HelpRequested
                });
            }
            // Sorted by score, highest first; OrderByDescending keeps the order of equal scores.
            return entries.OrderByDescending(entry => entry.playerScore).ToList();
        }

        /// <summary>The global leaderboard of the competition's league; its clans are fetched before onComplete is called.</summary>
        public void GetGlobalLeaderboard(Action<Leaderboard> onComplete)
        {
            // Nothing is requested when no competition or leaderboard id is cached.
            if (State == null || State.CachedData == null || string.IsNullOrEmpty(State.CachedData.Leaderboard))
            {
                return;
            }
            GetLeaderboardOp op = new GetLeaderboardOp(State.CachedData.Leaderboard);
            op.OperationSucceeded += _ =>
            {
                Leaderboard leaderboard = op.Result;
                // The leaderboard's clans are fetched into the clan proxies first so their details
                // can show; onComplete follows on both outcomes of that fetch.
                ClientClanManager.UpdateClanProxy(leaderboard.Entries.Select(entry => entry.ClanId).ToList(),
                    () => onComplete(leaderboard), () => onComplete(leaderboard));
            };
            op.OperationFailed += error => logger.Error("Cannot get the leaderboard: {0}", error.Message);
            op.StartTask();
        }

        #endregion

        #region Rewards

        public bool ReadyToCollectLeagueRewards
        {
            // League rewards are ready after the end, for a player who took part, until they are
            // claimed.
            get { return CompetitionEnded && IsClientParticipating && !State.CollectedLeagueRewards; }
        }

        public bool ReadyToCollectCheckpointRewards
        {
            get { return CompetitionEnded && IsClientParticipating && !State.CollectedCheckpointRewards; }
        }

        /// <summary>The competition ended and the player still has rewards to collect.</summary>
        public bool ClientRewardsReady
        {
            // True while either reward kind is still to be collected.
            get { return ReadyToCollectLeagueRewards || ReadyToCollectCheckpointRewards; }
        }

        /// <summary>Finalizes the ended competition for the clan (its league move); onComplete is called once the result is known.</summary>
        public void FinalizeCompetition(Action onComplete)
        {
            if (State == null || State.CachedData == null)
            {
                return;
            }
            // The id is taken before the request so the log names the competition that was
            // finalized.
            string competitionId = State.CachedData.Id;
            // The minimum point threshold global is sent along, 1 when not set.
            FinalizeCompetitionOp op = new FinalizeCompetitionOp(competitionId, GlobalsManager.Opt<int>(MIN_POINT_THRESHOLD_KEY, 1));
            Action done = () =>
            {
                // The player's state marks the competition finalized; onComplete is called only
                // when the refreshed clan data holds a finalization result.
                State.FinalizeCompetition();
                if (CurrentCompetitionInstanceClanData != null && CurrentCompetitionInstanceClanData.FinalizationResult != null)
                {
                    Call(onComplete);
                }
                else
                {
                    logger.Error("Competition {0} has no result after finalizing", competitionId);
                }
            };
            // The clan proxy is refreshed before done runs, on both outcomes, so the result is
            // read from fresh clan data.
            op.OperationSucceeded += _ => ClientClanManager.UpdateClientClanProxy(done, done);
            op.OperationFailed += error =>
            {
                // A competition already finalized is handled like a successful finalization.
                if (error is AlreadyFinalizedException)
                {
                    ClientClanManager.UpdateClientClanProxy(done, done);
                    return;
                }
                logger.Error("Cannot finalize competition {0}: {1}", competitionId, error.Message);
            };
            op.StartTask();
        }

        /// <summary>The league rewards: the promotion loot of the league the clan moved up to (or of the top league, for a top clan), rolled once.</summary>
        public LootEntry[] LeagueLootEntries
        {
            get
            {
                if (State == null)
                {
                    return new LootEntry[0];
                }
                // The league rewards are rolled once and kept in the player's state, so later
                // reads and sessions show the same loot.
                if (State.LeagueRewards != null)
                {
                    return State.LeagueRewards;
                }
                CompetitionInstanceClanData clanData = CurrentCompetitionInstanceClanData;
                FinalizationResult result = clanData == null ? null : clanData.FinalizationResult;
                // Without a finalization result nothing is stored, so the rewards are worked out
                // again on the next read.
                if (result == null)
                {
                    return new LootEntry[0];
                }
                LeagueDef league = null;
                // A clan is rewarded when it moved up, or when it stays in the top league with the
                // bonus. Example: Movement 0 in the top league with DoesClanGetBonus gets the top
                // league's promotion loot.
                bool rewarded = result.Movement > 0 || (result.NewLeague == ClanDataManager.TopLeagueDefId && result.DoesClanGetBonus);
                if (!rewarded || !ClanDataManager.LeagueDefs.TryGetValue(result.NewLeague, out league))
                {
                    // No reward is stored as an empty array, so the check is not repeated on later
                    // reads.
                    State.LeagueRewards = new LootEntry[0];
                    return State.LeagueRewards;
                }
                List<LootEntry> loot = new List<LootEntry>();
                // Each promotion loot table of the new league is rolled and its entries appended.
                foreach (string lootTableId in league.PromoteLoot)
                {
                    loot.AddRange(RollLoot(lootTableId));
                }
                State.LeagueRewards = loot.ToArray();
                return State.LeagueRewards;
            }
        }

        /// <summary>Grants the league rewards; the returned changes are applied as their doobers land.</summary>
        public List<IDeltaContext> ClaimLeagueRewards()
        {
            // Entries for which the inventory returns no change are dropped; the changes are
            // returned unapplied.
            List<IDeltaContext> contexts = LeagueLootEntries
                .Select(entry => InventoryManager.AddClubCompetitionInventoryItem(entry.Id, entry.Amount, ClientLeagueId))
                .Where(context => context != null)
                .ToList();
            // The league rewards count as collected as soon as they are claimed, whatever was
            // returned.
            State.CollectedLeagueRewards = true;
            return contexts;
        }

        /// <summary>
        /// The checkpoint rewards: one group per checkpoint, whose entries are the rewards to choose from (rolled once
        /// from the league's checkpoint loot tables; hidden behind their icon until the competition ends). The
        /// checkpoints of higher leagues show locked.
        /// </summary>
        public RewardGroupVO[] RewardGroupVOs
        {
            get
            {
                LeagueDef league = ClientLeague;
                if (State == null || league == null)
                {
                    return new RewardGroupVO[0];
                }
                // Thresholds come from the player's league and the number of members taking part;
                // unlockLeagues gives the league that opens each checkpoint index.
                int[] thresholds = ClientCheckpoints;
                List<string> unlockLeagues = ClanDataManager.CheckpointsByUnlockLeague;
                // The rewards are rolled once and reused from the player's state.
                LootEntry[][] rolled = RollCheckpointRewards(league);
                // Before the end each reward carries its hiding icon; once the competition has
                // ended the icon is left out and the reward shows.
                bool revealed = CompetitionEnded;
                // There are as many groups as the larger of the two lists. Example: 3 thresholds
                // and 5 unlock leagues give 5 groups, 0 to 2 unlocked and 3 and 4 locked with a
                // required score of int.MaxValue.
                RewardGroupVO[] groups = new RewardGroupVO[Math.Max(thresholds.Length, unlockLeagues.Count)];
                for (int i = 0; i < groups.Length; i++)
                {
                    // Indexes past the unlock league list are attributed to the player's own
                    // league.
                    string unlockLeagueId = i < unlockLeagues.Count ? unlockLeagues[i] : league.LeagueId;
                    // A checkpoint is unlocked when the player's league has a threshold for that
                    // index.
                    bool unlocked = i < thresholds.Length;
                    RewardEntryVO[] entries;
                    if (unlocked)
                    {
                        // An unlocked checkpoint without rolled rewards gets no entries.
                        LootEntry[] loot = i < rolled.Length ? rolled[i] : new LootEntry[0];
                        entries = loot.Select((entry, j) => new RewardEntryVO(entry.Id, entry.Amount,
                            revealed ? null : entry.DisplayIconId, unlockLeagueId, j)).ToArray();
                    }
                    else
                    {
                        LeagueDef unlockLeague;
                        // A locked checkpoint shows as many placeholders as the unlocking league
                        // offers at that index, or one when the league or index is unknown.
                        int count = ClanDataManager.LeagueDefs.TryGetValue(unlockLeagueId, out unlockLeague) && i < unlockLeague.CheckpointRewards.Length
                            ? unlockLeague.CheckpointRewards[i].Length : 1;
                        entries = Enumerable.Range(0, count).Select(j => new RewardEntryVO(unlockLeagueId, j)).ToArray();
                    }
                    groups[i] = new RewardGroupVO
                    {
                        unlocked = unlocked,
                        unlockedLeagueId = unlockLeagueId,
                        requiredScore = unlocked ? thresholds[i] : int.MaxValue,
                        entries = entries
                    };
                }
                return groups;
            }
        }

        /// <summary>Grants the chosen checkpoint rewards; the returned changes are applied as their doobers land.</summary>
        public List<IDeltaContext> ClaimCheckpointRewards(List<RewardEntryVO> rewards)
        {
            // Locked entries are skipped; entries that give no change are dropped.
            List<IDeltaContext> contexts = rewards
                .Where(reward => !reward.IsLocked)
                .Select(reward => InventoryManager.AddClubCompetitionInventoryItem(reward.ItemId, reward.Quantity, ClientLeagueId))
                .Where(context => context != null)
                .ToList();
            // Checkpoint rewards count as collected as soon as they are claimed, even when nothing
            // was granted.
            State.CollectedCheckpointRewards = true;
            return contexts;
        }

        private LootEntry[][] RollCheckpointRewards(LeagueDef league)
        {
            // Stored rewards are reused while their count matches the league's checkpoint count; a
            // different count, as after StartNewCompetitionState emptied them, rolls them again.
            if (State.CheckpointRewards != null && State.CheckpointRewards.Length == league.CheckpointRewards.Length)
            {
                return State.CheckpointRewards;
            }
            // One reward per choice, each carrying the icon that hides it until the competition ends.
            State.CheckpointRewards = league.CheckpointRewards
                .Select(choices => choices
                    .Select(choice => RollLoot(choice.LootTableId, choice.IconId).FirstOrDefault())
                    .Where(entry => entry != null)
                    .ToArray())
                .ToArray();
            // Each choice keeps only the first entry its loot table gives; empty tables give no
            // entry for that choice.
            return State.CheckpointRewards;
        }

        private static IEnumerable<LootEntry> RollLoot(string lootTableId, string iconId = "")
        {
            // An unknown loot table gives no entries.
            LootContainerModel loot = LootManager.GetLoot(lootTableId);
            if (loot == null)
            {
                return new LootEntry[0];
            }
            // A null icon id becomes an empty string; ToList fixes the entries so enumerating the
            // result again does not build new ones.
            return loot.Select(model => new LootEntry(model.ItemId, model.Count, iconId ?? string.Empty)).ToList();
        }

        #endregion

        /// <summary>
        /// Invokes an optional callback; null does nothing.
        /// </summary>
        private static void Call(Action action)
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
