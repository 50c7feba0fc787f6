using Kitty.Managers;

namespace Kitty.DataModel
{
	/// <summary>
	/// Base model for quests.
	/// This class only contains properties on the quest def and view state information.
	/// This works better as a base for EpicQuestModel, which contains Sub Quest Chains (individual SubQuestChain model),
	/// as well as the Sub Quests inside of those Sub Quest Chains (individual SubQuest model).
	/// </summary>
	public class BaseQuestModel
	{
		protected BaseQuestDef questDef;
		
		/// <summary>
		/// The view state is used by the UI to determine how to visually represent itself.
		/// We want to treat this state as the state that is being currently shown, so this may be different from the actual
		/// quest state at any given time.
		/// For example, even though a subquest is locked, may be transitioning to the unlocked state visually.
		/// </summary>
		protected int currentViewState;
		/// <summary>
		/// The gap between the last and current values is what the UI transitions across.
		/// ResetViewState closes that gap.
		/// </summary>
		protected int lastViewState;
		
		/// <summary>
		/// The view progress is used by the UI to determine how to visually represent itself.
		/// This case is a bit clearer than the view state, since for example, if the current quest is X complete, we should
		/// animate to that percentage complete of progress.
		/// </summary>
		protected float currentViewProgress;
		protected float lastViewProgress;

		public BaseQuestModel(BaseQuestDef questDef)
		{
			this.questDef = questDef;
			// This calls the virtual method before a derived constructor body runs. An override
			// must cope with its own fields still being unset.
			UpdateAndResetViewState();
		}

		public virtual void UpdateAndResetViewState()
		{
			UpdateViewState();
			// Order matters: fetch first, then copy, so last equals current and no transition is
			// pending.
			ResetViewState();
		}

		public virtual void UpdateViewState()
		{
			// A null def leaves state and progress at their defaults of zero.
			if (questDef == null)
			{
				return;
			}

			currentViewState = KittyQuestManager.GetQuestState(questDef.Id);
			currentViewProgress = KittyQuestManager.GetQuestCompletionPercentage(questDef.Id);
		}

		public virtual void ResetViewState()
		{
			lastViewState = currentViewState;
			lastViewProgress = currentViewProgress;
		}

		public int CurrentViewState
		{
			get { return currentViewState; }
			set { currentViewState = value; }
		}

		public int LastViewState
		{
			get { return lastViewState; }
		}

		public float CurrentViewProgress
		{
			get { return currentViewProgress; }
		}

		public float LastViewProgress
		{
			get { return lastViewProgress; }
		}
	}
}
