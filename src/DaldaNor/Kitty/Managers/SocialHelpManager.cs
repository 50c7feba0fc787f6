/*
 * Keeps a static client-side cache of help requests, each carrying a good id and count plus xp and
 * coin rewards, and runs the server operations that fetch, create, complete and delete them. Three
 * caches are held: other users' active requests keyed by creator id, the current user's active
 * requests, and the current user's completed requests. Every fetch method follows the same
 * sequence: a disabled check, a cache check, an in-flight guard, then an async op whose handlers
 * clear the in-flight flag, rebuild the cache through the CreateRequestEntry parsers and raise a
 * static event. Init must run before LoadView and before any complete or delete call, because it
 * reads the level range and polling delay from globals and creates the retry coroutine host.
 * LoadView starts fetching and polling, UnloadView drops in-flight flags and subscribers, and
 * Dispose clears the caches and destroys the retry host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using gs;
using gs.log;
using gs.data;
using Kitty.Analytics;
using Core;
using Core.Profiling;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Social.Contacts;
using Kitty.Social.Help.Ops;
using Kitty.Tracking;

namespace Kitty.Managers
{
	public class SocialHelpManager
	{
		/// <summary>
		/// One parsed help request. CreateRequestEntry fills it from server data, and
		/// CompetitionDataManager supplies further entries that are merged into the all-active map.
		/// </summary>
		public class SocialHelpRequestEntry
		{
			public string UserId;
			public string RequestId;
			public string Type;
			public string MajorEntry;
			public string MinorEntry;
			public int    PlayerLevel;
			public string GoodId;
			public int    GoodCount;
			public int    XpReward;
			public int    CoinReward;
			public long   CreationTimestamp;
			public bool   RandomUser;
			public string HelperUserId;
			public Contact HelperContact;
			public bool OrderSpoofed;
			/// <summary>
			/// Set by DeleteRequest before the server confirms.
			/// GetRequestEntriesMatchingRequirements skips marked entries, so a request stops
			/// matching the moment its deletion starts.
			/// </summary>
			public bool MarkedForDeletion;
		}

		/// <summary>
		/// State path where UnlockHelpType stores the list of help type strings that may be helped
		/// for.
		/// </summary>
		private const string VALID_HELP_TYPE_STATE_PATH = "__gs.help.validTypes";

		public const string HELP_TYPE_UNTIMED_ORDER = "untimed-order";
		public const string HELP_TYPE_TIMED_ORDER = "timed-order";
		public const string HELP_TYPE_COMP = "comp";
		public const string HELP_UNLOCKED_KEY = "social-help-unlocked-{0}";

		/// <summary>
		/// Seconds both retry coroutines wait before sending a failed complete or delete again. A
		/// retry is scheduled again each time the resent op fails.
		/// </summary>
		public const int REQUEST_ACTION_RETRY_DELAY_SECONDS = 10;

		private const float COMPLETED_REQUESTS_POLLING_STAGGER_TIME = 30f;
		
		/// <summary>
		/// Keyed by help type and filled by LoadDefs. Dictionary.Add throws on a duplicate key, so
		/// LoadDefs can only run again after Dispose clears this.
		/// </summary>
		private static Dictionary<string, SocialHelpDef> helpingDefs = new Dictionary<string, SocialHelpDef>();

        /// <summary>
        /// Creator user id to that user's active requests. Null means not fetched yet, a fetch is
        /// in flight, or the last fetch failed or parsed to nothing.
        /// </summary>
        private static Dictionary<string, List<SocialHelpRequestEntry>> allActiveRequestEntries;
		private static List<SocialHelpRequestEntry> usersActiveRequestEntries;
		private static List<SocialHelpRequestEntry> usersCompletedRequestEntries;
		/// <summary>
		/// Stays at MaxValue until Init reads the polling frequency. Init must therefore run before
		/// any fetch completes, because adding TimeSpan.MaxValue to the current time falls outside
		/// DateTime's range.
		/// </summary>
		private static TimeSpan activeRequestRetrievalDelay = TimeSpan.MaxValue;
		/// <summary>
		/// Starts at MinValue so the first RetrieveAllActiveRequests call always counts as timed
		/// out and fetches.
		/// </summary>
		private static DateTime nextActiveRequestRetrieval = DateTime.MinValue;
		/// <summary>
		/// In-flight guards, one per cache. A call made while its flag is set returns without
		/// raising any event, so it relies on the pending op's handler to notify subscribers.
		/// </summary>
		private static bool retrievingAllActiveRequests;
		private static bool retrievingUsersActiveRequests;
		private static bool retrievingUsersCompletedRequests;
		/// <summary>
		/// Largest level difference allowed for requests from users who are not friends or clan
		/// mates. IsRequestOutsideLevelRange applies it.
		/// </summary>
		private static int requestLevelRange;
		/// <summary>
		/// Static methods cannot start Unity coroutines themselves, so the retry coroutines run on
		/// this component, which Init places on its own GameObject.
		/// </summary>
		private static MonoBehaviourProxy requestActionRetryProxy;

        /// <summary>
        /// BuildRequestData writes these keys and CreateRequestEntry reads them back, so renaming
        /// one changes the format in both directions.
        /// </summary>
        public const string REQUEST_RESPONSE_DATA_TYPE = "type";
        public const string REQUEST_RESPONSE_DATA_MAJOR_ENTRY = "majorEntry";
        public const string REQUEST_RESPONSE_DATA_MINOR_ENTRY = "minorEntry";
		public const string REQUEST_RESPONSE_DATA_PLAYER_LEVEL = "playerLevel";
        public const string REQUEST_RESPONSE_DATA_GOOD_ID = "goodId";
		public const string REQUEST_RESPONSE_DATA_GOOD_COUNT = "goodCount";
        public const string REQUEST_RESPONSE_DATA_XP_REWARD = "xpReward";
		public const string REQUEST_RESPONSE_DATA_COIN_REWARD = "coinReward";
		public const string REQUEST_RESPONSE_DATA_USER_DATA = "data";

		/// <summary>
		/// Keys read from server responses. createdBy, id and createdAt are required by
		/// CreateRequestEntry, and completedBy is optional.
		/// </summary>
		public const string RESPONSE_REQUEST_KEY = "request";
		public const string RESPONSE_REQUESTS_KEY = "requests";
		public const string RESPONSE_REQUEST_ID_KEY = "id";
        public const string RESPONSE_CREATED_BY_KEY = "createdBy";
		public const string RESPONSE_CREATED_AT_KEY = "createdAt";
		public const string RESPONSE_COMPLETED_BY_KEY = "completedBy";
		public const string REPSONSE_RANDOM_USER_KEY = "randomUser";

        /// <summary>
        /// Globals keys that the gating properties, Init and the polling code read.
        /// </summary>
        public const string GLOBALS_MASTER_ENABLED = "social-help-master-enabled";
        public const string GLOBALS_ENABLED_MIN_QUEST = "social-help-enabled-min-quest";
        public const string GLOBALS_ENABLED_MIN_QUEST_STATE = "social-help-enabled-min-quest-state";
        public const string GLOBALS_ENABLED_MIN_LEVEL = "social-help-enabled-min-level";
		public const string GLOBALS_NUM_RANDOM_REQUESTS = "social-help-num-random-requests";
        public const string GLOBALS_NUM_FRIEND_REQUESTS = "social-help-num-friend-requests";
		public const string GLOBALS_NUM_CLAN_REQUESTS = "social-help-num-clan-requests";
		public const string GLOBALS_ACTIVE_REQUEST_POLL_FREQUENCY = "social-help-active-requests-poll-frequency";
        public const string GLOBALS_USERS_COMPLETED_REQUESTS_POLL_FREQUENCY = "social-help-users-completed-requests-poll-frequency";
        public const string GLOBALS_REQUEST_LEVEL_RANGE = "social-help-request-level-range";
		public const string GLOBALS_COMPLETED_QUEST_ID_TO_HELP = "social-help-required-completed-quest-id";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SocialHelpManager>();

		#region Properties
		/// <summary>
		/// These properties hand out the live cache instances. Callers who mutate them change what
		/// every other method sees, and a setter replaces the cache outright.
		/// </summary>
		public static Dictionary<string, List<SocialHelpRequestEntry>> AllActiveRequestEntries
		{
			get { return allActiveRequestEntries; }
			set { allActiveRequestEntries = value; }
		}

		public static List<SocialHelpRequestEntry> UsersActiveRequestEntries
		{
			get { return usersActiveRequestEntries; }
            set { usersActiveRequestEntries = value; }
		}

		public static List<SocialHelpRequestEntry> UsersCompletedRequestEntries
		{
			get { return usersCompletedRequestEntries; }
			set { usersCompletedRequestEntries = value; }
		}

		/// <summary>
        /// Flag to globally disable Social Help - used for live-ops disabling
        /// </summary>
		public static bool IsSocialHelpEnabled
		{
            get
            {
                // Help is on only when all three gates pass. Each gate re-reads globals or player
                // state on every access, so the result can change during a session.
                return IsSocialHelpMasterEnabled && IsSocialHelpEnabledByQuest && IsSocialHelpEnabledByLevel;
            }
		}

        /// <summary>
        /// Flag whether helping is enabled at all
        /// </summary>
        public static bool IsSocialHelpMasterEnabled
        {
            // A missing global counts as enabled.
            get { return GlobalsManager.Opt<bool>(GLOBALS_MASTER_ENABLED, true); }
        }

        /// <summary>
        /// Flag whether helping has been unlocked based on a specified quest and the quests state enum
        /// </summary>
        public static bool IsSocialHelpEnabledByQuest
        {
            get
            {
                string questId = GlobalsManager.Opt<string>(GLOBALS_ENABLED_MIN_QUEST, null);

                // If no quest is configured, this gate does not apply.
                if (string.IsNullOrEmpty(questId))
                {
                    return true;
                }

                int minQuestState = GlobalsManager.Opt<int>(GLOBALS_ENABLED_MIN_QUEST_STATE, (int)QuestState.Unlockable);

                // Quest states are compared as integers. For example, with the threshold
                // defaulting to Unlockable, any state numbered at or above Unlockable passes.
                return KittyQuestManager.GetQuestState(questId) >= minQuestState;
            }
        }

        /// <summary>
        /// Flag whether helping is permitted based on the user's current level
        /// </summary>
        public static bool IsSocialHelpEnabledByLevel
        {
            get
            {
                // With no global set, the minimum is 0, so every level passes.
                return PlayerModel.Instance.Level >= GlobalsManager.Opt<int>(GLOBALS_ENABLED_MIN_LEVEL, 0);
            }
        }

		/// <summary>
		/// Updates the next date time to poll for allActiveRequestEntries
		/// </summary>
		private static void UpdateNextActiveRequestRetrievalTime()
		{
			// Called on both success and failure of the all-active fetch, so the next timed
			// refetch is always one full delay after the last attempt.
			nextActiveRequestRetrieval = DateTime.UtcNow + activeRequestRetrievalDelay;
		}

        /// <summary>
		/// Flags whether we should retrieve allActiveRequestEntries based
		/// on the cached timespan received via globals.
		/// </summary>
		private static bool ActiveHelpRequestsTimedOut
		{
			// A strict comparison, so the cache is served until the moment has passed.
			get { return DateTime.UtcNow > nextActiveRequestRetrieval; }
		}

		public static bool RetrievingUsersActiveRequests
		{
			get { return retrievingUsersActiveRequests; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Maps a help type to the building that serves it. The comp type is found by building id
		/// rather than by building type, and any other type gives null.
		/// </summary>
		public static BaseBuilding GetHelpBuilding(string helpType)
		{
			switch (helpType)
			{
				case HELP_TYPE_UNTIMED_ORDER:
					return BuildingManager.GetBuildingOfType(typeof(TrainStationBuilding));
				case HELP_TYPE_TIMED_ORDER:
					return BuildingManager.GetBuildingOfType(typeof(TimedOrdersBuilding));
				case HELP_TYPE_COMP:
					return BuildingManager.GetBuilding("racetrack");
				default:
					return null;
			}
		}

        /// <summary>
        /// Occurs during the Applications main init.
        /// </summary>
		public static void Init()
		{
			// Profiler samples bracket the init work so its cost is recorded under this manager's
			// label.
			SessionProfiler.RecordSample();

			// Both order types are unlocked on every init, and UnlockHelpType ignores a type
			// already present. The comp type is not unlocked here.
			UnlockHelpType(HELP_TYPE_UNTIMED_ORDER); 
			UnlockHelpType(HELP_TYPE_TIMED_ORDER); 

			// Read once here and cached for IsRequestOutsideLevelRange, so later changes to the
			// global take effect only after another Init.
			requestLevelRange = GlobalsManager.Get<int>(GLOBALS_REQUEST_LEVEL_RANGE);

			string activeRequestPollingFrequency = GlobalsManager.Get<string>(GLOBALS_ACTIVE_REQUEST_POLL_FREQUENCY);
			activeRequestRetrievalDelay = TimeUtils.FormattedTimeToTimeSpan(activeRequestPollingFrequency, true);

			// This host object is the only runner for the retry coroutines. Dispose stops its
			// coroutines and destroys it.
			GameObject requestActionRetryProxyGO = new GameObject("HelpRequestRetryProxy");
			requestActionRetryProxy = requestActionRetryProxyGO.AddComponent<MonoBehaviourProxy>();

			SessionProfiler.RecordSample("SocialHelpManager.Init");
		}

        /// <summary>
        /// Ensures we properly define our definitions
        /// </summary>
		public static void LoadDefs()
		{
			// Only the keys under the config's socialhelp section are used here. Each key becomes
			// a SocialHelpDef built from that key alone.
			Dictionary<string,object> socialHelpDefinitionData = Data.Get<Dictionary<string,object>>(KittyDataManager.Config, "socialhelp");
			foreach(KeyValuePair<string,object> kvp in socialHelpDefinitionData)
			{
				SocialHelpDef ShDef = new SocialHelpDef(kvp.Key);
				helpingDefs.Add(kvp.Key, ShDef);
			}
		}
		#endregion

		#region Events
		public static Action<Dictionary<string, List<SocialHelpRequestEntry>>> AllActiveRequestsRetrievedEvent;
		public static Action AllActiveRequestRetrievalFailedEvent;

		public static Action<List<SocialHelpRequestEntry>> UsersActiveRequestsRetrievedEvent;
		public static Action UsersActiveRequestRetrievalFailedEvent;

		public static Action<List<SocialHelpRequestEntry>> UsersCompletedRequestsRetrievedEvent;
		public static Action UsersCompletedRequestRetrievalFailedEvent;

		public static Action RequestCreatedEvent;
		public static Action RequestCreateFailedEvent;

        public static Action RequestCompletedEvent;
        public static Action<string, string> RequestCompleteFailedEvent;

		public static Action RequestDeletedEvent;
		public static Action<string> RequestDeleteFailedEvent;
		#endregion

		/// <summary>
        /// Invoked when the world is loaded
        /// </summary>
		public static void LoadView()
		{
			// When help is disabled, no fetch is made and no polling is started for this world.
			if (!IsSocialHelpEnabled)
			{
				return;
			}

			// The active list is refetched on every world load, whatever is cached. The polling
			// start then fetches completed requests straight away.
			RetrieveUsersActiveRequests(true);
			BeginPollingForUsersCompletedRequests();
		}

		/// <summary>
		/// Invoked when the world is unloaded.
		/// </summary>
		public static void UnloadView()
		{
			// Handlers of ops still in flight will run later and write the caches. Their retrieval
			// events reach no one unless they are subscribed again, because the subscribers are
			// cleared below.
			retrievingAllActiveRequests = false;
			retrievingUsersActiveRequests = false;
			retrievingUsersCompletedRequests = false;

			// The create, complete and delete events are not cleared here, so their subscribers
			// persist across world loads.
			AllActiveRequestsRetrievedEvent = null;
			AllActiveRequestRetrievalFailedEvent = null;
			UsersActiveRequestsRetrievedEvent = null;
			UsersActiveRequestRetrievalFailedEvent = null;
			UsersCompletedRequestsRetrievedEvent = null;
			UsersCompletedRequestRetrievalFailedEvent = null;

			// Removes the scheduled PollUsersCompletedRequests call so polling stops with the
			// view.
			DelayedCallController.CancelCall(PollUsersCompletedRequests);
		}

		/// <summary>
		/// Dispose of anything allocated by the Social Help Manager.
		/// </summary>
		public static void Dispose()
		{
			// Clearing the defs lets LoadDefs add them again without a duplicate-key exception.
			helpingDefs.Clear();
            
            allActiveRequestEntries = null;
            usersActiveRequestEntries = null;
            usersCompletedRequestEntries = null;

            if (requestActionRetryProxy != null)
            {
                // Stopping the coroutines first means any pending complete or delete retry never
                // fires after disposal.
                requestActionRetryProxy.StopAllCoroutines();
                UnityEngine.Object.Destroy(requestActionRetryProxy.gameObject);
                requestActionRetryProxy = null;
            }
		}

		/// <summary>
		/// Helper method to start polling for the user's completed requests on a set interval.
		/// </summary>
		private static void BeginPollingForUsersCompletedRequests()
		{
			string usersCompletedRequestsPollingFrequency = GlobalsManager.Get<string>(GLOBALS_USERS_COMPLETED_REQUESTS_POLL_FREQUENCY);
			// The frequency is a formatted time string in globals, converted to whole seconds here
			// and used as the delay for the scheduled poll.
			int pollingFrequencyInSeconds = TimeUtils.FormattedTimeToSeconds(usersCompletedRequestsPollingFrequency, true);
			float pollingDelay = pollingFrequencyInSeconds;
			DelayedCallController.DelayCall(pollingDelay, PollUsersCompletedRequests, true);

			// Fetches once immediately instead of waiting for the first poll, and passes
			// bypassCache so a cached list is not reused.
			RetrieveUsersCompletedRequests(null, true);
		}
		
		/// <summary>
		/// Retrieve the current user's completed requests and clean up any active
		/// requests that have been completed.
		/// </summary>
		private static void PollUsersCompletedRequests()
		{
			// With no active requests there is nothing for the completed list to prune, so the
			// server is not asked.
			if (usersActiveRequestEntries == null
				|| usersActiveRequestEntries.Count == 0)
			{
				return;
			}
			
			RetrieveUsersCompletedRequests(null, true);
		}

		#region Get All Active Requests
		public static void RetrieveAllActiveRequests()
		{
			if (!IsSocialHelpEnabled)
			{
                // When disabled, subscribers still get a callback with an empty map. An existing
                // instance is reused and cleared rather than replaced.
                allActiveRequestEntries = allActiveRequestEntries ?? new Dictionary<string, List<SocialHelpRequestEntry>>();
                allActiveRequestEntries.Clear();

				if (AllActiveRequestsRetrievedEvent != null)
				{
					AllActiveRequestsRetrievedEvent(allActiveRequestEntries);
				}

				return;
			}

			// A cached map within its delay is served synchronously, so the event fires before
			// this method returns.
			if (!ActiveHelpRequestsTimedOut
				&& allActiveRequestEntries != null)
			{
				if (AllActiveRequestsRetrievedEvent != null)
				{
					AllActiveRequestsRetrievedEvent(allActiveRequestEntries);
				}

				return;
			}

			// A fetch is already running, and its handler will raise the event.
			if (retrievingAllActiveRequests)
			{
				return;
			}

			// Setting the cache to null means that, until the response arrives, readers see no
			// data instead of stale data.
			allActiveRequestEntries = null;
			retrievingAllActiveRequests = true;

			GetAllActiveHelpRequestsOp requestRetrievalService = new GetAllActiveHelpRequestsOp();
            requestRetrievalService.OperationSucceeded += (responseData) =>
            {
                retrievingAllActiveRequests = false;
                UpdateNextActiveRequestRetrievalTime();
				// The map can be null if the response lacks a requests key. In that case the cache
				// stays null, and the next call fetches again regardless of the timer.
				allActiveRequestEntries = CreateRequestEntriesMapFromData(responseData);

				if (allActiveRequestEntries != null)
				{
					// The user's own requests are dropped so the user is never offered their own
					// requests to help with.
					if (allActiveRequestEntries.ContainsKey(ServerIdentityManager.ClientIdentity))
					{
						allActiveRequestEntries.Remove(ServerIdentityManager.ClientIdentity);
					}

					List<Contact> friendsAndClanMateContacts = ContactsManager.GetCachedFriendsAndClanMateContacts();
					// Requests from friends and clan mates are exempt from the level filter, so
					// only the other users' lists are filtered.
					List<string> userIdsForAllContacts = friendsAndClanMateContacts.Select(contact => contact.UserId).ToList();

					foreach (KeyValuePair<string, List<SocialHelpRequestEntry>> requestPair in allActiveRequestEntries)
					{
                        if (!userIdsForAllContacts.Contains(requestPair.Key))
                        {
                            // For example, at player level 20 with a range of 5, a request from
                            // level 26 is removed (difference 6) and one from level 25 is kept
                            // (difference 5).
                            requestPair.Value.RemoveAll(IsRequestOutsideLevelRange);
                        }
					}

                    // The keys are copied to a list first, because removing from a Dictionary
                    // while enumerating it throws.
                    var empties = allActiveRequestEntries.Where(entryList => entryList.Value.Count == 0).ToList();
                    foreach (var empty in empties)
                    {
                        allActiveRequestEntries.Remove(empty.Key);
                    }
				}

				// Raised even when the map is null, so subscribers must handle a null argument.
				if (AllActiveRequestsRetrievedEvent != null)
				{
					AllActiveRequestsRetrievedEvent(allActiveRequestEntries);
				}
            };

            requestRetrievalService.OperationFailed += (errorData) =>
            {
                // After a failure the cache is still null, so the next RetrieveAllActiveRequests
                // call fetches again right away despite the updated timer.
                UpdateNextActiveRequestRetrievalTime();
                logger.Error("Failed to retrieve all help requests: {0}", errorData);
                retrievingAllActiveRequests = false;

                if (AllActiveRequestRetrievalFailedEvent != null)
                {
                    AllActiveRequestRetrievalFailedEvent();
                }
            };
            
            requestRetrievalService.StartTask();
		}

        /// <summary>
        /// Used as a RemoveAll predicate, so true means drop. Requests from contacts on the Config
        /// backing network and comp requests are always kept, and everything else is judged by the
        /// absolute level difference.
        /// </summary>
        private static bool IsRequestOutsideLevelRange(SocialHelpRequestEntry entry)
        {
            if(!string.IsNullOrEmpty(entry.UserId) && ContactsManager.GetContactById(entry.UserId).BackingNetwork == BackingNetwork.Config)
            {
                return false;
            }

			if (entry.Type == SocialHelpManager.HELP_TYPE_COMP)
            {
                return false;
            }

			return Math.Abs(entry.PlayerLevel - PlayerModel.Instance.Level) > SocialHelpManager.requestLevelRange;
        }

		private static bool IsRequestListEmpty(List<SocialHelpRequestEntry> entries)
		{
			return (entries == null || entries.Count == 0);
		}
		#endregion

		#region Get A User's Active Requests
		/// <summary>
		/// Same sequence as RetrieveAllActiveRequests, except that freshness is controlled by
		/// bypassCache instead of a timer. Without a bypass, any non-null cache is served.
		/// </summary>
		public static void RetrieveUsersActiveRequests(bool bypassCache=false)
		{
			if (!IsSocialHelpEnabled)
			{
                usersActiveRequestEntries = usersActiveRequestEntries ?? new List<SocialHelpRequestEntry>();
                usersActiveRequestEntries.Clear();

				if (UsersActiveRequestsRetrievedEvent != null)
				{
					UsersActiveRequestsRetrievedEvent(usersActiveRequestEntries);
				}

				return;
			}
			
			if (!bypassCache
				&& usersActiveRequestEntries != null)
			{
				if (UsersActiveRequestsRetrievedEvent != null)
				{
					UsersActiveRequestsRetrievedEvent(usersActiveRequestEntries);
				}

				return;
			}

			if (retrievingUsersActiveRequests)
			{
				return;
			}

			// Null during the fetch so pending-request checks find nothing until the new list
			// arrives.
			usersActiveRequestEntries = null;
			retrievingUsersActiveRequests = true;

			GetUsersActiveHelpRequestsOp requestRetrievalOp = new GetUsersActiveHelpRequestsOp(null);
            requestRetrievalOp.OperationSucceeded += (responseData) =>
            {
                retrievingUsersActiveRequests = false;
                // The list is replaced wholesale, and entries that fail CreateRequestEntry
                // validation are left out.
                usersActiveRequestEntries = CreateRequestEntriesListFromData(responseData);
					
                if (UsersActiveRequestsRetrievedEvent != null)
                {
                    UsersActiveRequestsRetrievedEvent(usersActiveRequestEntries);
                }
            };

            requestRetrievalOp.OperationFailed += (errorData) =>
            {
                // The cache stays null after a failure, so the next call fetches even without
                // bypassCache.
                logger.Error("Failed to retrieve user's active help requests: {0}", errorData.Message);
                retrievingUsersActiveRequests = false;

                if (UsersActiveRequestRetrievalFailedEvent != null)
                {
                    UsersActiveRequestRetrievalFailedEvent();
                }
            };

            requestRetrievalOp.StartTask();
		}

        /// <summary>
        /// With no userId, the current user's completed cache is refreshed and used to prune the
        /// active list. With a userId, the result goes only to the event. The in-flight flag is
        /// shared by both modes, so one kind of fetch silently blocks the other.
        /// </summary>
        public static void RetrieveUsersCompletedRequests(string userId = null, bool bypassCache = false)
        {
            if (!IsSocialHelpEnabled)
            {
                usersCompletedRequestEntries = usersCompletedRequestEntries ?? new List<SocialHelpRequestEntry>();
                usersCompletedRequestEntries.Clear();

                if (UsersCompletedRequestsRetrievedEvent != null)
                {
                    UsersCompletedRequestsRetrievedEvent(usersCompletedRequestEntries);
                }

                return;
            }
			
            // With no bypass, a non-null cache of the current user is served even when a userId
            // was given.
            if (!bypassCache
                && usersCompletedRequestEntries != null)
            {
                if (UsersCompletedRequestsRetrievedEvent != null)
                {
                    UsersCompletedRequestsRetrievedEvent(usersCompletedRequestEntries);
                }

                return;
            }

            if (retrievingUsersCompletedRequests)
            {
                return;
            }

            // The own cache is cleared only for an own fetch, so fetching another user's requests
            // leaves it intact.
            if (string.IsNullOrEmpty(userId))
            {
                usersCompletedRequestEntries = null;
            }
            retrievingUsersCompletedRequests = true;

            GetUsersCompletedHelpRequestsOp requestRetrievalOp = new GetUsersCompletedHelpRequestsOp(userId);
            requestRetrievalOp.OperationSucceeded += (responseData) =>
            {
                retrievingUsersCompletedRequests = false;
                List<SocialHelpRequestEntry> retrievedEntries = CreateRequestEntriesListFromData(responseData);
				
                if (string.IsNullOrEmpty(userId))
                {
                    usersCompletedRequestEntries = retrievedEntries;
					// Each own refresh removes active entries that now appear as completed. The
					// repeated polling relies on this to move finished requests out of the active
					// list.
					PruneCompletedRequests();
                }

                if (UsersCompletedRequestsRetrievedEvent != null)
                {
                    UsersCompletedRequestsRetrievedEvent(retrievedEntries);
                }
            };

            requestRetrievalOp.OperationFailed += (errorData) =>
            {
                logger.Error("Failed to retrieve user's completed help requests: {0}", errorData.Message);
                retrievingUsersCompletedRequests = false;

                if (UsersCompletedRequestsRetrievedEvent != null)
                {
                    // On failure the retrieved event is raised with null, and the failed event is
                    // not raised, so subscribers must treat null as a failure.
                    UsersCompletedRequestsRetrievedEvent(null);
                }
            };

            requestRetrievalOp.StartTask();
        }

        /// <summary>
        /// Both factories return ops that have not been started. The caller attaches handlers and
        /// calls StartTask, and no cache or flag here is touched.
        /// </summary>
        public static GetUsersActiveHelpRequestsOp GetUsersActiveHelpRequestsTask(string userId)
        {
            return new GetUsersActiveHelpRequestsOp(userId);
        }

        public static GetUsersCompletedHelpRequestsOp GetUsersCompletedHelpRequestsTask(string userId)
        {
            return new GetUsersCompletedHelpRequestsOp(userId);
        }
		#endregion

        /// <summary>
        /// Removes from the active list every entry whose RequestId also appears in the completed
        /// list. Matches are collected first, because removing from a List during foreach throws. A
        /// duplicate id in the completed list queues the same entry twice, and the second Remove
        /// simply returns false.
        /// </summary>
        private static void PruneCompletedRequests()
        {
            if (usersActiveRequestEntries == null
                || usersCompletedRequestEntries == null)
            {
                return;
            }

            var activeRequestsToRemove = new List<SocialHelpRequestEntry>();
            foreach (var activeRequest in usersActiveRequestEntries)
            {
                foreach (var completedRequest in usersCompletedRequestEntries)
                {
                    if (activeRequest.RequestId == completedRequest.RequestId)
                    {
                        activeRequestsToRemove.Add(activeRequest);
                    }
                }
            }

            foreach (var activeRequest in activeRequestsToRemove)
            {
                usersActiveRequestEntries.Remove(activeRequest);
            }
        }

		#region Create SocialHelpRequestEntry
        /// <summary>
        /// Returns an empty list, never null, when the data is null or has no requests key. Each
        /// element of the requests list is cast to a dictionary, and entries that fail validation
        /// are skipped.
        /// </summary>
        public static List<SocialHelpRequestEntry> CreateRequestEntriesListFromData(IDictionary<string, object> data)
        {
            var requestEntries = new List<SocialHelpRequestEntry>();

            if ((data == null)
                || !Data.Has(data, RESPONSE_REQUESTS_KEY))
            {
                return requestEntries;
            }

            var requests = Data.Get<List<object>>(data, RESPONSE_REQUESTS_KEY);
            
            if (requests.Count > 0)
            {
                foreach (IDictionary<string, object> request in requests)
                {
                    SocialHelpRequestEntry requestEntry = CreateRequestEntry(request);

                    if (requestEntry != null)
                    {
                        requestEntries.Add(requestEntry);
                    }
                }
            }

            return requestEntries;
        }

        /// <summary>
        /// The requests value is a dictionary whose values are lists. Its outer keys are ignored,
        /// and entries are regrouped by their own createdBy. For example, two valid entries from
        /// user A and one from B give {A: [2 entries], B: [1 entry]}. The result is null when the
        /// data lacks the key, or when nothing valid was found and there are no competition
        /// entries.
        /// </summary>
        public static Dictionary<string, List<SocialHelpRequestEntry>> CreateRequestEntriesMapFromData(IDictionary<string, object> data)
        {
            if ((data == null)
                || !Data.Has(data, RESPONSE_REQUESTS_KEY))
            {
                return null;
            }
            Dictionary<string, List<SocialHelpRequestEntry>> requestMap = null;

            var requests = Data.Get<Dictionary<string, object>>(data, RESPONSE_REQUESTS_KEY);
            
            if (requests.Count > 0)
            {
                foreach (KeyValuePair<string, object> kvp in requests)
                {
                    List<object> requestArray = kvp.Value as List<object>;
                    foreach (var obj in requestArray)
                    {
                        SocialHelpRequestEntry requestEntry = CreateRequestEntry(obj as IDictionary<string, object>);

						if (requestEntry != null)
						{
							if (requestMap == null)
							{
								requestMap = new Dictionary<string, List<SocialHelpRequestEntry>>();
							}

							if (!requestMap.ContainsKey(requestEntry.UserId))
							{
								requestMap.Add(requestEntry.UserId, new List<SocialHelpRequestEntry>());
							}

							requestMap[requestEntry.UserId].Add(requestEntry);
						}
                    }
                }
            }

            // Competition entries are merged in after the server entries, under their own UserId.
            // This runs only when the response contained the requests key.
            List<SocialHelpRequestEntry> competitionEntries = CompetitionDataManager.Instance.CompetitionRequestEntries();
            foreach(var entry in competitionEntries)
            {
                if (requestMap == null)
                {
                    requestMap = new Dictionary<string, List<SocialHelpRequestEntry>>();
                }

                if (requestMap.ContainsKey(entry.UserId))
                {
                    requestMap[entry.UserId].Add(entry);
                }
                else
                {
                    requestMap[entry.UserId] = new List<SocialHelpRequestEntry>{entry};
                }
            }

            return requestMap;
        }

		/// <summary>
		/// Returns null unless every required field is present: createdBy, id, type and the data
		/// map must be non-empty, and createdAt, playerLevel, goodCount, xpReward and coinReward
		/// must be nonzero or positive. For example, data with goodCount 0 gives null even if
		/// everything else is valid.
		/// </summary>
		public static SocialHelpRequestEntry CreateRequestEntry(IDictionary<string, object> requestData)
		{
            if (requestData == null)
            {
                return null;
            }
			string userId = Data.Opt<string>(requestData, RESPONSE_CREATED_BY_KEY, null);

			if (string.IsNullOrEmpty(userId))
			{
				return null;
			}

			string requestId = Data.Opt<string>(requestData, RESPONSE_REQUEST_ID_KEY, null);

			if (string.IsNullOrEmpty(requestId))
			{
				return null;
			}

			string type = Data.Opt<string>(requestData, REQUEST_RESPONSE_DATA_TYPE, null);

			if (string.IsNullOrEmpty(type))
			{
				return null;
			}

			// A missing timestamp defaults to 0 and is rejected the same way as an explicit 0.
			long creationTimestamp = Data.Opt<long>(requestData, RESPONSE_CREATED_AT_KEY, 0);

			if (creationTimestamp == 0)
			{
				return null;
			}

			// Level, entries, good and rewards live in a nested data map, which mirrors the layout
			// BuildRequestData produces.
			IDictionary<string, object> requestDataMap = Data.Opt<IDictionary<string, object>>(requestData, REQUEST_RESPONSE_DATA_USER_DATA, null);

			if (requestDataMap == null)
			{
				return null;
			}

            int playerLevel = Data.Opt<int>(requestDataMap, REQUEST_RESPONSE_DATA_PLAYER_LEVEL, 0);

            if (playerLevel <= 0)
            {
                return null;
            }

			string majorEntry = Data.Opt<string>(requestDataMap, REQUEST_RESPONSE_DATA_MAJOR_ENTRY, null);

			if (string.IsNullOrEmpty(majorEntry))
			{
				return null;
			}

			string minorEntry = Data.Opt<string>(requestDataMap, REQUEST_RESPONSE_DATA_MINOR_ENTRY, null);

			if (string.IsNullOrEmpty(minorEntry))
			{
				return null;
			}

			string goodId = Data.Opt<string>(requestDataMap, REQUEST_RESPONSE_DATA_GOOD_ID, null);

			if (string.IsNullOrEmpty(goodId))
			{
				return null;
			}

			int goodCount = Data.Opt<int>(requestDataMap, REQUEST_RESPONSE_DATA_GOOD_COUNT, 0);

			if (goodCount <= 0)
			{
				return null;
			}

			int xpReward = Data.Opt<int>(requestDataMap, REQUEST_RESPONSE_DATA_XP_REWARD, 0);

			if (xpReward <= 0)
			{
				return null;
			}

			int coinReward = Data.Opt<int>(requestDataMap, REQUEST_RESPONSE_DATA_COIN_REWARD, 0);

			if (coinReward <= 0)
			{
				return null;
			}

			// Optional. It is read from the outer request and stays null for requests nobody has
			// completed.
			string completedByUserId = Data.Opt<string>(requestData, RESPONSE_COMPLETED_BY_KEY, null);

			SocialHelpRequestEntry entry = new SocialHelpRequestEntry();
			entry.UserId = userId;
			entry.RequestId = requestId;
            entry.PlayerLevel = playerLevel;
			entry.Type = type;
			entry.CreationTimestamp = creationTimestamp;
			entry.MajorEntry = majorEntry;
			entry.MinorEntry = minorEntry;
			entry.GoodId = goodId;
			entry.GoodCount = goodCount;
			entry.XpReward = xpReward;
			entry.CoinReward = coinReward;
			entry.HelperUserId = completedByUserId;

			return entry;
		}
		#endregion

		#region Create A Request
		/// <summary>
		/// Builds the nested layout that CreateRequestEntry reads: type at the top, and everything
		/// else under data. createdBy, id and createdAt are not included, and CreateRequest reads
		/// them back from the response, since an entry without them is rejected.
		/// </summary>
		public static Dictionary<string, object> BuildRequestData(int userLevel, string type, string majorEntry, string minorEntry, string goodId, int goodCount, int xpReward, int coinReward)
        {
			Dictionary<string, object> requestDataMap = new Dictionary<string, object>()
			{
				{ REQUEST_RESPONSE_DATA_PLAYER_LEVEL, userLevel },
				{ REQUEST_RESPONSE_DATA_MAJOR_ENTRY, majorEntry },
				{ REQUEST_RESPONSE_DATA_MINOR_ENTRY, minorEntry },
				{ REQUEST_RESPONSE_DATA_GOOD_ID, goodId },
				{ REQUEST_RESPONSE_DATA_GOOD_COUNT, goodCount },
				{ REQUEST_RESPONSE_DATA_XP_REWARD, xpReward },
				{ REQUEST_RESPONSE_DATA_COIN_REWARD, coinReward }
			};

			Dictionary<string, object> requestData = new Dictionary<string, object>()
			{
				{ REQUEST_RESPONSE_DATA_TYPE, type },
				{ REQUEST_RESPONSE_DATA_USER_DATA, requestDataMap }
			};

            return requestData;
        }

        /// <summary>
        /// Helper method to create a new help request and send to server.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="majorEntry">Major entry.</param>
        /// <param name="minorEntry">Minor entry.</param>
        /// <param name="goodId">Good identifier.</param>
        /// <param name="goodCount">Good count.</param>
        /// <param name="xpReward">Xp reward.</param>
        /// <param name="coinReward">Coin reward.</param>
        public static void CreateRequest(string type, string majorEntry, string minorEntry, string goodId, int goodCount, int xpReward, int coinReward)
        {
			// The level is captured when the request is created, and other players' level filter
			// compares against this stored value.
			int playerLevel = PlayerModel.Instance.Level;
            Dictionary<string, object> requestDataMap = BuildRequestData(playerLevel, type, majorEntry, minorEntry, goodId, goodCount, xpReward, coinReward);
			
            CreateHelpRequestOp requestOp = new CreateHelpRequestOp(requestDataMap);
            requestOp.OperationSucceeded += (responseData) =>
            {
				var responseRequest = gs.data.Data.Opt<IDictionary<string, object>>(responseData, RESPONSE_REQUEST_KEY, null);
				// If the returned request fails validation, the create is reported as failed even
				// though the server op succeeded.
				var newActiveRequest = CreateRequestEntry(responseRequest);
				
                if (newActiveRequest != null)
                {
					// If a fetch of active requests is in flight, its result will later replace
					// this list, including the new entry.
					if (usersActiveRequestEntries == null)
					{
						usersActiveRequestEntries = new List<SocialHelpRequestEntry>();
					}
					usersActiveRequestEntries.Add(newActiveRequest);
                    // Tracks the new request under the category GetTrackingCategory picks from its
                    // type.
                    AnalyticsManager.TrackEvent(new SocialAskGiftTracking(GetTrackingCategory(newActiveRequest), 
                        newActiveRequest.GoodId, newActiveRequest.GoodCount, newActiveRequest.RequestId, 
                        "AM"));

                    if (RequestCreatedEvent != null)
                    {
                        RequestCreatedEvent();
                    }
                }
				else
				{
                	if (RequestCreateFailedEvent != null)
                	{
                	    RequestCreateFailedEvent();
                	}
				}
            };
            requestOp.OperationFailed += (errorData) =>
            {
                if (RequestCreateFailedEvent != null)
                {
                    RequestCreateFailedEvent();
                }
            };

            requestOp.StartTask();
        }
        #endregion

        #region Complete A Request
        /// <summary>
        /// Completes another user's request by id and leaves the local caches unchanged. Each
        /// failed attempt raises the failed event and schedules a new attempt.
        /// </summary>
        public static void CompleteRequest(string userId, string requestId)
        {
            var op = new CompleteHelpRequestOp(userId, requestId);
            op.OperationSucceeded += (responseData) =>
            {
                if (RequestCompletedEvent != null)
                {
                    RequestCompletedEvent();
                }
            };
            op.OperationFailed += (errorData) =>
            {
                // Needs the retry host that Init creates. Retries continue until an attempt
                // succeeds or Dispose stops the coroutines.
                requestActionRetryProxy.StartCoroutine(CompleteRequestRetryCoroutine(userId, requestId));

                if (RequestCompleteFailedEvent != null)
                {
                    RequestCompleteFailedEvent(userId, requestId);
                }
            };
            op.StartTask();
        }

        /// <summary>
        /// Waits the fixed retry delay, then calls CompleteRequest again with the same arguments.
        /// </summary>
        private static IEnumerator CompleteRequestRetryCoroutine(string userId, string requestId)
        {
            yield return new WaitForSeconds(REQUEST_ACTION_RETRY_DELAY_SECONDS);
            CompleteRequest(userId, requestId);
        }
		#endregion

		#region Delete A Request
		/// <summary>
		/// Marks the request as seen in ActionTracker and flags the cached entry right away, so
		/// lookups skip it. On success it removes the entry from the active list and, if help was
		/// acknowledged, also from the completed list, where it tracks a receive event.
		/// </summary>
		public static void DeleteRequest(string requestId, bool helpAcknowledged)
		{
            // This runs on every attempt, including retries, so the same path is tracked again
            // each time.
            string notificationSeenPath = ActionTracker.ConstructPath(requestId, "social-help-completed-request-seen");
            ActionTracker.Track(notificationSeenPath);

            if (usersActiveRequestEntries != null)
            {
                SocialHelpRequestEntry activeEntry = usersActiveRequestEntries.FirstOrDefault(x => x.RequestId == requestId);

                if (activeEntry != null)
                {
                    activeEntry.MarkedForDeletion = true;
                }
            }

			DeleteHelpRequestOp op = new DeleteHelpRequestOp(requestId);
			op.OperationSucceeded += (responseData) =>
			{
				if (RequestDeletedEvent != null)
				{
					RequestDeletedEvent();
				}

				if (usersActiveRequestEntries != null)
				{
					// The entry is looked up again because a fetch may have replaced the list
					// while the delete was in flight.
					SocialHelpRequestEntry activeEntry = usersActiveRequestEntries.FirstOrDefault(x => x.RequestId == requestId);

					if (activeEntry != null)
					{
						usersActiveRequestEntries.Remove(activeEntry);
					}
				}

				// Completed entries are dropped, and the receive is tracked, only when the caller
				// says the help was acknowledged.
				if (helpAcknowledged
					&& usersCompletedRequestEntries != null)
				{
					SocialHelpRequestEntry completedEntry = usersCompletedRequestEntries.FirstOrDefault(x => x.RequestId == requestId);

					if (completedEntry != null)
					{
						usersCompletedRequestEntries.Remove(completedEntry);

						AnalyticsManager.TrackEvent(new SocialReceiveGiftTracking(GetTrackingCategory(completedEntry), completedEntry.GoodId, completedEntry.GoodCount, completedEntry.RequestId, completedEntry.HelperUserId, "AM"));
					}
				}
			};
			op.OperationFailed += (errorData) =>
			{
                // The marked flag stays set while the retry waits. The retried call marks again in
                // case a refetch replaced the entry.
                requestActionRetryProxy.StartCoroutine(DeleteRequestRetryCoroutine(requestId, helpAcknowledged));

				if (RequestDeleteFailedEvent != null)
				{
					RequestDeleteFailedEvent(requestId);
				}
			};

			op.StartTask();
		}

        /// <summary>
        /// Waits the fixed retry delay, then calls DeleteRequest again with the same id and
        /// acknowledgement flag.
        /// </summary>
        private static IEnumerator DeleteRequestRetryCoroutine(string requestId, bool helpAcknowledged)
        {
            yield return new WaitForSeconds(REQUEST_ACTION_RETRY_DELAY_SECONDS);
            DeleteRequest(requestId, helpAcknowledged);
        }

		/// <summary>
		/// Note that minorEntry comes before majorEntry in this signature. It deletes the first
		/// matching pending entry, and because marked entries are skipped, repeating the call moves
		/// on to the next match.
		/// </summary>
		public static void DeleteRequest(string type, string minorEntry, string majorEntry, bool helpAcknowledged)
		{
			SocialHelpRequestEntry requestEntry = GetUsersPendingRequestEntry(type, majorEntry, minorEntry);

			if (requestEntry == null)
			{
				return;
			}

			DeleteRequest(requestEntry.RequestId, helpAcknowledged);
		}

		/// <summary>
		/// Subscribes one-shot handlers, then forces a fetch. If a fetch is already running, the
		/// handlers fire when it finishes. If help is disabled, they fire synchronously with an
		/// empty list.
		/// </summary>
		public static void DeleteAllUserRequests()
		{
			UsersActiveRequestsRetrievedEvent += DeleteAllUserRequestsInternal;
			UsersActiveRequestRetrievalFailedEvent += DeleteAllUserRequestsFailure;
			RetrieveUsersActiveRequests(true);
		}

		/// <summary>
		/// Unsubscribes itself first so later fetches do not delete again. It then sends a delete
		/// for each cached request and sets the cache to null, which makes the next
		/// RetrieveUsersActiveRequests refetch.
		/// </summary>
		private static void DeleteAllUserRequestsInternal(List<SocialHelpRequestEntry> requests)
		{
			UsersActiveRequestsRetrievedEvent -= DeleteAllUserRequestsInternal;

			if (usersActiveRequestEntries != null)
			{
				foreach (SocialHelpRequestEntry requestEntry in usersActiveRequestEntries)
				{
					DeleteRequest(requestEntry.RequestId, false);
				}
			}

			usersActiveRequestEntries = null;
		}

		/// <summary>
		/// Removes both one-shot handlers so a later successful fetch does not trigger deletion.
		/// </summary>
		private static void DeleteAllUserRequestsFailure()
		{
			UsersActiveRequestRetrievalFailedEvent -= DeleteAllUserRequestsFailure;
			UsersActiveRequestsRetrievedEvent -= DeleteAllUserRequestsInternal;

			UnityEngine.Debug.LogError("Failed to retrieve user's active help requests and delete them.");
		}
		#endregion

		#region Helpers
        /// <summary>
		/// Adds a help type to the state json, if not yet present, to signify that it can be helped for.
		/// </summary>
		/// <param name="helpType">Help type.</param>
		public static void UnlockHelpType(string helpType)
        {
			// Reads the stored list, falling back to an empty one, and writes it back only when
			// the type is new, so repeated calls are harmless.
			List<object> validHelpTypes = Data.GetOSD<List<object>>(KittyDataManager.State, VALID_HELP_TYPE_STATE_PATH, new List<object>());
			
			if (!validHelpTypes.Contains(helpType))
			{
				validHelpTypes.Add(helpType);
				Data.Set<List<object>>(KittyDataManager.State, VALID_HELP_TYPE_STATE_PATH, validHelpTypes);
			}
		}

        /// <summary>
        /// Checks whether the user has a request pending for the specified type and optionally matching entries.
        /// </summary>
        /// <returns><c>true</c>, if user has request pending, <c>false</c> otherwise.</returns>
        /// <param name="type">Type.</param>
        /// <param name="majorEntry">Major entry.</param>
        /// <param name="minorEntry">Minor entry.</param>
		public static bool UserHasRequestPending(string type, string majorEntry = "", string minorEntry = "")
        {
			// An empty or null major or minor entry acts as a wildcard, so only the type has to
			// match.
			return CheckRequestMatchesRequirements(usersActiveRequestEntries, type, majorEntry, minorEntry);
        }

		/// <summary>
		/// Checks whether the user has a request completed for the specified type and optionally matching entries.
		/// </summary>
		/// <returns><c>true</c>, if user has request completed, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		/// <param name="majorEntry">Major entry.</param>
		/// <param name="minorEntry">Minor entry.</param>
		public static bool UserHasRequestCompleted(string type, string majorEntry = "", string minorEntry = "")
		{
			return CheckRequestMatchesRequirements(usersCompletedRequestEntries, type, majorEntry, minorEntry);
		}

		/// <summary>
		/// Checks whether the designated list contains entries that match the requirements.
		/// </summary>
		/// <returns><c>true</c> if x request matches requirements the specified listToCheck type majorEntry minorEntry; otherwise, <c>false</c>.</returns>
		/// <param name="listToCheck">List to check.</param>
		/// <param name="type">Type.</param>
		/// <param name="majorEntry">Major entry.</param>
		/// <param name="minorEntry">Minor entry.</param>
		public static bool CheckRequestMatchesRequirements(List<SocialHelpRequestEntry> listToCheck, string type, string majorEntry = "", string minorEntry = "")
		{
			return (GetRequestEntryMatchingRequirements(listToCheck, type, majorEntry, minorEntry) != null);
		}

		/// <summary>
		/// Returns a specific entry that matches one the user has pending with the specified criteria.
		/// </summary>
		/// <returns>The users pending request entry.</returns>
		/// <param name="type">Type.</param>
		/// <param name="majorEntry">Major entry.</param>
		/// <param name="minorEntry">Minor entry.</param>
		public static SocialHelpRequestEntry GetUsersPendingRequestEntry(string type, string majorEntry = "", string minorEntry = "")
		{
			return GetRequestEntryMatchingRequirements(usersActiveRequestEntries, type, majorEntry, minorEntry);
		}

		public static IEnumerable<SocialHelpRequestEntry> GetUsersPendingRequestEntriesByType(string type)
		{
			return GetRequestEntriesMatchingRequirements(usersActiveRequestEntries, type);
		}

		/// <summary>
		/// Returns a specific entry that matches one the user has completed with the specified criteria.
		/// </summary>
		/// <returns>The users completed request entry.</returns>
		/// <param name="type">Type.</param>
		/// <param name="majorEntry">Major entry.</param>
		/// <param name="minorEntry">Minor entry.</param>
		public static SocialHelpRequestEntry GetUsersCompletedRequestEntry(string type, string majorEntry = "", string minorEntry = "")
		{
			return GetRequestEntryMatchingRequirements(usersCompletedRequestEntries, type, majorEntry, minorEntry);
		}

		/// <summary>
		/// Returns a specific entry that matches the requirements pased
		/// </summary>
		/// <returns>The request entry matching requirements.</returns>
		/// <param name="listToCheck">List to check.</param>
		/// <param name="type">Type.</param>
		/// <param name="majorEntry">Major entry.</param>
		/// <param name="minorEntry">Minor entry.</param>
		public static SocialHelpRequestEntry GetRequestEntryMatchingRequirements(List<SocialHelpRequestEntry> listToCheck, string type, string majorEntry = "", string minorEntry = "")
		{
			return GetRequestEntriesMatchingRequirements(listToCheck, type, majorEntry, minorEntry).FirstOrDefault();
		}

		/// <summary>
		/// Lazy iterator over the live list: matching happens as the caller enumerates, and
		/// changing the list during that enumeration throws. A null list yields nothing. For
		/// example, type "comp" with majorEntry "x" yields every unmarked comp entry whose
		/// MajorEntry is "x", whatever its MinorEntry.
		/// </summary>
		public static IEnumerable<SocialHelpRequestEntry> GetRequestEntriesMatchingRequirements(List<SocialHelpRequestEntry> listToCheck, string type, string majorEntry = "", string minorEntry = "")
		{
			if (listToCheck == null)
			{
				yield break;
			}

			foreach (SocialHelpRequestEntry entry in listToCheck)
			{
				if (entry.Type == type
					&& (string.IsNullOrEmpty(majorEntry) || entry.MajorEntry == majorEntry)
					&& (string.IsNullOrEmpty(minorEntry) || entry.MinorEntry == minorEntry)
                    && !entry.MarkedForDeletion)
				{
					yield return entry;
				}
			}
		}

		/// <summary>
		/// Convenience method to retrieve a def for a help type.
		/// </summary>
		/// <returns>The social help def.</returns>
		/// <param name="helpType">Help type.</param>
		public static SocialHelpDef GetSocialHelpDef(string helpType)
		{
			// Returns null for an unknown type. A null helpType makes ContainsKey throw.
			if (!helpingDefs.ContainsKey(helpType))
			{
				return null;
			}
			
			return helpingDefs[helpType];
		}

		/// <summary>
		/// Determines whether the endpoint (building) is available to help.
		/// </summary>
		/// <returns><c>true</c> if this instance can help the specified helpType; otherwise, <c>false</c>.</returns>
		/// <param name="helpType">Help type.</param>
		public static bool CanHelp(string helpType)
		{
			// Only the two order types can be helped, and only while their building exists and is
			// Idling. Comp and unknown types fall through to false.
			switch(helpType)
			{
				case HELP_TYPE_UNTIMED_ORDER:
					BaseBuilding building = BuildingManager.GetBuildingOfType(typeof(TrainStationBuilding));

					if (building != null)
					{
						return building.Model.BuildingState == Kitty.DataModel.Buildings.BaseBuildingModel.BuildingStates.Idling;
					}
					break;
				case HELP_TYPE_TIMED_ORDER:
					BaseBuilding timedOrdersBuilding = BuildingManager.GetBuildingOfType(typeof(TimedOrdersBuilding));

					if (timedOrdersBuilding != null)
					{
						return timedOrdersBuilding.Model.BuildingState == Kitty.DataModel.Buildings.BaseBuildingModel.BuildingStates.Idling;
					}
					break;
			}

			return false;
    	}

        /// <summary>
        /// Returns a tracking category to signify where the request came from.
        /// </summary>
        /// <returns>The tracking category.</returns>
        /// <param name="entry">Entry.</param>
        public static string GetTrackingCategory(SocialHelpRequestEntry entry)
        {
            // Comp and any other type fall through to "unknown".
            if (entry.Type == HELP_TYPE_UNTIMED_ORDER)
            {
                return "trainstation";
            }
            else if (entry.Type == HELP_TYPE_TIMED_ORDER)
            {
                return "timedorderbuilding";
            }

            return "unknown";
        }
		#endregion
	}
}
