/*
 * Wraps the shared gs quest manager with a static layer that loads quest definitions from config,
 * links epic quests into a doubly linked chain and keeps per-state lookups of quest ids. LoadDefs
 * must run first. Begin then seeds the state caches, runs an initial check pass and hooks a
 * late-update handler that reruns quest checks and hands queued command chains to the world state.
 * State changes reported by the quest manager flow through OnQuestStateChangedInternal, which
 * updates the caches, records analytics and queues the commands configured for the new phase. A
 * separate fast-forward path completes epic quests and their sub quests one after another through
 * callbacks, running their commands itself while automatic command queuing is switched off.
 */
using Core;
using gs;
using gs.data;
using gs.quest;
using Kitty.Analytics;
using Kitty.Command;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Events;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.Buildings;
using Kitty.Tracking;
using Kitty.UI.Toaster;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Managers
{
/// <summary>
/// Holds all state in static fields, so one quest session exists at a time. End clears the
/// per-session queues, and Dispose also drops the definitions and the command asset.
/// </summary>
public static class KittyQuestManager
{
	// quest state indices
	// 0 == LOCKED
	// 1 == AVAILABLE
	// 2 == IN_PROGRESS
	// 3 == ABLE_TO_COMPLETE
	// 4 == COMPLETED
	// 5 == REWARDS_GRANTED
	// 6 == EXPIRED
	public static readonly string[] PHASE_KEYS = new string[] { "locked", "available", "inprogress", "abletocomplete", "completed", "rewardsgranted", "expired" };
	/// <summary>
	/// Reverse of PHASE_KEYS, mapping phase name to state index. Both must keep the same order,
	/// because AddToPendingCommandChain picks a phase name by index and OnCommandChainComplete
	/// turns it back into an index.
	/// </summary>
	public static Dictionary<string, int> PHASE_INDEX_MAP = new Dictionary<string, int>() { { "locked", 0 }, { "available", 1 }, { "inprogress", 2 }, { "abletocomplete", 3 }, { "completed", 4 }, { "rewardsgranted", 5 }, { "expired", 6 } };

	// map to allow transitions to other valid state indices from certain state indices
	private static Dictionary<int, List<int>> allowableBackwardStateTransitions = new Dictionary<int, List<int>>() {
		{ PHASE_INDEX_MAP["abletocomplete"], new List<int>() { PHASE_INDEX_MAP["inprogress"] } }
	};

	/// <summary>
	/// States counted as current by GetCurrentQuests: available, in progress and able to complete,
	/// but not completed.
	/// </summary>
	private static readonly int[] CURRENT_QUEST_STATES = { PHASE_INDEX_MAP["available"], PHASE_INDEX_MAP["inprogress"], PHASE_INDEX_MAP["abletocomplete"] };
	/// <summary>
	/// States whose commands AddReplays re-queues. Unlike CURRENT_QUEST_STATES it includes
	/// completed (4), so completed-phase commands flagged for replay run again.
	/// </summary>
	private static readonly int[] REPLAYABLE_QUEST_STATES = { PHASE_INDEX_MAP["available"], PHASE_INDEX_MAP["inprogress"], PHASE_INDEX_MAP["abletocomplete"], PHASE_INDEX_MAP["completed"] };

	public const string COMMAND_PHASE_IN_PROGRESS = "inprogress";
	public const string QUEST_DATA_ASSET_KEY = "quest-data";
	public const string START_TIMESTAMP_KEY = "start_ts";
	public const string ACTIVATED_KEY = "activated";
	public const string ENTRY_VISIBILITY_OVERRIDE_KEY = "entry_visibility_override";
	public const string PROGRESS_KEY = "progress";
	public const string REPLAY_COMMAND_KEY = "replay";

	/// <summary>
	/// State value that Begin finds in stored quest data and rewrites to locked before any check
	/// runs. IsQuestLocked also treats it as locked, since it tests for values at or below zero.
	/// </summary>
	public const int QUEST_STATE_UNPROCESSABLE = -1;

	/// <summary>
	/// Key under which each pending entry keeps the chain data that is finally handed to the world
	/// state's action queue.
	/// </summary>
	private const string COMMAND_CHAIN_DATA_KEY = "commandChainData";

	public const float RUN_CHECKS_DELAY = 0.5f;

	/// <summary>
	/// Raised with the quest manager as sender after a state is written by SetQuestState or handled
	/// by OnQuestStateChangedInternal.
	/// </summary>
	public static event EventHandler OnQuestStateChanged;
	public static event Action OnChecksRun;
	public static event Action OnBegin;

	private static gs.log.Logger logger = LoggerFactory.GetLogger("Kitty.Managers.KittyQuestManager");
	/// <summary>
	/// The shared quest manager cast to its concrete type. LoadDefs sets it, and nearly every
	/// method here reads or writes quest data through it.
	/// </summary>
	private static DefaultQuestManager questManager;
	/// <summary>
	/// Definitions by quest id, holding only epic and sub quests that carry no override type. Its
	/// keys limit which quests the state caches track and which state changes get handled.
	/// </summary>
	private static Dictionary<string, BaseQuestDef> questDefMap = new Dictionary<string, BaseQuestDef>();
	private static Dictionary<string, QuestBadgesDef> questBadgeDefMap = new Dictionary<string, QuestBadgesDef>();
	private static IDictionary<string, int> questStatesById;
	/// <summary>
	/// Together with questStatesById, a cache that Begin builds: one maps id to state, the other
	/// maps state to ids. Each id should sit in exactly one list, so every state change removes it
	/// from the old list and adds it to the new one. While these are null, lookups fall back to the
	/// quest manager.
	/// </summary>
	private static IDictionary<int, IList<string>> questIdsByState;

	/// <summary>
	/// Command chains waiting for a world state to run them. QueuePendingCommandChainActions
	/// flushes and clears them.
	/// </summary>
	private static List<PropertyContainer> pendingCommandChains = new List<PropertyContainer>();
	/// <summary>
	/// Keys of the form questId.stateIndex; for example, a quest q entering state 2 gives "q.2". A
	/// quest and state pair is queued at most once until End clears this set.
	/// </summary>
	private static HashSet<string> uniqueQueuedCommandChains = new HashSet<string>();
	/// <summary>
	/// Quests whose state changed this session. AddReplays skips them because the live change
	/// already queued their commands.
	/// </summary>
	private static HashSet<string> updatedQuests = new HashSet<string>();

	/// <summary>
	/// False while a fast-forward runs its own commands. Pending chains then accumulate instead of
	/// being queued.
	/// </summary>
	private static bool runCommandChains = true;
	/// <summary>
	/// Lets AddReplays run only once until Dispose sets it back to true.
	/// </summary>
	private static bool addReplays = true;
	/// <summary>
	/// runChecks requests a check pass on the next late update, runningChecks blocks a nested pass,
	/// and rerunChecks asks a running pass to loop again after a state change.
	/// </summary>
	private static bool runChecks = true;
	private static bool runningChecks = false;
	private static bool rerunChecks = false;
	/// <summary>
	/// Set when ReorderEpicQuestList moves any quest. After that, ForceCompleteEpicQuest skips its
	/// unlock-requirement check for every epic quest.
	/// </summary>
	private static bool epicQuestsReordered = false;
	/// <summary>
	/// Head of the epic chain. LoadDefs links it through Prev and Next, and the pruning and rebuild
	/// steps can move it.
	/// </summary>
	private static EpicQuestDef epicQuestChainRoot = null;
	/// <summary>
	/// Created lazily by GetActiveEpicQuestModel. End disposes and clears it, and so does a
	/// fast-forward before it starts.
	/// </summary>
	private static ActiveEpicQuestModel activeEpicQuestModel = null;
	/// <summary>
	/// Asset holding the command data for each quest and phase. LoadDefs loads it synchronously and
	/// Dispose disposes it.
	/// </summary>
	private static QuestDataScriptableObject questDataSO;

	/// <summary>
	/// Reads the quest config into definitions and links epic quests by their first unlock
	/// requirement. It then cleans up the chain in a fixed order: overridden quests are pruned and
	/// force-completed, stray quests before the in-progress one are reordered, completed quests are
	/// unlinked, and the root is moved past pruned nodes. Badge defs and the command asset load
	/// afterwards.
	/// </summary>
	public static void LoadDefs()
	{
		// Must be set before the pruning steps below, which read and write quest state through it.
		questManager = (DefaultQuestManager)GS.Api.QuestManager;
		questDefMap.Clear();
		List<EpicQuestDef> epicQuestList = new List<EpicQuestDef>();
		IDictionary<string, object> questConf = Data.Get<IDictionary<string, object>>(KittyDataManager.Config, "__gs.quests");
		foreach (string questId in questConf.Keys)
		{
			IDictionary<string, object> questData = Data.Opt<IDictionary<string, object>>(questConf, questId, null);
			if (questData == null)
			{
				logger.Error("Quest with key '{0}' is malformed!", questId);
				continue;
			}
			// Quests with an override type are left out entirely, so they get no definition and no
			// tracked state.
			if (!string.IsNullOrEmpty(Data.Opt<string>(questData, "overridequesttype", null)))
				continue;
			BaseQuestDef questDef;
			string questModelType = Data.Opt<string>(questData, "questmodeltype", null);
			if (questModelType == "epic")
			{
				questDef = new EpicQuestDef(questId);
				epicQuestList.Add(questDef as EpicQuestDef);
			}
			else if (questModelType == "sub")
			{
				questDef = new SubQuestDef(questId);
			}
			else
			{
				logger.Error("Quest with key '{0}' has unsupported quest model type '{1}'!", questId, questModelType);
				continue;
			}
			questDefMap.Add(questId, questDef);
		}
		foreach (EpicQuestDef epicQuestDef in epicQuestList)
		{
			// An epic with no required quests is the head of the chain. If several have none, the
			// one iterated last becomes the root.
			List<string> questRequirements = epicQuestDef.UnlockRequirement.RequirementQuestIds;
			if (questRequirements == null || questRequirements.Count == 0)
			{
				// this is the start of the chain
				epicQuestChainRoot = epicQuestDef;
				continue;
			}
			// Only the first required quest is used as the predecessor; any extra ones are just
			// logged.
			string questReqId = questRequirements[0];
			if (questRequirements.Count > 1)
			{
				logger.Error("EpicQuestDef with id '{0}' has more than one unlock quest requirement!", epicQuestDef.Id);
			}
			EpicQuestDef unlockReqDef = GetQuestDef<EpicQuestDef>(questReqId);
			if (unlockReqDef == null)
			{
				logger.Error("EpicQuestDef with id '{0}' has quest unlock requirement with invalid quest id '{1}'!", epicQuestDef.Id, questReqId);
				continue;
			}
			// Links both ways. If two epics name the same predecessor, the later one overwrites
			// its Next.
			epicQuestDef.Prev = unlockReqDef;
			unlockReqDef.Next = epicQuestDef;
		}
		epicQuestList.Clear();
		epicQuestList = null;
		// IsQuestCompleted reads the quest manager directly during these steps, because the state
		// caches are not built until Begin.
		PruneOverriddenQuests(epicQuestChainRoot);
		ReorderEpicQuestList();
		PruneCompletedEpicQuests(epicQuestChainRoot);
		// Pruned nodes keep their own Next pointer, so walking from the old root still reaches the
		// rest of the chain. Example: in A->B->C with A completed, pruning leaves B.Prev null and
		// C.Prev as B, so the root becomes B.
		RebuildEpicQuestRoot(epicQuestChainRoot);

		// load quest badge def data
		questBadgeDefMap.Clear();
		{
			Dictionary<string, object> badgesConfig = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "questbadges");
			foreach (KeyValuePair<string, object> keyValue in badgesConfig)
			{
				questBadgeDefMap.Add(keyValue.Key, new QuestBadgesDef(keyValue.Key));
			}
		}

		// load the quest scriptable object
		{
			// Loaded synchronously. On failure only an error is logged.
			var questDataSoAssetHandle = Core.AssetManager.AssetManager.Instance.LoadAssetSync(QUEST_DATA_ASSET_KEY);
			if (questDataSoAssetHandle.Success)
			{
				questDataSO = Core.AssetManager.AssetManager.Instance.Get<QuestDataScriptableObject>(QUEST_DATA_ASSET_KEY);
				if (questDataSO == null)
				{
					logger.Error("Unable to locate blocking asset {0}", QUEST_DATA_ASSET_KEY);
				}
			}
			else
			{
				logger.Error(questDataSoAssetHandle.AssetLoadError.Message);
			}
		}
	}

	/// <summary>
	/// Epic quests ahead of the in-progress epic quest that are still locked or available
	/// are moved to follow it when they are forced; all others are completed without
	/// granting rewards.
	/// </summary>
	private static void ReorderEpicQuestList()
	{
		if(epicQuestChainRoot == null)
		{
			return;
		}

		// Nothing is reordered unless some epic is in progress or able to complete.
		EpicQuestDef currentQuest = FindInProgressEpicQuestDef(epicQuestChainRoot);
		if(currentQuest == null)
		{
			return;
		}

		List<EpicQuestDef> unlockedQuests = null;
		// Collects, in chain order, every locked or available epic that lies before the current
		// one.
		GetEpicQuestsForReorder(epicQuestChainRoot, currentQuest, ref unlockedQuests);
		if(unlockedQuests == null)
		{
			return;
		}

		EpicQuestDef prevQuest = null;
		for(int i = 0; i < unlockedQuests.Count; i++)
		{
			EpicQuestDef epicQuestDef = unlockedQuests[i];
			// Quests that are not forced are completed without commands or rewards.
			if (!epicQuestDef.ForceExecute)
			{
				ForceCompleteEpicQuestBypass(epicQuestDef);
				continue;
			}

			// The first moved quest goes right after the current one, and each later one goes
			// after the previously moved quest, so their relative order is kept. Example: current
			// C with forced A and B ahead of it gives C, A, B.
			if (prevQuest == null)
			{
				currentQuest.InsertNodeAfter(epicQuestDef);
			}
			else
			{
				prevQuest.InsertNodeAfter(epicQuestDef);
			}
			epicQuestsReordered = true;
			prevQuest = epicQuestDef;
		}
	}

	/// <summary>
	/// Walks from root along Next until it reaches the current quest or the end, appending locked
	/// or available nodes. The list is created only on the first match, so it stays null when
	/// nothing matches.
	/// </summary>
	private static void GetEpicQuestsForReorder(EpicQuestDef root, EpicQuestDef currentActiveQuestDef, ref List<EpicQuestDef> questsForReorder)
	{
		if(root == null || root == currentActiveQuestDef)
		{
			return;
		}
		if(IsQuestLocked(root.Id) || IsQuestAvailable(root.Id))
		{
			if (questsForReorder == null)
			{
				questsForReorder = new List<EpicQuestDef>();
			}
			questsForReorder.Add(root);
		}
		GetEpicQuestsForReorder(root.Next, currentActiveQuestDef, ref questsForReorder);
	}

	/// <summary>
	/// Unlinks every epic whose state is rewards granted or later by joining its neighbours. The
	/// removed node keeps its Next, which the recursion follows. epicQuestChainRoot is left for
	/// RebuildEpicQuestRoot to fix.
	/// </summary>
	private static void PruneCompletedEpicQuests(EpicQuestDef root)
	{
		if(root == null)
		{
			return;
		}

		if (IsQuestCompleted(root.Id))
		{
			// fix pointers in linked list
			if(root.Prev != null)
			{
				root.Prev.Next = root.Next;
			}
			if(root.Next != null)
			{
				root.Next.Prev = root.Prev;
			}
		}

		PruneCompletedEpicQuests(root.Next);
	}

	/// <summary>
	/// Unlinks each epic whose QuestCompleteOverrideId names a completed quest and then
	/// force-completes it, walking the whole chain through Next.
	/// </summary>
	private static void PruneOverriddenQuests(EpicQuestDef node)
	{
		if (node == null)
		{
			return;
		}

		if (!String.IsNullOrEmpty(node.QuestCompleteOverrideId)
			&& KittyQuestManager.IsQuestCompleted(node.QuestCompleteOverrideId))
		{
			// make sure the linked list is valid prior to completing quests
			// that mess with the tree (eg. reordering)
			if (node.Prev != null)
			{
				node.Prev.Next = node.Next;
			}
			if (node.Next != null)
			{
				node.Next.Prev = node.Prev;
			}

			// force complete override quests
			KittyQuestManager.ForceCompleteQuest(node.Id);
		}

		PruneOverriddenQuests(node.Next);
	}

	/// <summary>
	/// Moves epicQuestChainRoot to the Prev of the first node, from root onward, that has a Prev.
	/// If no node has one, the root stays as it was.
	/// </summary>
	private static void RebuildEpicQuestRoot(EpicQuestDef root)
	{
		if(root == null)
		{
			return;
		}

		if(root.Prev != null)
		{
			epicQuestChainRoot = root.Prev;
			return;
		}

		RebuildEpicQuestRoot(root.Next);
	}

	/// <summary>
	/// Logs each epic id from root to the end of the chain.
	/// </summary>
	public static void PrintEpicQuestChain(EpicQuestDef root)
	{
		if(root != null)
		{
			Debug.LogFormat("<color=orange>EpicQuestDef '{0}'</color>", root.Id);
			PrintEpicQuestChain(root.Next);
		}
	}

	/// <summary>
	/// Mark quest complete and subcomponents complete but skip all logic around
	/// reward GIVING and tracking. Basically just update the state correctly without
	/// firing commands or doing anything but updating state information around the
	/// quest's completion
	/// </summary>
	/// <param name="epicQuestDef"></param>
	private static void ForceCompleteEpicQuestBypass(EpicQuestDef epicQuestDef)
	{
		if (IsQuestCompleted(epicQuestDef.Id))
			return;

		// Mark quest complete and subcomponents complete but skip all logic around
		// reward GIVING and tracking
		var subListSize = epicQuestDef.SubQuestChainList.Count;
		// Builds a model from each sub quest chain definition only to walk it from Root through
		// Next. Chains without a root are skipped.
		for (int i = 0; i < subListSize; i++)
		{
			var definition = epicQuestDef.SubQuestChainList[i];
			SubQuestChainModel chainModel = new SubQuestChainModel(definition);
			if (chainModel.Root == null)
				continue;
			ForceCompleteSubQuestBypass(chainModel.Root);
		}
		// The epic itself is completed after all of its sub quests.
		ForceCompleteQuest(epicQuestDef.Id);
	}

	/// <summary>
	/// Force-completes each sub quest from root to the end of the chain, skipping any that are
	/// already completed.
	/// </summary>
	private static void ForceCompleteSubQuestBypass(SubQuestModel root)
	{
		if (root == null)
			return;

		if (!IsQuestCompleted(root.Def.Id))
		{
			ForceCompleteQuest(root.Def.Id);
		}

		ForceCompleteSubQuestBypass(root.Next);
	}

	/// <summary>
	/// Tries the quest manager's manual completion first. If that does not complete the quest, its
	/// tracking keys are reset and its state is written straight to rewards granted, skipping the
	/// completed phase; then the manager is marked dirty and updated. Quests already at rewards
	/// granted or later are not touched.
	/// </summary>
	private static void ForceCompleteQuest(string questId)
	{
		var isComplete = questManager.CompleteManualQuest(questId);
		if (!isComplete)
		{
			IDictionary<string, object> questData = questManager.GetQuestState(questId);
			if (questData != null)
			{
				if(KittyQuestManager.GetQuestState(questId) < KittyQuestManager.PHASE_INDEX_MAP["rewardsgranted"])
				{
					KittyQuestManager.CleanupQuestTracking(questId);
					KittyQuestManager.SetQuestState(questId, questData, PHASE_INDEX_MAP["rewardsgranted"]);
					questManager.IsDirty = true;
					questManager.Update();
				}
			}
		}
	}

	/// <summary>
	/// Returns the first epic, from root along Next, whose state is below rewards granted, so a
	/// quest in state completed (4) still counts as active. Returns null when all are done or there
	/// is no chain. Starting from the chain root also prunes overridden quests first.
	/// </summary>
	public static EpicQuestDef FindActiveEpicQuestDef(EpicQuestDef root = null)
	{
		if (root == null)
		{
			root = KittyQuestManager.EpicQuestChainRoot;
		}
		if(root != null && root == KittyQuestManager.EpicQuestChainRoot)
		{
			PruneOverriddenQuests(root);
		}
		if (root == null)
		{
			logger.Warn("FindActiveEpicQuestDef could not find an active epic quest.");
			return null;
		}

		if (IsQuestCompleted(root.Id))
		{
			if (root.Next == null)
			{
				return null;
			}
			return FindActiveEpicQuestDef(root.Next);
		}
		return root;
	}

	/// <summary>
	/// Returns the first epic from root whose state is in progress or able to complete, or null if
	/// there is none.
	/// </summary>
	public static EpicQuestDef FindInProgressEpicQuestDef(EpicQuestDef root)
	{
		if(root == null)
		{
			return null;
		}

		if(KittyQuestManager.IsQuestInProgress(root.Id) || KittyQuestManager.IsQuestAbleToComplete(root.Id))
		{
			return root;
		}
		
		return FindInProgressEpicQuestDef(root.Next);
	}

	/// <summary>
	/// Follows Next to the final node. Returns null only for a null root.
	/// </summary>
	public static EpicQuestDef FindLastEpicQuestDef(EpicQuestDef root)
	{
		if(root == null)
		{
			return null;
		}

		EpicQuestDef questDef = root;
		while(questDef != null)
		{
			if(questDef.Next == null)
			{
				return questDef;
			}
			questDef = questDef.Next;
		}

		return null;
	}

	/// <summary>
	/// Built once from the active epic and reused until End or a fast-forward disposes it.
	/// </summary>
	public static ActiveEpicQuestModel GetActiveEpicQuestModel()
	{
		if (activeEpicQuestModel == null)
		{
			activeEpicQuestModel = new ActiveEpicQuestModel(FindActiveEpicQuestDef(epicQuestChainRoot));
		}
		return activeEpicQuestModel;
	}

	public static EpicQuestDef EpicQuestChainRoot
	{
		get
		{
			return epicQuestChainRoot;
		}
	}

	/// <summary>
	/// Needs LoadDefs to have run first. Seeds the state caches from stored quest data, counting
	/// quests without data as locked. It then runs one check pass at once and requests another for
	/// the first late update.
	/// </summary>
	public static void Begin()
	{
		questManager.OnQuestStateChanged += OnQuestStateChangedInternal;
		questStatesById = questDefMap.Keys.ToDictionary(id => id, id => {
			IDictionary<string, object> questData = questManager.GetQuestState(id);
			return questData == null ? 0 : Data.Opt<int>(questData, "state", 0);
		});
		// Groups ids by state to build the reverse lookup, with one list for each state present.
		questIdsByState = questStatesById.GroupBy(
			kvp => kvp.Value,
			kvp => kvp.Key
		).ToDictionary(
			(group) => group.Key,
			(group) => group.ToList() as IList<string>
		);
		IList<string> disambiguatedQuests;
		// Quests stored with the unprocessable state are moved to the locked list, and both the
		// stored data and the id lookup are rewritten to locked.
		if (questIdsByState.TryGetValue(QUEST_STATE_UNPROCESSABLE, out disambiguatedQuests))
		{
			questIdsByState.Remove(QUEST_STATE_UNPROCESSABLE);
			IList<string> locked;
			if (!questIdsByState.TryGetValue(PHASE_INDEX_MAP["locked"], out locked))
			{
				locked = new List<string>();
				questIdsByState[PHASE_INDEX_MAP["locked"]] = locked;
			}
			foreach (string id in disambiguatedQuests)
			{
				locked.Add(id);
				IDictionary<string, object> questData = questManager.GetQuestState(id);
				Data.Set(questData, "state", PHASE_INDEX_MAP["locked"]);
				questStatesById[id] = PHASE_INDEX_MAP["locked"];
			}
		}
		// RunChecks only sets the flag for the late-update pass; RunChecksInternal runs a pass
		// immediately.
		RunChecks();
		RunChecksInternal();

		ActiveEpicQuestModel activeEpicQuest = GetActiveEpicQuestModel();
		// When the active epic changes, the whitelist is rebuilt for the new epic and another
		// check pass is requested.
		activeEpicQuest.OnUpdate += (ActiveEpicQuestModel model, ActiveEpicQuestModel.OnUpdateEventArgs e) =>
		{
			if (e.ActiveEpicQuestChanged)
			{
				WhitelistEpicQuestProcessing(activeEpicQuest.EpicQuestModel);
				RunChecks();
			}
		};
		// The initial whitelist covers the epic that is active at start.
		WhitelistEpicQuestProcessing(activeEpicQuest.EpicQuestModel);

		// last thing LateUpdateEvent, run commands
		MonoBehaviourProxy.Instance.LateUpdateEvent += RunChecksAndQueueCommands;

		if (OnBegin != null)
		{
			OnBegin();
		}
	}

	/// <summary>
	/// Restricts the quest manager to the active epic's ids, the next epic and its quests, and the
	/// achievement whitelist. They are stored as the quests' state dictionaries rather than as ids.
	/// </summary>
	private static void WhitelistEpicQuestProcessing(EpicQuestModel epicQuest)
	{
		if(epicQuest == null)
		{
			return;
		}

		List<string> questIds = GetEpicQuestWhitelist(epicQuest);

		questIds.AddRange(AchievementsManager.GetWhitelist());

		questManager.WhitelistedQuests = new HashSet<object>(questIds.Select(id => {
			return (IDictionary<string, object>)questManager.GetQuestState(id);
		}));
	}

	/// <summary>
	/// Looks up the quest's data first. A missing quest only logs an error.
	/// </summary>
	public static void SetQuestState(string questId, int questState)
	{
		IDictionary<string, object> questData = questManager.GetQuestState(questId);
		SetQuestState(questId, questData, questState);
	}

	/// <summary>
	/// Sets the state of a quest, keeps the state lookups in sync and logs
	/// state changes that are not allowed.
	/// </summary>
	/// <param name="questId"></param>
	/// <param name="questData"></param>
	/// <param name="questState"></param>
	private static void SetQuestState(string questId, object questData, int questState)
	{
		if (questData == null)
		{
			logger.Error("Setting state on invalid quest data.");
			return;
		}
		int previousQuestState = GetQuestState(questId);
		IList<string> ids;
		// Removes the id from its old state list before the new state is written.
		if (questIdsByState != null && questIdsByState.TryGetValue(previousQuestState, out ids))
		{
			ids.Remove(questId);
		}
		// An invalid transition is logged, but the state is still written.
		if (!IsStateTransitionValid(previousQuestState, questState))
		{
			logger.Error("Invalid quest state change {0}, previous state: {1}, new state: {2}", questId, previousQuestState, questState);
		}
		Data.Set(questData, "state", questState);
		if (questStatesById != null)
		{
			questStatesById[questId] = questState;
		}
		if (questIdsByState != null)
		{
			IList<string> states;
			// Creates the list for a state that has not been seen before.
			if (!questIdsByState.TryGetValue(questState, out states))
			{
				states = new List<string>();
				questIdsByState[questState] = states;
			}
			states.Add(questId);
		}
		if (OnQuestStateChanged != null)
		{
			OnQuestStateChanged(questManager, new QuestEventArgs(questId));
		}
	}

	/// <summary>
	/// Forward moves and staying in place are allowed. A backward move is allowed only when
	/// allowableBackwardStateTransitions lists it. Example: 3 to 2 is allowed, 4 to 2 is not.
	/// </summary>
	private static bool IsStateTransitionValid(int prevState, int newState)
	{
		if(newState >= prevState)
		{
			return true;
		}

		if(!allowableBackwardStateTransitions.ContainsKey(prevState))
		{
			return false;
		}

		return allowableBackwardStateTransitions[prevState].Contains(newState);
	}

	/// <summary>
	/// Collects the epic's own quest ids and, when there is a next epic, that epic's id and all of
	/// its ids as well.
	/// </summary>
	private static List<string> GetEpicQuestWhitelist(EpicQuestModel epicQuest)
	{
		List<string> questsAndSubquests = epicQuest.AllQuestIds.ToList();
		if(epicQuest.Def.Next != null)
		{
			EpicQuestModel nextModel = new EpicQuestModel(epicQuest.Def.Next);
			questsAndSubquests.Add(epicQuest.Def.Next.Id);
			questsAndSubquests.AddRange(nextModel.AllQuestIds);
		}

		return questsAndSubquests;
	}

	/// <summary>
	/// Unhooks both handlers and clears the queued chains, dedupe keys and updated-quest set.
	/// Definitions, caches and questManager are kept.
	/// </summary>
	public static void End()
	{
		if (questManager != null)
		{
			questManager.OnQuestStateChanged -= OnQuestStateChangedInternal;
		}
		MonoBehaviourProxy.Instance.LateUpdateEvent -= RunChecksAndQueueCommands;

		pendingCommandChains.Clear();
		uniqueQueuedCommandChains.Clear();
		updatedQuests.Clear();

		if (activeEpicQuestModel != null)
		{
			activeEpicQuestModel.Dispose();
			activeEpicQuestModel = null;
		}
	}

	/// <summary>
	/// Also drops the definitions and the quest manager and re-arms AddReplays, so LoadDefs must
	/// run again before Begin.
	/// </summary>
	public static void Dispose()
	{
		End();
		questDefMap.Clear();
		questManager = null;
		addReplays = true;
		if (questDataSO != null)
		{
			questDataSO.Dispose();
			questDataSO = null;
		}
	}

	/// <summary>
	/// Returns null when the id is unknown or its definition is of another type, for example asking
	/// for EpicQuestDef with a sub quest id.
	/// </summary>
	public static T GetQuestDef<T>(string questId) where T : BaseQuestDef
	{
		BaseQuestDef questDef;
		if (!questDefMap.TryGetValue(questId, out questDef))
		{
			return null;
		}
		if (questDef != null && questDef is T)
		{
			return (T)questDef;
		}
		return null;
	}

	public static IEnumerable<string> GetCurrentQuests()
	{
		return GetQuestsInStates(CURRENT_QUEST_STATES);
	}

	/// <summary>
	/// Lazy: the lists are read only when the result is enumerated, so callers that change quest
	/// state while enumerating copy the ids first. Before Begin builds the cache, the quest
	/// manager's own state map is used instead.
	/// </summary>
	public static IEnumerable<string> GetQuestsInStates(IEnumerable<int> states)
	{
		return states.SelectMany(state => {
			if (questIdsByState != null)
			{
				IList<string> keys;
				return questIdsByState.TryGetValue(state, out keys) ? keys : Enumerable.Empty<string>();
			}
			return ((IDictionary<string, object>)questManager.GetQuestStates(state)).Keys;
		});
	}

	public static IEnumerable<string> GetQuestsInState(int state)
	{
		return GetQuestsInStates(IEnumerableUtils.ToEnumerable(state));
	}

	/// <summary>
	/// Maps each id in the given states to its raw state dictionary from the quest manager.
	/// </summary>
	public static IDictionary<string, IDictionary<string, object>> GetQuestObjectsInStates(IEnumerable<int> states)
	{
		return GetQuestsInStates(states).ToDictionary(
			id => id,
			id => (IDictionary<string, object>)questManager.GetQuestState(id)
		);
	}

	public static IDictionary<string, IDictionary<string, object>> GetQuestObjectsInState(int state)
	{
		return GetQuestObjectsInStates(IEnumerableUtils.ToEnumerable(state));
	}
	
	public static int GetNumQuestsInStates(int[] states)
	{
		return GetQuestsInStates(states).Count();
	}
	
	/// <summary>
	/// Handles state changes raised by the quest manager. The cache still holds the old state at
	/// this point, so GetQuestState gives the previous value while the stored data gives the new
	/// one; both are used to move the id between lists. Quests without a definition are ignored.
	/// </summary>
	private static void OnQuestStateChangedInternal(object sender, EventArgs e)
	{
		QuestEventArgs questArgs = (QuestEventArgs)e;
		string questId = questArgs.Id;
			
		// manage tracking and quest commands
		if (!questDefMap.ContainsKey(questId))
		{
			return;
		}
		int oldStateIndex = GetQuestState(questId);
		int stateIndex = Data.Opt<int>(questManager.GetQuestState(questId), "state", 0);
		if (questStatesById != null)
		{
			questStatesById[questId] = stateIndex;
		}
		if (questIdsByState != null)
		{
			IList<string> values;
			if (questIdsByState.TryGetValue(oldStateIndex, out values))
			{
				values.Remove(questId);
			}
			IList<string> questIds;
			if (!questIdsByState.TryGetValue(stateIndex, out questIds))
			{
				questIds = new List<string>();
				questIdsByState[stateIndex] = questIds;
			}
			questIds.Add(questId);
		}

		// Marks the quest as handled this session, so AddReplays will not queue it again.
		updatedQuests.Add(questId);
		// Queues the commands for the phase just entered, or records the phase as done when there
		// are none.
		AddToPendingCommandChain(questId, stateIndex);
		
		switch (stateIndex)
		{
			case 2: // triggered when the quest is TRULY active
				AnalyticsManager.TrackEvent(new QuestStartTracking(questId));
				break;
			// On completed, quests flagged AutoComplete grant their rewards here, and sub quests
			// also consume their required items. Tracking keys for the quest are reset either way.
			case 4: // triggered when quest is TRULY completed
			{
				ActionTracker.Track("totalquestscompleted", 1, true);
				AnalyticsManager.TrackEvent(new QuestEndTracking(questId));

				BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(questId);
				if (questDef != null)
				{
					if (questDef.AutoComplete)
					{
						for (int i = 0; i < questDef.RewardDefList.Count; i++)
						{
							BaseQuestDef.RewardDef definition = questDef.RewardDefList[i];
							IDeltaContext delta = InventoryManager.AddQuestInventoryItem(definition.Type, definition.Value, questId);

							if (delta != null)
							{
								delta.Apply();
							}
						}
						// If we're an active epic quest, consume completion requirements
						SubQuestDef asSubQuest = questDef as SubQuestDef;
						if (asSubQuest != null)
						{
							TryConsumeQuestRequirements(questDef as SubQuestDef);
						}
					}
				}

				CleanupQuestTracking(questId);

				break;
			}
		}
		
		if (OnQuestStateChanged != null)
		{
			OnQuestStateChanged(sender, e);
		}
		
		// Makes a pass that is running in RunChecksAndQueueCommands loop once more before it
		// finishes.
		rerunChecks = true;
	}

	/// <summary>
	/// Runs once per load. For each replayable state in order, quests not updated this session get
	/// their replay-flagged commands queued. Ids are copied into a list first, because queueing can
	/// change the state lists that GetQuestsInState reads lazily.
	/// </summary>
	public static void AddReplays()
	{
		if (!addReplays)
		{
			return;
		}
		addReplays = false;
		List<string> questIds = new List<string>();
		foreach (int replayableState in REPLAYABLE_QUEST_STATES)
		{
			foreach (string id in GetQuestsInState(replayableState))
			{
				if (!updatedQuests.Contains(id))
				{
					questIds.Add(id);
				}
			}
			foreach (string id2 in questIds)
			{
				logger.Info("Quest {0} for replay {1}", id2, replayableState);
				AddToPendingCommandChain(id2, replayableState, true);
			}
			questIds.Clear();
		}
	}

	/// <summary>
	/// Queues the command chain configured for a quest's phase, keeping only replay-flagged
	/// commands when replaying. When the phase has nothing to run, a completed quest goes straight
	/// to rewards granted and the phase is recorded as done. The id must be in questDefMap; the
	/// indexer throws otherwise.
	/// </summary>
	private static void AddToPendingCommandChain(string questId, int stateIndex, bool isReplay = false)
	{
		// PlayerPref is used to communicate quest completion from Android.
		// If the quest has been completed, remove the flag.
		if (stateIndex <= 1 && PlayerPrefs.HasKey(questId))
		{
			PlayerPrefs.DeleteKey(questId);
		}

		// Only states 0 to 6 have a phase name; other values, such as -1, reach the error branch.
		if (stateIndex >= 0 && stateIndex < PHASE_KEYS.Length && !PlayerModel.SkipQuests)
		{
			string questPhase = PHASE_KEYS[stateIndex];
			BaseQuestDef questDef = questDefMap[questId];

			logger.Info("Quest {0}: is adding commands for phase: {1}", questId, questPhase);

			if (!String.IsNullOrEmpty(questPhase))
			{
				if (QuestHasCommands(questDef.Id, questPhase))
				{
					List<object> commandData = new List<object>();
					List<object> data = questDataSO.GetCommands(questId, questPhase);
					foreach (object questCommandData in data)
					{
						// During a replay, commands without a true replay flag are dropped.
						if (!isReplay || Data.Opt<bool>(questCommandData, REPLAY_COMMAND_KEY, false))
						{
							commandData.Add(questCommandData);
						}
					}
					// If every command was filtered out, a completed quest is still moved to
					// rewards granted.
					if (commandData != null && commandData.Count > 0)
					{
						// The dedupe key uses the state number, for example "quest.4", while the
						// uniqueid given to the chain uses the phase name, for example
						// "quest_completed".
						string uniqueQuestPhase = string.Format("{0}.{1}", questDef.Id, stateIndex);
						// Check for unique chains that can be ran now or later based on the current world state,
						// i.e. epic quests with sub quests that run commands during the available phase and epic quests with none.
						if (uniqueQueuedCommandChains.Contains(uniqueQuestPhase))
						{
							return;
						}
						// Priority and phase sit at the top level for sorting; the inner container
						// is what the queued action receives.
						pendingCommandChains.Add(new PropertyContainer(
							"phase", stateIndex, 
							"priority", questDef.Priority,
							COMMAND_CHAIN_DATA_KEY, new PropertyContainer(
								"questid", questId, 
								"phase", questPhase,
								"uniqueid", string.Format("{0}_{1}", questId, questPhase),
								"uniqueQuestPhase", uniqueQuestPhase,
								"chaindatakey", commandData
							)
						));
						uniqueQueuedCommandChains.Add(uniqueQuestPhase);
					}
					else
					{
						if (stateIndex == PHASE_INDEX_MAP["completed"])
						{
							MarkQuestAsRewardsGranted(questId);
						}
					}
				}
				else
				{
					// With no commands for the phase, completed moves to rewards granted. A sub
					// quest entering in progress for the first time shows its start toaster here,
					// as OnCommandChainComplete does when the phase has commands.
					if (stateIndex == PHASE_INDEX_MAP["completed"])
					{
						MarkQuestAsRewardsGranted(questId);
					}
					else if (stateIndex == PHASE_INDEX_MAP["inprogress"] && !GetQuestPhaseCompleted(questId, questPhase) && questDef is SubQuestDef && (questDef as SubQuestDef).AutoShowStartToaster)
					{
						ShowQuestToaster(questId, (questDef as SubQuestDef).StartToasterStringId);
					}
					// From completed onward the stored phase data for the quest is deleted; for
					// earlier phases the phase is recorded as completed.
					if (PlayerPrefs.HasKey(questId) && stateIndex >= PHASE_INDEX_MAP["completed"])
					{
						PlayerPrefs.DeleteKey(questId);
					}
					else
					{
						SetQuestPhaseCompleted(questId, questPhase, true);
					}
				}
			}
		}
		else
		{
			logger.Error("Quest:{0} is in an invalid state of {1}", questId, stateIndex.ToString());
		}
	}

	/// <summary>
	/// Only sets flags; the pass itself runs in the next RunChecksAndQueueCommands.
	/// </summary>
	public static void RunChecks()
	{
		runChecks = true;
		rerunChecks = false;
	}
	
	/// <summary>
	/// Runs one check pass: pre-check patrol items run, the quest manager evaluates its quests,
	/// then every available quest whose ActivateMethod is not "pull" is activated. Each activated
	/// quest is stamped with a start time in milliseconds and its activated flag is cleared. That
	/// flag later decides whether a fast-forward replays the quest's available commands.
	/// </summary>
	private static void RunChecksInternal()
	{
		if (questManager == null)
		{
			return;
		}

		// Run any state patrol tool items that need to run before the checks
		if (StatePatrolToolManager.Instance != null)
		{
			StatePatrolToolManager.Instance.Run(StatePatrolToolCommandDef.RunLocations.BeforeRunChecks);
		}

		questManager.RunChecks();		
		// Check quests for activation
		string[] availableQuests = GetQuestsInState(PHASE_INDEX_MAP["available"]).ToArray();
        
		// The ids are copied to an array first, since SetQuestState and
		// OnQuestStateChangedInternal edit the live state lists.
		foreach (string questId in availableQuests)
		{
			if (!questDefMap.ContainsKey(questId))
			{
				continue;
			}
			BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(questId);
			if (questDef == null)
			{
				continue;
			}

			// skip quests that are driven by a command instead of natively
			if(questDef.ActivateMethod == "pull")
			{
				continue;
			}

			questManager.ActivateQuest(questId);
			IDictionary<string, object> questState = questManager.GetQuestState(questId);
			Data.Set(questState, START_TIMESTAMP_KEY, (double)DateUtils.GetTimestampMS());
			MarkQuestAsActivated(questId, false);
		}
		if (OnChecksRun != null)
		{
			OnChecksRun();
		}
	}

	/// <summary>
	/// Late-update handler, also called directly after a completion. runningChecks stops a nested
	/// pass if a check calls back into this method. State changes during a pass set rerunChecks,
	/// and the loop repeats until a pass changes nothing. Pending commands are queued afterwards
	/// unless disabled.
	/// </summary>
	private static void RunChecksAndQueueCommands()
	{
		if (runChecks && !runningChecks)
		{
			runningChecks = true;
			RunChecksInternal();
			while (rerunChecks)
			{
				rerunChecks = false;
				RunChecksInternal();
			}
			runChecks = false;
			runningChecks = false;
		}
		
		if (runCommandChains)
		{
			QueuePendingCommandChainActions();
		}
	}
	
	/// <summary>
	/// Hands one chain to the world state's action queue. The chain is dropped when command chains
	/// are off or the game is not in the world state.
	/// </summary>
	private static void QueueCommandChainAction(PropertyContainer commandChainData)
	{
		if (!runCommandChains)
		{
			return;
		}

		WorldState currentWorldState = KittyGameStateController.Instance.CurrentState as WorldState;
		if (currentWorldState == null)
		{
			return;
		}

		currentWorldState.QueueAction(
			new CommandChainExecutionAction(),
			commandChainData);
	}

	/// <summary>
	/// Sorts and queues all pending chains, then clears the list. Outside the world state they stay
	/// pending. If the world is idle, queued actions start at once instead of waiting.
	/// </summary>
	private static void QueuePendingCommandChainActions()
	{
		WorldState currentWorldState = KittyGameStateController.Instance.CurrentState as WorldState;
		if(currentWorldState == null)
		{
			return;
		}

		pendingCommandChains.Sort(SortPendingCommandChainData);
		if (pendingCommandChains.Count == 0)
		{
			return;
		}

		// Read before queueing, so the idle check applies to the action that was running when the
		// flush began.
		BaseAction currentWorldAction = (BaseAction)currentWorldState.ActionStateMachine.CurrentState;

		foreach (PropertyContainer commandChainData in pendingCommandChains)
		{
			QueueCommandChainAction(commandChainData.Get<PropertyContainer>(COMMAND_CHAIN_DATA_KEY));
		}

		pendingCommandChains.Clear();
		
		if (currentWorldAction is IdleAction)
		{
			(currentWorldAction as IdleAction).TryRunQueuedActions();
		}
	}

	/// <summary>
	/// While a command chain is running, pending chains whose priority equals the running quest's
	/// priority sort first, ordered by phase. Otherwise lower priority sorts first, then lower
	/// phase. Example: the running quest has priority 5, a has 1 and b has 5, so b comes before a.
	/// </summary>
	private static int SortPendingCommandChainData(PropertyContainer a, PropertyContainer b)
	{
		int aPriority = a.Get<int>("priority");
		int bPriority = b.Get<int>("priority");
		WorldState worldState = KittyGameStateController.Instance.CurrentState as WorldState;
		if (worldState != null && worldState.ActionStateMachine.CurrentState is CommandChainExecutionAction)
		{
			BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(worldState.ActionStateMachine.CurrentState.OptStateData<string>("questid", null));
			if (questDef != null)
			{
				if(questDef.Priority == aPriority && questDef.Priority == bPriority)
				{
					return SortPendingCommandChainDataOnPhase(a, b);
				}
				else if(questDef.Priority == aPriority)
				{
					return -1;
				}
				else if(questDef.Priority == bPriority)
				{
					return 1;
				}
			}
		}
		int priorityCompare = aPriority.CompareTo(bPriority);
		if(priorityCompare != 0)
		{
			return priorityCompare;
		}
		return SortPendingCommandChainDataOnPhase(a, b);		
	}

	/// <summary>
	/// Earlier phases sort first, for example available (1) before completed (4).
	/// </summary>
	private static int SortPendingCommandChainDataOnPhase(PropertyContainer a, PropertyContainer b)
	{
		int aPhase = a.Get<int>("phase");
		int bPhase = b.Get<int>("phase");
		return aPhase.CompareTo(bPhase);
	}

	/// <summary>
	/// Returns available ids followed by in-progress and able-to-complete ids. When sorted, they
	/// are ordered by start timestamp, and quests lacking one count as 0 and come first.
	/// </summary>
	public static List<string> GetAvailableAndActiveQuestIds(bool sort = false)
	{
		List<string> questIds = new List<string>(GetQuestsInState(PHASE_INDEX_MAP["available"]));
		questIds.AddRange(GetActiveQuestIds());
		if (sort)
		{
			questIds.Sort(delegate(string questIdA, string questIdB)
			{
				double timestampA = Data.Opt<double>(KittyQuestManager.questManager.GetQuestState(questIdA), START_TIMESTAMP_KEY, 0);
				double timestampB = Data.Opt<double>(KittyQuestManager.questManager.GetQuestState(questIdB), START_TIMESTAMP_KEY, 0);
				return timestampA.CompareTo(timestampB);
			});
		}
		return questIds;
	}
	
	/// <summary>
	/// Returns in-progress and able-to-complete ids, optionally ordered by start timestamp as
	/// above.
	/// </summary>
	public static List<string> GetActiveQuestIds(bool sort = false)
	{
		List<string> questIds = new List<string>(GetQuestsInStates(new int[]
		{
			PHASE_INDEX_MAP["inprogress"],
			PHASE_INDEX_MAP["abletocomplete"]
		}));
		if (sort)
		{
			questIds.Sort(delegate(string questIdA, string questIdB)
			{
				double timestampA = Data.Opt<double>(KittyQuestManager.questManager.GetQuestState(questIdA), START_TIMESTAMP_KEY, 0);
				double timestampB = Data.Opt<double>(KittyQuestManager.questManager.GetQuestState(questIdB), START_TIMESTAMP_KEY, 0);
				return timestampA.CompareTo(timestampB);
			});
		}
		return questIds;
	}
	
	/// <summary>
	/// Every defined quest whose state is below rewards granted.
	/// </summary>
	public static List<string> GetIncompleteQuestIds()
	{
		return questDefMap.Values
			.Select(qId => qId.Id)
			.Where(qId => !IsQuestCompleted(qId))
			.ToList();
	}

	/// <summary>
	/// Walks the current chain, so epics already unlinked by pruning are not included.
	/// </summary>
	public static List<string> GetIncompleteEpicQuestIds()
	{
		List<string> epicQuests = new List<string>();
		for (EpicQuestDef epicQuest = epicQuestChainRoot; epicQuest != null; epicQuest = epicQuest.Next)
		{
			if (!IsQuestCompleted(epicQuest.Id))
			{
				epicQuests.Add(epicQuest.Id);
			}
		}
		return epicQuests;
	}

	public static bool IsEpicQuest(string questId)
	{
		return questDefMap.ContainsKey(questId) && questDefMap[questId] is EpicQuestDef;
	}

	/// <summary>
	/// Returns the stored start time in milliseconds, or 0 when the quest has no data or no stamp.
	/// </summary>
	public static long GetQuestStartTimestamp(string questId)
	{
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		if (questState != null)
		{
			return Data.Opt<long>(questState, START_TIMESTAMP_KEY, 0);
		}
		return 0;
	}

	/// <summary>
	/// For defined quests, uses the cache once Begin has built it and treats ids with no entry as
	/// locked. Otherwise it reads the quest manager: no data means locked, and data without a state
	/// means 0.
	/// </summary>
	public static int GetQuestState(string questId)
	{
		int state;
		if (questStatesById != null && questDefMap.ContainsKey(questId))
		{
			return questStatesById.TryGetValue(questId, out state) ? state : PHASE_INDEX_MAP["locked"];
		}
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		return questState == null ? PHASE_INDEX_MAP["locked"] : Data.Opt<int>(questState, "state", 0);
	}

	public static IDictionary<string, object> GetQuestProgress(string questId)
	{
		return questManager.GetRawProgress(questId);
	}

	/// <summary>
	/// Activates only quests in the available state and stamps them as RunChecksInternal does.
	/// Returns false for any other state. A check pass is requested for the next late update.
	/// </summary>
	public static bool TryActivateQuest(string questId)
	{
		if (GetQuestState(questId) != PHASE_INDEX_MAP["available"])
		{
			return false;
		}
		questManager.ActivateQuest(questId);
		RunChecks();
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		Data.Set(questState, START_TIMESTAMP_KEY, (double)DateUtils.GetTimestampMS());
		MarkQuestAsActivated(questId, false);
		return true;
	}

	/// <summary>
	/// Resolves the completion requirements and completes the quest. When the
	/// quest manager does not complete it and forceCompletion is set, the quest
	/// state is set to completed directly.
	/// </summary>
	/// <param name="questId"></param>
	/// <param name="forceCompletion"></param>
	/// <returns></returns>
	public static bool TryMarkQuestAsComplete(string questId, bool forceCompletion = true)
	{
		// Required items are consumed before completion is attempted. If they cannot be consumed,
		// nothing is completed.
		if (!TryResolveCompletionReqs(questId))
		{
			logger.Error("Could not resolove completion requirements for quest with id '{0}'!",
				questId);
			return false;
		}

		bool marked = questManager.CompleteManualQuest(questId);
		if (forceCompletion && !marked)
		{
			IDictionary<string, object> questState = questManager.GetQuestState(questId);
			if (questState != null)
			{
				CleanupQuestTracking(questId);
				SetQuestState(questId, questState, PHASE_INDEX_MAP["completed"]);
				marked = true;
				
				QuestEventArgs e = new QuestEventArgs(questId);
				// The handler is called directly, so tracking, rewards and commands run as they
				// would for a change reported by the quest manager.
				OnQuestStateChangedInternal(null, e);

				questManager.IsDirty = true;
				questManager.Update();
			}
		}

		if (marked)
		{
			// Runs checks and queues commands right away instead of waiting for the late update.
			KittyQuestManager.RunChecksAndQueueCommands();
		}
		
		return marked;
	}

	/// <summary>
	/// Resets each tracking key that ActionTracker returns for the quest id to 0.
	/// </summary>
	private static void CleanupQuestTracking(string questId)
	{
		List<string> inProgressKeys = ActionTracker.GetTrackingKeysThatContainString(questId);
		foreach (string key in inProgressKeys)
		{
			ActionTracker.Track(key, 0, true);
		}
	}

	/// <summary>
	/// Unknown ids fail. Sub quests also need their required items consumed, while epic quests
	/// pass.
	/// </summary>
	private static bool TryResolveCompletionReqs(string questId)
	{
		BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(questId);
		if (questDef == null)
		{
			logger.Error("Could not find QuestDef id '{0}'!", questId);
			return false;
		}

		if (questDef is SubQuestDef)
		{
			if (!TryConsumeQuestRequirements(questDef as SubQuestDef))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Totals the required count per item, checks every total before consuming anything, then
	/// consumes currency through the player model and other items through the inventory. Example:
	/// two requirements for the same item of 3 and 2 are checked and consumed as 5. Returns true
	/// without doing anything when ConsumeCompletionItems is off.
	/// </summary>
	private static bool TryConsumeQuestRequirements(SubQuestDef questDef)
	{
		if (questDef.ConsumeCompletionItems)
		{
			// iterate through item ids and sum up their required counts
			Dictionary<string, int> itemIdToTotalConsumeCount = new Dictionary<string, int>();
			for(int i = 0; i < questDef.CompletionReqList.Count; i++)
			{
				BaseQuestDef.CompletionReqDef definition = questDef.CompletionReqList[i];
				if(!itemIdToTotalConsumeCount.ContainsKey(definition.ItemId))
				{
					itemIdToTotalConsumeCount[definition.ItemId] = definition.ItemValue;
				}
				else
				{
					itemIdToTotalConsumeCount[definition.ItemId] += definition.ItemValue;
				}
			}

			// ensure we have enough of each item type
			foreach(KeyValuePair<string, int> keyValue in itemIdToTotalConsumeCount)
			{
				string itemId = keyValue.Key;
				int totalRequired = keyValue.Value;
				
				if(!InventoryManager.HasAtleast(itemId, totalRequired))
				{
					return false;
				}
			}

			// have enough to consume, consume all required items
			foreach(KeyValuePair<string, int> keyValue in itemIdToTotalConsumeCount)
			{
				string itemId = keyValue.Key;
				int totalRequired = keyValue.Value;

				// get matching item def
				ItemDef itemDefMatch = ItemManager.GetItemDef(itemId);
				if(itemDefMatch == null)
				{
					logger.Error("Could not find ItemDef for req item with id '{0}'!", itemId);
					return false;
				}

				// determine how to consume it
				if (itemDefMatch.Type == ItemDef.ItemType.Currency)
				{
					if (PlayerModel.Instance.CurrencyConsume(itemDefMatch.Id, totalRequired, null) == null)
					{
						logger.Error("Could not consume currency type with id '{0}'!", itemDefMatch.Id);
						return false;
					}
				}
				else
				{
					if (!InventoryManager.TryConsumeInventoryItem(itemDefMatch.Type, itemDefMatch.Id, (uint)totalRequired))
					{
						logger.Error("Could not consume inventory item with id '{0}'!", itemDefMatch.Id);
						return false;
					}
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// True for any state above locked, including completed and expired.
	/// </summary>
	public static bool IsQuestUnlocked(string questId)
	{
		return GetQuestState(questId) > PHASE_INDEX_MAP["locked"];
	}

	/// <summary>
	/// Also true for the unprocessable state -1.
	/// </summary>
	public static bool IsQuestLocked(string questId)
	{
		return GetQuestState(questId) <= PHASE_INDEX_MAP["locked"];
	}

	public static bool IsQuestAvailable(string questId)
	{
		return GetQuestState(questId) == PHASE_INDEX_MAP["available"];
	}

	public static bool IsQuestInProgress(string questId)
	{
		return GetQuestState(questId) == PHASE_INDEX_MAP["inprogress"];
	}

	public static bool IsQuestAbleToComplete(string questId)
	{
		return GetQuestState(questId) == PHASE_INDEX_MAP["abletocomplete"];
	}

	/// <summary>
	/// True only from rewards granted on, so a quest in state completed (4) still counts as not
	/// completed here.
	/// </summary>
	public static bool IsQuestCompleted(string questId)
	{
		return GetQuestState(questId) >= PHASE_INDEX_MAP["rewardsgranted"];
	}

	/// <summary>
	/// Only a fast-forward sets this to true, after the available commands ran. Normal activation
	/// resets it to false.
	/// </summary>
	private static bool IsQuestActivated(string questId)
	{
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		return Data.Opt<bool>(questState, ACTIVATED_KEY, false);
	}

	private static void MarkQuestAsActivated(string questId, bool activated = true)
	{
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		Data.Set(questState, ACTIVATED_KEY, activated);
	}

	public static void SetQuestEntryVisibility(string questId, bool visibility)
	{
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		Data.Set(questState, ENTRY_VISIBILITY_OVERRIDE_KEY, visibility);
	}

	/// <summary>
	/// A visible definition wins. Otherwise the local override set by SetQuestEntryVisibility
	/// decides, and the default is hidden.
	/// </summary>
	public static bool IsQuestEntryVisibile(string questId)
	{
		// prefer def visibility remote override
		if (KittyQuestManager.GetQuestDef<BaseQuestDef>(questId).Visible)
		{
			return true;
		}
		// check local override
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		return Data.Opt<bool>(questState, ENTRY_VISIBILITY_OVERRIDE_KEY, false);
	}

	public static IDictionary<string, object> GetQuestRewards(string questId)
	{
		return questManager.GetReward(questId);
	}

	/// <summary>
	/// Reads progress[completionReqId].progress from the raw quest progress, returning 0 with an
	/// error when either level is missing.
	/// </summary>
	public static int GetCompletionReqProgressValue(string questId, string completionReqId)
	{
		IDictionary<string, object> questProgress = GetQuestProgress(questId);
		if (questProgress == null)
		{
			logger.Error("Could not find progress data for quest with id '{0}'",
				questId);
			return 0;
		}
		IDictionary<string, object> completionReqProgress = Data.Opt<IDictionary<string, object>>(
			questProgress, completionReqId, null);
		if (completionReqProgress == null)
		{
			logger.Error("Could not find completion requirement '{0}' for quest with id '{1}'",
				completionReqId, questId);
			return 0;
		}
		return Data.Opt<int>(completionReqProgress, PROGRESS_KEY, 0);
	}

	/// <summary>
	/// Sum of ItemValue over all completion requirements, as a float. Returns 0 for an unknown
	/// quest.
	/// </summary>
	public static float GetQuestCompletionTotal(string questId)
	{
		BaseQuestDef questDef = KittyQuestManager.GetQuestDef<BaseQuestDef>(questId);
		if (questDef == null)
		{
			return 0f;
		}
		int total = 0;
		foreach (BaseQuestDef.CompletionReqDef completionReqDef in questDef.CompletionReqList)
		{
			int required = completionReqDef.ItemValue;
			total += required;
		}
		return (float)total;
	}

	public static float GetQuestCompletionPercentage(string questId)
	{
		BaseQuestDef questDef = KittyQuestManager.GetQuestDef<BaseQuestDef>(questId);
		return GetQuestCompletionPercentage(questDef);
	}

	/// <summary>
	/// Divides capped progress by the required totals, and only for quests in progress, able to
	/// complete or completed; other states and quests with no required amount give 0. Example:
	/// requirements of 10 and 5 with progress 12 and 2 give (10 + 2) / 15 = 0.8.
	/// </summary>
	public static float GetQuestCompletionPercentage(BaseQuestDef questDef)
	{
		if (questDef == null)
		{
			return 0f;
		}
		int questState = KittyQuestManager.GetQuestState(questDef.Id);
		if (!ShouldShowQuestProgress(questState))
		{
			return 0f;
		}
		int totalProgress = 0;
		int totalCompletion = 0;
		foreach (BaseQuestDef.CompletionReqDef completionReqDef in questDef.CompletionReqList)
		{
			int required = completionReqDef.ItemValue;
			int progress = Mathf.Min(GetCompletionReqProgressValue(questDef.Id, completionReqDef.Id), required);
			totalProgress += progress;
			totalCompletion += required;
		}
		float percentage = 0f;
		if (totalCompletion > 0)
		{
			percentage = (float)totalProgress / (float)totalCompletion;
		}
		return percentage;
	}

	private static bool ShouldShowQuestProgress(int questState)
	{
		return questState == PHASE_INDEX_MAP["inprogress"] || questState == PHASE_INDEX_MAP["abletocomplete"] || questState == PHASE_INDEX_MAP["completed"];
	}

	/// <summary>
	/// Fast-forwards to the last epic in the chain. The callback still runs when there is no chain.
	/// </summary>
	public static void ForceCompleteAllQuests(Action completeCallback = null)
	{
		if(epicQuestChainRoot == null)
		{
			logger.Error("No epic quest root.");
			if(completeCallback != null)
			{
				completeCallback();
			}
			return;
		}
		EpicQuestDef last = FindLastEpicQuestDef(epicQuestChainRoot);
		if (last == null)
		{
			if(completeCallback != null)
			{
				completeCallback();
			}
			return;
		}
		
		KittyQuestManager.FastForwardThroughEpicQuest(last.Id, completeCallback);
	}

	/// <summary>
	/// Run through all completion reqs for all subquests in epic quest.
	/// Play all commands along the way, catch up to the subquest state
	/// described by the passed in sub quest chain indeces
	/// </summary>
	/// <param name="epicQuestId"></param>
	/// <param name="completeCallback"></param>
	/// <param name="subQuestChainIndeces"></param>
	public static void FastForwardThroughEpicQuest(string epicQuestId, Action completeCallback = null, int[] subQuestChainIndeces = null)
	{
		EpicQuestDef epicQuestDef = GetQuestDef<EpicQuestDef>(epicQuestId);
		if(epicQuestDef == null)
		{
			logger.Error("Missing epic quest def: {0}", epicQuestId);
			return;
		}

		// The sub quest chains of this model are cut below to set where completion stops in each
		// chain.
		EpicQuestModel epicQuestModel = new EpicQuestModel(epicQuestDef);

		// if a specific sub quest chain wasnt chosen, complete the last sub quest in each one
		if (subQuestChainIndeces != null && subQuestChainIndeces.Length != epicQuestDef.SubQuestChainList.Count)
		{
			logger.Error("Parameter mismatch, subQuestIds should be the same length as the number of chains in: {0}. ", epicQuestId);
			return;
		}
		else
		{
			// By default each chain stops at its last sub quest; for example, a chain of 4 gets
			// index 3.
			if (subQuestChainIndeces == null)
			{
				subQuestChainIndeces = new int[epicQuestModel.SubQuestChains.Length];
				for (int i = 0; i < epicQuestModel.SubQuestChains.Length; i++)
				{
					subQuestChainIndeces[i] = epicQuestModel.SubQuestChains[i].Count - 1;
				}
			}

			// truncate chains to the end sub quests
			for (int i = 0; i < subQuestChainIndeces.Length; i++)
			{
				// A negative index drops the whole chain. An index past the end is clamped to the
				// last sub quest, and an empty chain is left alone.
				int chainIndex = subQuestChainIndeces[i];
				if (chainIndex < 0)
				{
					// remove the 'empty' sub quest chain
					// make sure the epic quest has a valid completion requirement
					// path for supporting these 'empty' chains
					epicQuestModel.SubQuestChains[i] = null;
					continue;
				}
				if (chainIndex >= epicQuestModel.SubQuestChains[i].Count)
				{
					chainIndex = epicQuestModel.SubQuestChains[i].Count - 1;
					if (chainIndex < 0)
					{
						continue;
					}
				}

				// Unlinks the sub quests after the chosen one from it.
				SubQuestModel chainRoot = epicQuestModel.SubQuestChains[i][chainIndex];
				if (chainRoot != null)
				{
					if (chainRoot.Next != null)
					{
						chainRoot.Next.Prev = null;
					}
					chainRoot.Next = null;
				}
			}
		}

		// build list of epic quest models to complete
		EpicQuestDef active = FindActiveEpicQuestDef(epicQuestChainRoot);
		List<EpicQuestModel> epicQuestModels = new List<EpicQuestModel>();
		epicQuestModels.Add(epicQuestModel);
		for (EpicQuestDef def = epicQuestModel.Def.Prev; def != null; def = def.Prev)
		{
			epicQuestModels.Add(new EpicQuestModel(def));

			// stop at the current active epic quest
			if (active != null && def.Id == active.Id)
			{
				break;
			}
		}
		epicQuestModels.Reverse();

		// we will run commands ourself
		runCommandChains = false;

		// reset active quest so we can reconstruct internal reward state
		if(activeEpicQuestModel != null)
		{
			activeEpicQuestModel.Dispose();
			activeEpicQuestModel = null;
		}

		// Automatic command queuing stays off for the whole run, because commands run directly
		// through AutoCommandChain. The flag comes back on when the sequence ends or fails.
		ForceCompleteEpicQuest(epicQuestModels, 0, completeCallback);
	}

	/// <summary>
	/// Completes the models one at a time, each starting only from the previous one's success
	/// callback. At the end, or on a failure, the caller's callback runs and command chains are
	/// re-enabled. The flag is set directly, so pending chains wait for the next late update
	/// instead of flushing at once.
	/// </summary>
	private static void ForceCompleteEpicQuest(List<EpicQuestModel> epicQuestModels, int epicQuestIndex, Action completeCallback = null)
	{
		// done
		if (epicQuestIndex >= epicQuestModels.Count)
		{
			if (completeCallback != null)
			{
				completeCallback();
			}
			runCommandChains = true;
			return;
		}

		ForceCompleteEpicQuest(epicQuestModels[epicQuestIndex], (bool success) =>
		{
			if (success)
			{
				ForceCompleteEpicQuest(epicQuestModels, epicQuestIndex + 1, completeCallback);
			}
			else
			{
				if (completeCallback != null)
				{
					completeCallback();
				}
				runCommandChains = true;
			}
		});
	}

	/// <summary>
	/// Concatenates the commands for the given phases in order, skipping phases that have none.
	/// </summary>
	private static List<object> GetCommandDataForQuestPhases(BaseQuestDef questDef, List<string> phases)
	{
		List<object> commandData = new List<object>();
		for (int i = 0; i < phases.Count; i++)
		{
			List<object> phaseCommands = questDataSO.GetCommands(questDef.Id, phases[i]);
			if (phaseCommands == null)
			{
				continue;
			}
			commandData.AddRange(phaseCommands);
		}
		return commandData;
	}

	/// <summary>
	/// Completes one epic in order. It raises the player to the epic's level requirement, checks
	/// unlock requirements unless the chain was reordered, and runs the available and in-progress
	/// commands if the epic was never activated. It then completes each sub quest chain and forces
	/// the remaining requirements. Finally it marks the epic complete, grants rewards and runs the
	/// able-to-complete and completed commands before reporting success.
	/// </summary>
	private static void ForceCompleteEpicQuest(EpicQuestModel epicQuestModel, Action<bool> completeCallback)
	{
		EpicQuestDef questDef = epicQuestModel.Def;

		// Raise the player level to the epic quest level requirement when it has not been reached yet
		int levelRequirement = questDef.UnlockRequirement.LevelRequirement;
		if (levelRequirement > PlayerModel.Instance.Level)
		{
			// The XP added is the gap to the level's minimum; for example, 300 XP against a level
			// minimum of 500 adds 200.
			XPCurveDef.XPCurveEntry nextEntry = PlayerModel.Instance.AccountXpCurve.GetLevelEntryByLevel(levelRequirement);
			PlayerModel.Instance.AddXp(nextEntry.MinXp - PlayerModel.Instance.Xp); 
		}

		// A failure here stops the whole fast-forward sequence.
		if (!epicQuestsReordered && !questManager.CheckUnlockedRequirements(questDef.Id, (IDictionary<string, object>)GS.Api.State))
		{
			Debug.LogError(string.Format("Trying to complete epic quest {0} that has not met unlock requirements.", questDef.Id));
			if (completeCallback != null)
			{
				completeCallback(false);
			}
			return;
		}

		// Runs after the activation commands, or at once with a null chain when the quest was
		// already activated.
		System.Action<CommandChain> commandChainsCompleteCallback = delegate (CommandChain commandChain)
		{
			ForceCompleteEpicSubQuestChains(epicQuestModel, 0, 0, delegate ()
			{
				// Completion requirements are checked before the remaining ones are forced. If the
				// check fails, the callback reports failure.
				if (questManager.CheckCompletionRequirements(questDef.Id, (IDictionary<string, object>)GS.Api.State))
				{
					int i;
					
					// complete remaining requirements
					foreach (BaseQuestDef.CompletionReqDef completionReqDef in questDef.CompletionReqList)
					{
						ForceCompleteQuestRequirement(completionReqDef);
					}

					// complete quest and conditionally run commands
					if (TryMarkQuestAsComplete(questDef.Id))
					{
						// grant reward
						for (i = 0; i < questDef.RewardDefList.Count; i++)
						{
							BaseQuestDef.RewardDef definition = questDef.RewardDefList[i];
							// Rewards are added directly here, unlike the AutoComplete path, which
							// uses AddQuestInventoryItem.
							IDeltaContext delta = InventoryManager.AddInventoryItem(definition.Type, definition.Value);

							if (delta != null)
							{
								delta.Apply();
							}
						}
						
						// Run the line of commands it will play after its sub quests complete when it activates normally
						AutoCommandChain.Run(
							GetCommandDataForQuestPhases(questDef, new List<string> { "abletocomplete", "completed" }), (CommandChain commandChain2) =>
							{
								// The quest reaches rewards granted only after these commands
								// finish.
								MarkQuestAsRewardsGranted(questDef.Id);
								if (completeCallback != null)
								{
									completeCallback(true);
								}
							}
						);
					}
					else
					{
						logger.Error("Could not complete quest with id '{0}'!",
							questDef.Id);
						if (completeCallback != null)
						{
							completeCallback(false);
						}
					}
				}
				else
				{
					if (completeCallback != null)
					{
						completeCallback(false);
					}
				}
			});
		};
		
		// make sure it is activated first, complete it if it is not
		if (IsQuestActivated(questDef.Id))
		{
			commandChainsCompleteCallback(null);
		}
		else
		{
			AutoCommandChain.Run(
				GetCommandDataForQuestPhases(questDef, new List<string> { "available" }), (CommandChain commandChain) =>
				{
					// Setting the flag keeps a later fast-forward from replaying these commands.
					// The in-progress commands follow before the sub quests run.
					MarkQuestAsActivated(questDef.Id);
					// Also need to run the line of commands it will play after its sub quests complete when it activates normally
					AutoCommandChain.Run(
						GetCommandDataForQuestPhases(questDef, new List<string> { COMMAND_PHASE_IN_PROGRESS }), commandChainsCompleteCallback);
				}
			);
		}
	}

	/// <summary>
	/// Completes sub quests chain by chain, in order within each chain, each step starting from the
	/// previous one's callback. Missing or finished chains move on to the next chain, and the
	/// callback runs after the last one. Example: chains of sizes 2 and 1 run (0,0), (0,1), (1,0),
	/// then finish.
	/// </summary>
	private static void ForceCompleteEpicSubQuestChains(EpicQuestModel epicQuestModel, int chainIndex, int chainSubQuestIndex, Action completeCallback)
	{
		// done?
		if (chainIndex >= epicQuestModel.SubQuestChains.Length)
		{
			if (completeCallback != null)
			{
				completeCallback();
			}
			return;
		}

		// this chain doesnt exist, or
		// all sub quests in this chain completed
		if (epicQuestModel.SubQuestChains[chainIndex] == null
			|| chainSubQuestIndex >= epicQuestModel.SubQuestChains[chainIndex].Count)
		{
			ForceCompleteEpicSubQuestChains(epicQuestModel, chainIndex + 1, 0, completeCallback);
			return;
		}

		ForceCompleteSubQuest(epicQuestModel.SubQuestChains[chainIndex][chainSubQuestIndex].Def, delegate ()
		{
			ForceCompleteEpicSubQuestChains(epicQuestModel, chainIndex, chainSubQuestIndex + 1, completeCallback);
		});
	}

	public static bool QuestHasCommands(string questId, string questPhase)
	{
		return questDataSO.HasCommands(questId, questPhase);
	}

	/// <summary>
	/// Skips quests that are already completed. Otherwise it runs the available and in-progress
	/// commands, forces each requirement, marks the quest complete, adds rewards, and runs the
	/// able-to-complete and completed commands before marking rewards granted. If marking complete
	/// fails, only an error is logged and completeCallback is not called.
	/// </summary>
	private static void ForceCompleteSubQuest(BaseQuestDef questDef, Action completeCallback)
	{
		if (IsQuestCompleted(questDef.Id))
		{
			if (completeCallback != null)
			{
				completeCallback();
			}
			return;
		}

		// Mark in progress before marking complete in order to play "Started" command data
		AutoCommandChain.Run(GetCommandDataForQuestPhases(questDef, new List<string>() { "available", COMMAND_PHASE_IN_PROGRESS }), delegate (CommandChain chain1)
		{
			// Complete requirements instantly
			foreach (BaseQuestDef.CompletionReqDef completionReqDef in questDef.CompletionReqList)
			{
				ForceCompleteQuestRequirement(completionReqDef);
			}

			if (TryMarkQuestAsComplete(questDef.Id))
			{
				// grant reward
				int i;
				for (i = 0; i < questDef.RewardDefList.Count; i++)
				{
					BaseQuestDef.RewardDef definition = questDef.RewardDefList[i];
					IDeltaContext delta = InventoryManager.AddInventoryItem(definition.Type, definition.Value);

					if (delta != null)
					{
						delta.Apply();
					}
				}
				AutoCommandChain.Run(
					GetCommandDataForQuestPhases(questDef, new List<string>() { "abletocomplete", "completed" }),
					(CommandChain chain2) =>
				{
					MarkQuestAsRewardsGranted(questDef.Id);
					if (completeCallback != null)
					{
						completeCallback();
					}
				});
			}
			else
			{
				logger.Error("Could not complete quest with id '{0}'!", questDef.Id);
			}
		});
	}

	/// <summary>
	/// Makes one completion requirement true by simulating its action through tracking counters,
	/// inventory, currency, XP, level, buildings, orders or regions. Unknown requirement ids do
	/// nothing. A delta gathered along the way is applied once at the end.
	/// </summary>
	private static void ForceCompleteQuestRequirement(BaseQuestDef.CompletionReqDef req)
	{
		IDeltaContext delta = null;
		switch (req.RequirementId)
		{
			case "buildings_type_constructed":
			{
				// Runs only when no building with this id exists; an existing building is left as
				// it is.
				BaseBuilding building = BuildingManager.GetBuilding(req.ItemId);
				if (building == null)
				{
					// this operation tries to mimic placing a  building and then releasing to the grid
					// but it obviously does not when done inside a quest

					// assume the building is not yet placed, create a placeable and attempt
					// to place it first fit in the grid
					PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(req.ItemId);
					if (placeableDef == null)
					{
						logger.Error("Missing placeable def {0}", req.ItemId);
						return;
					}

					Placeable placeable;
					PlaceableModel placeableModel;
					PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);
					if (placeable == null)
					{
						logger.Error("Placeable could not be created {0}.", placeableDef.Id);
						return;
					}

					// place it on the first available grid
					Kitty.GameStates.World.Grid grid = null;
					int anchorCellIndex = -1;
					placeable.Init(placeableModel, grid);
					// The grid is null at Init and is chosen afterwards by the search for the
					// first free position.
					if (!WorldManager.CurrentWorld.GetFirstAvailableGridPosition(placeable, out grid, out anchorCellIndex))
					{
						logger.Error("There is nowwhere to place this placeable {0}.", placeableDef.Id);
						return;
					}
					placeable.Editing = true;
					placeable.ParentGrid = grid;
					placeable.AnchorCellIndex = anchorCellIndex;
					placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);

					// lock down the positioning
					if (!placeable.ConfirmEdit())
					{
						logger.Error("Cannot confirm editing for placeable {0}.", placeableDef.Id);
						return;
					}

					// load the object
					placeable.Building.ForceBuildingConstructed();
					placeable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;

					// Give the player XP in advance
					BuildingDef buildingDef = BuildingManager.GetBuildingDef(placeable.Building.Id);
					if (buildingDef != null)
					{
						// Construction XP and the three construction counters are granted here. A
						// missing building def skips them.
						PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted).Apply();
						ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1, true);
						ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1, true);
						ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1, true);
					}
				}
				break;
			}
			case "buildings_type_repaired":
			{
				BaseBuilding building = BuildingManager.GetBuilding(req.ItemId);
				if(building != null)
				{
					building.FinishBuildingRepair();
				}
				break;
			}
			case "goods_type_inventory":
			{
				delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
				break;
			}
			case "goods_type_producedcollected":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodsproducedcollected"), req.ItemValue, true);
				delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
				break;
			}
			case "item_type_collected":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "itemscollected"), req.ItemValue, true);
				delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
				break;
			}
			case "good_type_planted":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodplanted"), req.ItemValue, true);
				delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
				break;
			}
			case "good_type_rushed":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodrushed"), req.ItemValue, true);
				break;
			}
			case "item_type_consumed":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "itemsconsumed"), req.ItemValue, true);
				break;
			}
			case "currency_type_inventory":
			{
				// always currency
				delta = PlayerModel.Instance.CurrencyAdd(req.ItemId, req.ItemValue, "soft", false, null);
				break;
			}
			case "account_xp":
			{
				// Adds only the gap; for example, 120 XP against a requirement of 200 adds 80.
				int accountXp = PlayerModel.Instance.Xp;
				if (accountXp < req.ItemValue)
				{
					delta = PlayerModel.Instance.AddXp(req.ItemValue - accountXp);
				}
				break;
			}
			case "account_level":
			{
				int level = PlayerModel.Instance.Level;
				if (level < req.ItemValue)
				{
					PlayerModel.Instance.OverrideLevel(req.ItemValue);
				}
				break;
			}
			case "timed_order_filled":
			{
				// Create an order model to pull the requested rewards from, pulling rewards one at a time from differing sets of orders
				TimedOrdersManager.Instance.CreateTimedOrdersModel(true, true);
				for (int i = 0; i < req.ItemValue; i++)
				{
					// Get the set of orders that the current reward will come from
					int orderSetToPull = i % TimedOrdersManager.Instance.TimedOrdersModel.OrderSetModels.Count;
					TimedOrdersOrderSetModel orderSetModel = TimedOrdersManager.Instance.TimedOrdersModel.OrderSetModels[orderSetToPull];
					foreach (TimedOrdersCargoModel cargoModel in orderSetModel.CargoModels)
					{
						PlayerModel.Instance.CurrencyAdd("soft", cargoModel.CoinReward, "soft", false, null).Apply();
						PlayerModel.Instance.AddXp(cargoModel.XpReward).Apply();
					}
					// Pull the reward from the set of orders
					if (delta != null)
					{
						delta.Apply();
					}
					// Each previous delta is applied before being replaced, and the last one is
					// applied after the switch, so every delta is applied once.
					delta = InventoryManager.AddInventoryItem(orderSetModel.RewardId, orderSetModel.RewardCount);
				}
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "timed-order-filled"), req.ItemValue, true);
				break;
			}
			case "untimed_order_filled":
			{
				for (int i = 0; i < req.ItemValue; i++)
				{
					// Each count builds a full train and collects coins, XP and one reward item
					// per car.
					TrainModel fullTrain = UntimedOrdersManager.CreateTrainModel("train_1", false, null);
					for (int j = 0; j < fullTrain.TrainCarModels.Count; j++)
					{
						TrainModel.TrainCarModel trainCarModel = fullTrain.TrainCarModels[j];
						PlayerModel.Instance.CurrencyAdd("soft", trainCarModel.CoinReward, "soft", false, null).Apply();
						PlayerModel.Instance.AddXp(trainCarModel.XpReward).Apply();
						trainCarModel.CreateGoodsRewardData();
						if (delta != null)
						{
							delta.Apply();
						}
						delta = InventoryManager.AddInventoryItem(trainCarModel.RewardId, 1);
					}
				}
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "untimed-order-filled"), req.ItemValue, true);
				break;
			}
			case "num_regions_unlocked":
			{				
				// Unlocks the next N unlockable regions, then flushes the region state once.
				List<RegionDef> regionDefs = RegionManager.GetNextNUnlockableRegions(req.ItemValue);
				foreach (RegionDef regionDef in regionDefs)
				{
					RegionManager.UnlockRegion(regionDef.Id);
				}
				RegionManager.FlushRegionStateChanges();
				break;
			}
			case "good_production_started":
			{
				ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodproductionstarted"), req.ItemValue, true);
				delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
				break;
			}
			case "region_unlocked":
			{
				RegionManager.UnlockRegion(req.ItemId);
				RegionManager.DisableUnlockFlow();
				RegionManager.FlushRegionStateChanges();
				break;
			}
			case "num_fish_caught":
			{
				ActionTracker.Track(ActionTracker.ConstructPath("num-fish-caught"), req.ItemValue, true);
				break;
			}
			case "cat_fed_count":
			{
				ActionTracker.Track(ActionTracker.ConstructPath("catfeeding", req.ItemId), req.ItemValue, true);
				break;
			}
			case "quest_completed":
			{
				ActionTracker.Track("totalquestscompleted", req.ItemValue, true);
				break;
			}
			case "crops_harvested":
			{
				ActionTracker.Track("totalcropsharvested", req.ItemValue, true);
				break;
			}
			case "goods_collected":
			{
				ActionTracker.Track("totalgoodscollected", req.ItemValue, true);
				break;
			}
			case "total_cats_fed":
			{
				ActionTracker.Track("totalcatsfed", req.ItemValue, true);
				break;
			}
			case "buildings_type_cleaned":
			{
				ActionTracker.Track(ActionTracker.ConstructPath("buildings", req.ItemId, "cleaned"), 1, true);
				break;
			}
			case "city_name_changed":
			{
				ActionTracker.Track("citynamechanged", 1, true);
				break;
			}
			case "untimed_order_crate_filled":
			{
				ActionTracker.Track("untimedordercratesfilled", req.ItemValue, true);
				break;
			}
			case "timed_order_crate_filled":
			{
				ActionTracker.Track("timedordercratesfilled", req.ItemValue, true);
				break;
			}
		}

		if (delta != null)
		{
			delta.Apply();
		}
	}

	/// <summary>
	/// Writes a value into the quest manager's session store at path, creating the store if needed.
	/// It then requests a check pass, so quests that depend on the value are evaluated again.
	/// </summary>
	public static void SetSessionState(string path, object value)
	{
		if (questManager == null)
		{
			return;
		}
		if (questManager.SessionStore == null)
		{
			questManager.SessionStore = new Dictionary<string, object>();
		}
		Data.Set(questManager.SessionStore, path, value);
		RunChecks();
	}

	/// <summary>
	/// Called when a queued chain finishes. It reads the questid and phase that
	/// AddToPendingCommandChain put in the chain data, and ignores chains without them.
	/// </summary>
	public static void OnCommandChainComplete(CommandChain commandChain)
	{
		// Mark quest phase as completed
		string questId = commandChain.OptChainData<string>("questid", null);
		string questPhase = commandChain.OptChainData<string>("phase", null);
		if (String.IsNullOrEmpty(questId) || String.IsNullOrEmpty(questPhase))
		{
			return;
		}

		// Quest is definitely "completed" when the command chain completes in this method.
		if(questPhase == "completed")
		{
			// A finished completed-phase chain is what moves the quest to rewards granted.
			MarkQuestAsRewardsGranted(questId);
		}
		else if(questPhase == COMMAND_PHASE_IN_PROGRESS && !GetQuestPhaseCompleted(questId, questPhase))
		{
            BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(questId);
            if(questDef == null)
            {
				logger.Error("Could not find a QuestDef tied to questId '{0}'", questId);
				return;
			}

			// automatically instruct player on how to complete the quest
			SubQuestDef subQuestDefCasted = questDef as SubQuestDef;
			if(subQuestDefCasted != null && subQuestDefCasted.AutoShowStartToaster)
			{
				ShowQuestToaster(questId, subQuestDefCasted.StartToasterStringId);
			}
		}

		// once the quest has reached the completed phase the stored phase completion state is no longer needed
		int index;
		// For phases from completed on, the stored phase data is deleted. Otherwise the phase is
		// recorded as completed, which keeps the in-progress toaster from showing again.
		if (PlayerPrefs.HasKey(questId) && PHASE_INDEX_MAP.TryGetValue(questPhase, out index) && index >= PHASE_INDEX_MAP["completed"])
		{
            PlayerPrefs.DeleteKey(questId);
		}
        else
        {
            SetQuestPhaseCompleted(questId, questPhase, true);
        }
    }
    
	/// <summary>
	/// Phase flags live in the quest's PlayerPrefs data object under the path
	/// phases.&lt;phase&gt;.completed, for example phases.inprogress.completed.
	/// </summary>
	public static bool GetQuestPhaseCompleted(string questId, string questPhase)
	{
		return Data.Opt<bool>(PlayerPrefUtils.GetDataObj(questId), string.Format("{0}.{1}.{2}", "phases", questPhase, "completed"), false);
	}

	/// <summary>
	/// Reads the object, sets the flag and writes the whole object back.
	/// </summary>
	public static void SetQuestPhaseCompleted(string questId, string questPhase, bool completed)
	{
		IDictionary<string, object> questObj = PlayerPrefUtils.GetDataObj(questId);
		Data.Set(questObj, string.Format("{0}.{1}.{2}", "phases", questPhase, "completed"), completed);
		PlayerPrefUtils.SetDataObj(questId, questObj);
	}

	/// <summary>
	/// Returns whether command chains for the quest are still waiting to be queued.
	/// </summary>
	/// <param name="questId"></param>
	/// <returns></returns>
	public static bool QuestHasPendingCommands(string questId)
	{
		foreach(PropertyContainer pendingCmds in pendingCommandChains)
		{
			PropertyContainer cmdChainData = Data.Opt<PropertyContainer>(pendingCmds, COMMAND_CHAIN_DATA_KEY, null);
			if (cmdChainData == null)
				continue;
			string pendingId = Data.Opt<string>(cmdChainData, "questid", null);
			if(string.IsNullOrEmpty(pendingId))
				continue;
			if(pendingId == questId)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// True only while the world's current action is a command chain for this quest.
	/// </summary>
	public static bool QuestHasActiveCommands(string questId)
	{
		WorldState worldState = KittyGameStateController.Instance.CurrentState as WorldState;
		if (worldState != null && worldState.ActionStateMachine.CurrentState is CommandChainExecutionAction)
		{
			string activeQuestId = worldState.ActionStateMachine.CurrentState.OptStateData<string>("questid", null);
			return activeQuestId == questId;
		}
		return false;
	}

	/// <summary>
	/// Shows the quest toaster for sub quests only, with the title defaulting to new-quest. A tap
	/// callback that opens the quest details is added only in the world state when no popups are
	/// queued.
	/// </summary>
	public static void ShowQuestToaster(string questId, string toasterStringId, string toasterIconId = null, string toasterTitleStringId = null)
	{
		if (string.IsNullOrEmpty(questId))
		{
			logger.Error("questId was null or empty!");
			return;
		}
		BaseQuestDef questDef = GetQuestDef<BaseQuestDef>(questId);
		if (questDef == null)
		{
			logger.Error("Could not find a QuestDef tied to questId '{0}'", questId);
			return;
		}
		SubQuestDef subQuestDef = questDef as SubQuestDef;
		if (subQuestDef == null)
		{
			logger.Error("Quest is not a subquest with questId '{0}'", questId);
			return;
		}

		PropertyContainer toasterData = new PropertyContainer();
		toasterData.Add("quest_id", questId);
		toasterData.Add("title_id", !string.IsNullOrEmpty(toasterTitleStringId) ? toasterTitleStringId : "new-quest");
		if (KittyGameStateController.Instance.CurrentState is WorldState && PopupManager.Queue.GetQueueCount() == 0)
		{
			Action onTapCallback = () =>
			{
				QuestLogSubQuestView subQuestView = WorldUI.Instance.QuestLogView.GetSubQuestView(questId);
				// Details open only when the sub quest's view exists and is not already selected.
				if (subQuestView != null && !subQuestView.Selected)
				{
					WorldUI.Instance.QuestLogView.ShowQuestDetails(questId, null);
				}
			};
			toasterData.Add("on_tap_callback", onTapCallback);
		}
		ToasterManager.Instance.ShowToaster(ToasterTypes.QUEST, toasterData);
	}

	/// <summary>
	/// Moves the quest to rewards granted through SetQuestState, so the caches and the event stay
	/// in sync. Unknown quests are ignored.
	/// </summary>
	public static void MarkQuestAsRewardsGranted(string questId)
	{
		IDictionary<string, object> questState = questManager.GetQuestState(questId);
		if (questState != null)
		{
			SetQuestState(questId, questState, PHASE_INDEX_MAP["rewardsgranted"]);
		}
	}

	/// <summary>
	/// Currency and XP rewards are scaled by their kitten bonus and rounded up; other items keep
	/// their base value.
	/// </summary>
	public static int GetBonusModifiedRewardValue(string itemId, int baseValue)
	{
		ItemDef matchingDef = ItemManager.GetItemDef(itemId);
		switch (matchingDef.Type)
		{
			case ItemDef.ItemType.Currency:
				return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseValue, "kitten-bonus-quest-coin");
			case ItemDef.ItemType.XP:
				return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseValue, "kitten-bonus-quest-xp");
			default:
				return baseValue;
		}
	}

	/// <summary>
	/// Turning this on flushes pending chains immediately when in the world state; turning it off
	/// only stops new queuing.
	/// </summary>
	public static bool RunCommandChains
	{
		get
		{
			return runCommandChains;
		}
		set
		{
			runCommandChains = value;
			if(runCommandChains)
			{
				QueuePendingCommandChainActions();
			}
		}
	}
	
	/// <summary>
	/// Returns null for unknown badge ids.
	/// </summary>
	public static QuestBadgesDef GetQuestBadgeDef(string questBadgeDefId)
	{
		QuestBadgesDef def;
		if(questBadgeDefMap.TryGetValue(questBadgeDefId, out def))
		{
			return def;
		}
		return null;
	}
}
}
