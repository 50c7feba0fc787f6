using System;
using System.Collections;
using System.Collections.Generic;
using gs;
using gs.log;
using Kitty.Managers;

namespace Kitty.DataModel
{
	/// <summary>
	/// Represents a linked list (or rather, a doubly linked-list) of SubQuest models, since only sequential quests may be linked to each other.
	/// This is used by the EpicQuestModel.
	/// Assumptions
	/// - each sub quest chain will have ONE root, and ONE end (the active one).
	/// </summary>
	public class SubQuestChainModel : IEnumerable<SubQuestModel>
	{
		private EpicQuestDef.SubQuestChainDef subQuestChainDef;
		
		private SubQuestModel root;

		public SubQuestChainModel(EpicQuestDef.SubQuestChainDef subQuestChainDef)
		{
			// The chain is built backward from the end def to the root. If either def is missing,
			// root stays null and the chain is empty: Count 0, IsCompleted true, Active null.
			this.subQuestChainDef = subQuestChainDef;
			SubQuestDef rootDef = KittyQuestManager.GetQuestDef<SubQuestDef>(subQuestChainDef.QuestChainStartId);
			SubQuestDef endDef = KittyQuestManager.GetQuestDef<SubQuestDef>(subQuestChainDef.QuestChainEndId);

			if (rootDef == null || endDef == null)
			{
				logger.Error("The start or end quest def could not be found!");
				return;
			}

			root = new SubQuestModel(rootDef);
			// Reference comparison. Same def means a one-node chain with no links.
			if (rootDef != endDef)
			{
				SubQuestModel end = new SubQuestModel(endDef);
				CreateSubQuestChain(root, end);
			}
		}

		/// <summary>
		/// Recursively builds the sequential linked list of subquests by finding the unlock requirement quest
		/// and creating an instance of its model, and simultaneously linking it to the end node.
		/// Note that a unlock requirement quest (ex. B) could not be null, because each sub quest
		/// should have an unlock requirement quest.
		/// </summary>
		/// <param name="root">Root.</param>
		/// <param name="node">Node.</param>
		public void CreateSubQuestChain(SubQuestModel root, SubQuestModel node)
		{
			// This node is the quest's next node, and we are done.
			// Do not instantiate a model of this quest because we will do it next iteration.
			if (node.UnlockReqSubQuestDef == root.Def)
			{
				// The node right after root links to the existing root model instead of creating a
				// second one.
				node.Prev = root;
				root.Next = node;
				return;
			}

			// Precondition: following unlock requirements back from the end must reach the root
			// def. A null requirement along the way throws inside the SubQuestModel constructor.
			// Recursion depth equals chain length.
			SubQuestModel unlockReqSubQuestModel = new SubQuestModel(node.UnlockReqSubQuestDef);
			node.Prev = unlockReqSubQuestModel;
			unlockReqSubQuestModel.Next = node;

			// Repeat on the previous node.
			CreateSubQuestChain(root, node.Prev);

		}

		/// <summary>
		/// Recursively finds the active sub quest model node.
		/// </summary>
		/// <returns>The active sub quest model.</returns>
		/// <param name="node">Node.</param>
		public SubQuestModel FindActiveSubQuestModel(SubQuestModel node)
		{
			if (node == null)
			{
				logger.Info ("FindActiveSubQuestModel could not find an active sub quest.");
				return null;
			}

			// If the quest is locked, we may want the PREVIOUS quest if this is the first in the
			// sub quest chain. This is mostly a design decision.
			if (KittyQuestManager.IsQuestUnlocked(node.Def.Id) && !KittyQuestManager.IsQuestCompleted(node.Def.Id))
			{
				// This is the first node, walking from root, that is unlocked but not completed.
				// Null when every node is locked or completed.
				return node;
			}

			return FindActiveSubQuestModel(node.Next);
		}

		/// <summary>
		/// Recursively finds the active completed sub quest model node.
		/// Assumption is that there is only ONE completed quest and it may be before or on the active quest.
		/// </summary>
		/// <returns>The active sub quest model.</returns>
		/// <param name="node">Node.</param>
		public SubQuestModel FindActiveCompletedSubQuestModel(SubQuestModel node)
		{
			if (node == null)
			{
				logger.Info ("FindActiveCompletedSubQuestModel could not find an active completed sub quest.");
				return null;
			}

			// If the quest is locked, we may want the PREVIOUS quest if this is the first in the
			// sub quest chain. This is mostly a design decision.
			if (KittyQuestManager.IsQuestCompleted(node.Def.Id))
			{
				// Either the next node is null (this is the end the sequential quest chain).
				// or, if there is a next node, only show where the quest is NOT started.
				if (node.Next == null || node.Next.CurrentState <= 0)
				{
					// A state of zero or below counts as not started. So this is the last
					// completed node before an unstarted one, or the end when it is completed.
					return node;
				}
			}

			return FindActiveCompletedSubQuestModel(node.Next);
		}

