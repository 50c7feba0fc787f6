/*
 * Repairs started quests whose seek-find item requirements can no longer be met because too few
 * reward-carrying debris remain in the world. AutoRunStatePatrol reads a comma-separated list of
 * requirement ids from command data. For each started quest without pending or active commands, it
 * checks each listed requirement tied to a seek-find item. Any shortfall is granted to quest
 * inventory and tracked as if the debris had been collected.
 */
using System.Linq;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Tracking;

namespace Kitty.Command
{
	public class FinishBrokenSeekFindCommand : BaseCommand
	{
		private const string QUEST_COMPLETE_REQ_KEY = "quest-completion-ids";
		/// <summary>
		/// Starts empty, so absent or empty data leaves zero ids and the command completes early.
		/// </summary>
		private string[] completeReqsToCheck = new string[] {};

		public FinishBrokenSeekFindCommand() : base() { }

		public override void Start() { }

		public override void AutoRunStatePatrol()
		{
			WorldState state = KittyGameStateController.Instance.CurrentState as WorldState;
			// Requires a WorldState whose world is initialized; a null state or any other state
			// type completes immediately.
			if (!(state?.WorldInitialized ?? false))
			{
				Complete();
				return;
			}

			string questReqs = gs.data.Data.Opt<string>(data, QUEST_COMPLETE_REQ_KEY, string.Empty);

			if (!string.IsNullOrEmpty(questReqs))
			{
				completeReqsToCheck = questReqs.Split(',');
			}

			if (completeReqsToCheck.Length == 0)
			{
				Complete();
				return;
			}

			var activeQuests = KittyQuestManager.GetQuestsInState((int)QuestState.QuestStarted);

			foreach (var questId in activeQuests)
			{
				// if the quest has commands it's pretty likely that this issue is being handled
				if (KittyQuestManager.QuestHasPendingCommands(questId) || KittyQuestManager.QuestHasActiveCommands(questId))
				{
					continue;
				}

				// look at whether it has more seek finds to go.
				var questDef = KittyQuestManager.GetQuestDef<BaseQuestDef>(questId);
				foreach (var index in questDef.CompletionReqList)
				{
					// Only requirements whose RequirementId appears in the configured list are
					// examined.
					if(System.Array.IndexOf(completeReqsToCheck, index.RequirementId) == -1)
					{
						continue;
					}

					// only really interested in item-based reward locations
					if (string.IsNullOrEmpty(index.ItemId))
					{
						continue;
					}

					string itemId = index.ItemId;

					var itemDef = ItemManager.GetItemDef(itemId);

					if (itemDef.ItemQuestFlag != ItemDef.QuestFlag.SeekFind)
					{
						continue;
					}

					// this is a seek-find with a missing reward location

					var playerCount = KittyQuestManager.GetCompletionReqProgressValue(questId, index.Id);

					var debrisBuildings = BuildingManager.GetBuildingsOfType(typeof(DebrisBuilding));
					var worldDebrisCount = debrisBuildings.Count(x => ((DebrisBuilding)x).DebrisRewardItemId == itemId);

					// The required ItemValue minus the player's progress minus the matching debris
					// still in the world; e.g. needs 10, progress 6 and 2 debris left gives 2
					// missing.
					var missingCount = index.ItemValue - playerCount - worldDebrisCount;

					if (missingCount > 0)
					{
						logger.Error("{0} is in a broken state. {1} {2}'s are missing from the world. FinishBrokenSeekFindCommand will fix", questId, missingCount, itemId);
						// Grants exactly the missing count to this quest's inventory, and Apply
						// commits it.
						InventoryManager.AddQuestInventoryItem(itemId, missingCount, questId).Apply();

						// apply trackings as if they collected the debris
						ActionTracker.Track("totaldebriscleared", missingCount);
						ActionTracker.Track(ActionTracker.ConstructPath("debrislootcollected", "unknown"), missingCount);
					}

				}
			}

			Complete();

			return;
		}
	}
}
