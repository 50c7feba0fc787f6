using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using Kitty.Managers;

namespace Kitty.DataModel
{
	/// <summary>
	/// Defines the logic for what should happen when an EpicQuestDef is completed.
	/// Also contains helper functions for viewing/analyzing Sub Quest Chains (individual SubQuestChain model)
	/// as well as the Sub Quests inside of each Sub Quest Chain (individual SubQuest model).
	/// </summary>
	public class EpicQuestModel : BaseQuestModel
	{
		// The epic quest's State before it is started (the quest phases locked and available)
		public static class EpicQuestState
		{
			/// <summary>
			/// These mirror QuestState values as ints, so they compare directly with State and
			/// CurrentViewState.
			/// </summary>
			public const int Locked = (int)QuestState.Locked;
			public const int Unlocked = (int)QuestState.Unlockable;
		}

		// Models of the sub quest chains
		private SubQuestChainModel[] subQuestChains;

		public EpicQuestModel(EpicQuestDef epicQuestDef) : base(epicQuestDef)
		{
			// With a null def, subQuestChains stays null. The members that iterate it must not be
			// used.
			if (epicQuestDef == null)
			{
				return;
			}
			
			subQuestChains = new SubQuestChainModel[Def.SubQuestChainList.Count];
			for (int i = 0; i < Def.SubQuestChainList.Count; i++)
			{
				var subQuestChainDef = Def.SubQuestChainList[i];
				subQuestChains[i] = new SubQuestChainModel(subQuestChainDef);
			}

			// Runs again because the base constructor's call happened before the chains existed.
			// This gives chain-based progress with last equal to current.
			UpdateAndResetViewState();
		}

		public override void UpdateViewState()
		{
			base.UpdateViewState();

			// Chains are still null during the base constructor. Otherwise the manager's
			// percentage is replaced by visible completed over visible total: 3 of 4 gives 0.75,
			// and no visible sub quests gives 1.
			if (subQuestChains == null)
			{
				return;
			}

			// Since we'll display visible sub quest completion (and not count the non-visible ones...)
			currentViewProgress = VisibleTotalSubQuests != 0 ? (float) VisibleCompletedSubQuests/(float)VisibleTotalSubQuests : 1;
		}

		/// <summary>
		/// This function checks whether a quest chain is locked. This is used primarily by the UI,
		/// since qualitatively, we want to lock the other epic quests until its siblings are completed.
		/// This is a bit on a rough edge.
		/// </summary>
		/// <param name="subQuestChainModel">The SubQuestChainModel that you'd like to check whether it's locked or not.</param>
		/// <returns>True if locked, false otherwise.</returns>
		public bool IsSubQuestChainLocked(SubQuestChainModel subQuestChainModel)
		{
			// See if there are any sequential locks first.
			SubQuestModel subQuestModel = subQuestChainModel[0];

			// Only check for locks if this is a bonus quest.
			// If it's not a final quest, then it's unlocked.
			if ( !subQuestModel.Def.FinalQuestChainQuest)
			{
				// Only the chain's first sub quest decides this. Chains whose first sub quest is
				// not flagged final are never locked.
				return false;
			}

			// Otherwise, we go through every other quest chain, and check if it's complete.
			// If all are completed, then we can let the player use this 'bonus' chain.
			foreach (var chain in subQuestChains)
			{
				// Ignore ourselves...
				if ( chain == subQuestChainModel )
				{
					// Compared by reference, so the chain passed in must be one of this model's
					// own chains.
					continue;
				}

				if ( !chain.IsCompleted)
				{
					return true;
				}
			}

			// Every other chain is complete, or there are none, so the final chain opens.
			return false;
		}

		/// <summary>
		/// Returns the Epic Quest Definition.
		/// </summary>
		public EpicQuestDef Def
		{
			get { return questDef as EpicQuestDef; }
		}
		
		/// <summary>
		/// Array of the subquest chains.
		/// </summary>
		public SubQuestChainModel[] SubQuestChains
		{
			get { return subQuestChains; }
		}

		/// <summary>
		/// Retreives a collection of all of the SubQuests contained in this EpicQuest.
		/// </summary>
		public IEnumerable<SubQuestModel> AllSubQuests
		{
			// Chains are taken in array order, and each is walked from root to end.
			get { return subQuestChains.SelectMany((chain) => chain); }
		}

		/// <summary>
		/// Retrieves a collection of all of the Quest Ids for itself and any subquests.
		/// </summary>
		public IEnumerable<string> AllQuestIds
		{
			// The epic quest's own id comes first, then the sub quest ids in AllSubQuests order.
			get { return new [] {Def.Id}.Concat( AllSubQuests.Select( (subQuest) => subQuest.Def.Id) ); }
		}

		/// <summary>
		/// Gets the latest state of the epic quest.
		/// </summary>
		public int State {
			// Read live from the manager, unlike the CurrentViewState snapshot.
			get { return KittyQuestManager.GetQuestState (Def.Id); }
		}

		/// <summary>
		/// This is the amount of ALL sub quests from the totality of the sub quest chains.
		/// </summary>
		/// <returns>The total sub quests.</returns>
		public int TotalSubQuests
		{
			get
			{
				// Each chain's Count walks its linked list, so this costs one pass over every sub
				// quest.
				int totalSubQuests = 0;
				for (int i = 0; i < subQuestChains.Length; i++)
				{
					var subQuestChain = subQuestChains[i];
					totalSubQuests += subQuestChain.Count;
				}
				return totalSubQuests;
			}
		}

		/// <summary>
		///  Only quests marked visible will be in the count.
		/// </summary>
		public int VisibleTotalSubQuests
		{
			get
			{
				int visibleTotalSubQuests = 0;
				for (int i = 0; i < subQuestChains.Length; i++)
				{
					var subQuestChain = subQuestChains[i];
					visibleTotalSubQuests += subQuestChain.VisibleCount;
				}
				return visibleTotalSubQuests;
			}
		}

		/// <summary>
		/// This is the amount of ALL completed sub quests from the totality of the sub quest chains.
		/// </summary>
		/// <returns>All completed sub quests.</returns>
		public int CompletedSubQuests
		{
			get
			{
				int totalCompletedSubQuests = 0;
				for (int i = 0; i < subQuestChains.Length; i++)
				{
					var subQuestChain = subQuestChains[i];
					totalCompletedSubQuests += subQuestChain.CompletedSubQuestModels;
				}
				return totalCompletedSubQuests;
			}
		}

		public int VisibleCompletedSubQuests
		{
			get
			{
				int visibleTotalCompletedSubQuests = 0;
				for (int i = 0; i < subQuestChains.Length; i++)
				{
					var subQuestChain = subQuestChains[i];
					visibleTotalCompletedSubQuests += subQuestChain.VisibleCompletedSubQuestModels;
				}
				return visibleTotalCompletedSubQuests;
			}
		}

		/// <summary>
		/// Returns whether this epic quest model has been completed.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				foreach (var subQuestChain in subQuestChains)
				{
					if (!subQuestChain.IsCompleted)
					{
						return false;
					}
				}

				// An epic quest with no chains counts as completed.
				return true;
			}
		}

		public override string ToString()
		{
			string description = String.Format("(EPIC QUEST - '{0}') \n", Def.Id);
			for (int i = 0; i < subQuestChains.Length; i++)
			{
				description += String.Format("({0})" + "=>" + "{1} \n", "Sub Quest Chain " + (i + 1), subQuestChains[i].ToString());
			}
			return description;
		}
	}
}