		/// <summary>
		/// Returns the Sub Quest Chain Definition.
		/// </summary>
		public EpicQuestDef.SubQuestChainDef SubQuestChainDef
		{
			get { return subQuestChainDef; }
		}

		/// <summary>
		/// Returns the start of the chain.
		/// </summary>
		public SubQuestModel Root
		{
			get { return root; }
		}

		/// <summary>
		/// Returns the count of total SubQuestModels in this list.
		/// </summary>
		public int Count
		{
			get
			{
				// Walks the whole list on every call, so loops using Count or the indexer are
				// quadratic.
				var current = Root;
				int count = 0;
				while (current != null)
				{
					count++;
					current = current.Next;
				}
				return count;
			}
		}

		/// <summary>
		/// Only counts SubQuestModels that are marked visible.
		/// </summary>
		public int VisibleCount
		{
			get
			{
				var current = Root;
				int count = 0;
				while (current != null)
				{
					if (current.Def.Visible)
					{
						count++;
					}
					current = current.Next;
				}
				return count;
			}
		}

		/// <summary>
		/// Index operator, returns the requested node at a particular index.
		/// </summary>
		/// <param name="index">Index of node.</param>
		public SubQuestModel this[int index]
		{
			get
			{
				// Negative indexes throw. Lookup walks from root, so it costs up to index steps.
				if (index < 0 || index > Count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Index out of bounds.");
				}

				int count = 0;
				var current = Root;

				while (current != null)
				{
					if (count == index)
					{
						return current;
					}

					count++;
					current = current.Next;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the LATEST SubQuestModel that should be completed (or being completed)
		/// </summary>
		public SubQuestModel Active
		{
			get { return FindActiveSubQuestModel(root); }
		}

		/// <summary>
		/// Returns the LATEST SubQuestModel that has been completed.
		/// </summary>
		public SubQuestModel ActiveCompleted
		{
			get { return FindActiveCompletedSubQuestModel(root); }
		}

		/// <summary>
		/// Returns the count of COMPLETED SubQuestModels.
		/// </summary>
		public int CompletedSubQuestModels
		{
			get
			{
				int completedSubQuestModels = 0;
				var current = root;
				while (current != null)
				{
					// Completion is queried live from the manager on every call.
					if (KittyQuestManager.IsQuestCompleted(current.Def.Id))
					{
						completedSubQuestModels++;
					}
					current = current.Next;
				}
				return completedSubQuestModels;
			}
		}

		/// <summary>
		/// Returns the count of COMPLETED SubQuestModels that are VISIBLE.
		/// </summary>
		public int VisibleCompletedSubQuestModels
		{
			get
			{
				int completedSubQuestModels = 0;
				var current = root;
				while (current != null)
				{
					if (KittyQuestManager.IsQuestCompleted(current.Def.Id) && current.Def.Visible)
					{
						completedSubQuestModels++;
					}
					current = current.Next;
				}
				return completedSubQuestModels;
			}
		}

		/// <summary>
		/// Returns whether this chain has been completed.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				// An empty chain reports completed.
				var temp = root;
				while (temp != null)
				{
					if (!KittyQuestManager.IsQuestCompleted(temp.Def.Id))
					{
						return false;
					}

					temp = temp.Next;
				}
				return true;
			}
		}

		public override string ToString()
		{
			string description = string.Empty;
			SubQuestModel active = Active;
			var temp = root;
			while (temp != null)
			{
				// Show possible display options
				// -> (Unlocked -> Coming Soon)
				// (x)->(Complete)
				// (x)->(Claim -> Complete)
				if (temp == active)
				{
					description += String.Format("|{0}|", temp.ToString());
				}
				else
				{
					description += String.Format("({0})", temp.ToString());
				}

				temp = temp.Next;
				if (temp != null)
				{
					// After each node, "(x)" marks a completed node and "->" one still open. The
					// active node is shown in bars, e.g. "[ (A)(x)|B|->(C) ]".
					if (KittyQuestManager.IsQuestCompleted(temp.Prev.Def.Id))
					{
						description += "(x)";
					}
					else
					{
						description += "->";
					}
				}
			}

			return String.Format("[ {0} ]", description);
		}
	
		// IEnumerable implementation
		public IEnumerator<SubQuestModel> GetEnumerator() {
			return new SubQuestModelEnumerator(root);
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// IEnumerator implementation
		/// </summary>
		private class SubQuestModelEnumerator : IEnumerator<SubQuestModel> {
			private SubQuestModel root;
			public SubQuestModelEnumerator(SubQuestModel root) {
				this.root = root;
			}
			
			public SubQuestModel Current {
				get;
				private set;
			}
			
			object IEnumerator.Current {
				get{ return Current; }
			}
			
			public void Dispose() {
				this.root = null;
			}
			
			public bool MoveNext() {
				// A null Current means not yet started, so the first MoveNext yields root.
				Current = (Current == null ? root : Current.Next);
				return Current != null;
			}
			
			public void Reset() {
				Current = null;
			}
		}
		
		private static Logger logger = LoggerFactory.GetLogger<SubQuestChainModel>();
	}
}
