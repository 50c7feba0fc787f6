using System;
using Kitty.Managers;

namespace Kitty.DataModel
{
	/// <summary>
	/// This model contains the current epic quest, if any, that needs to be viewed/updated/etc.
	/// Since we'll have the same UI for both Classic and Epic quests, it's easier to use one model.
	/// Somewhat a facade to the <see cref="EpicQuestModel"/>.
	/// </summary>
	public class ActiveEpicQuestModel
	{
		private EpicQuestModel currentEpicQuestModel;
		private EpicQuestModel newEpicQuestModel;
		private bool hasNewEpicQuest;
		
		public Action<ActiveEpicQuestModel, OnUpdateEventArgs> OnUpdate;
		
		/// <summary>
		/// Subscribes to static manager events, which keep this instance reachable and updating
		/// until Dispose unsubscribes.
		/// </summary>
		public ActiveEpicQuestModel( EpicQuestDef initialEpicQuestDef )
		{
			if ( initialEpicQuestDef != null )
			{
				currentEpicQuestModel = new EpicQuestModel( initialEpicQuestDef );
			}

			// Attach listeners.
			KittyQuestManager.OnQuestStateChanged += OnQuestStateChanged;
			KittyQuestManager.OnChecksRun += OnChecksRun;
		}

		/// <summary>
		/// Unsubscribes the same handlers added in the constructor. Listeners on OnUpdate are
		/// dropped too.
		/// </summary>
		public void Dispose()
		{
			currentEpicQuestModel = null;

			KittyQuestManager.OnQuestStateChanged -= OnQuestStateChanged;
			KittyQuestManager.OnChecksRun -= OnChecksRun;
			OnUpdate = null;
		}

		public void OnQuestStateChanged( object sender, EventArgs e )
		{
			Update();
		}

		public void OnChecksRun()
		{
			Update();
		}

		public void Update( bool dispatchEvent = true )
		{
			UpdateEpicQuestModel();

			if ( dispatchEvent && OnUpdate != null )
			{
				// Regular refreshes pass false. Only DispatchModelSwapEvent passes true.
				OnUpdate( this, new OnUpdateEventArgs( false ) );
			}
		}

		private void UpdateEpicQuestModel()
		{
			// With no current model there is nothing to compare against, so no new quest is ever
			// flagged here.
			if ( currentEpicQuestModel == null )
			{
				return;
			}

			EpicQuestDef newActiveEpicQuestDef = KittyQuestManager.FindActiveEpicQuestDef();
			bool foundNewActiveQuest = false;

			// Cur active quest is not null, but new one is.
			if ( newActiveEpicQuestDef == null )
			{
				// The current quest going away with no replacement also counts as a change. The
				// pending model is then null.
				foundNewActiveQuest = true;
			}
			// New quest defs differ.
			else if ( currentEpicQuestModel.Def.Id != newActiveEpicQuestDef.Id )
			{
				foundNewActiveQuest = true;
			}

			// Create new model for new quest.
			if ( foundNewActiveQuest )
			{
				// The flag stays set until SwapActiveQuestModel clears it. Each later update while
				// it is set builds a fresh pending model.
				hasNewEpicQuest = true;
				newEpicQuestModel = newActiveEpicQuestDef != null ? new EpicQuestModel( newActiveEpicQuestDef ) : null;
			}
		}

		/// <summary>
		/// Allows you to swap out the current quest for the new one. If you want to flip to the new
		/// epic quest, you can querry HasNewEpicQuest.
		/// </summary>
		public void SwapActiveQuestModel()
		{
			// Does some internal checks.
			UpdateEpicQuestModel();
			
			if ( this.currentEpicQuestModel == null )
			{
				this.currentEpicQuestModel = newEpicQuestModel;
			}
			else if ( newEpicQuestModel == null )
			{
				this.currentEpicQuestModel = null;
			}
			else
			{
				this.currentEpicQuestModel = newEpicQuestModel;
				this.newEpicQuestModel = null;
			}

			// Cleared after every swap, even when no change was pending.
			hasNewEpicQuest = false;
		}

		/// <summary>
		/// Kept separate from the swap so the caller decides when listeners see the change.
		/// Listeners get true here.
		/// </summary>
		public void DispatchModelSwapEvent()
		{
			if ( OnUpdate != null )
			{
				OnUpdate( this, new OnUpdateEventArgs( true ) );
			}
		}

		public EpicQuestModel EpicQuestModel
		{
			get { return currentEpicQuestModel; }
		}

		public EpicQuestDef EpicQuestDef
		{
			get { return currentEpicQuestModel != null ? currentEpicQuestModel.Def : null; }
		}

		public string EpicQuestId
		{
			get { return EpicQuestDef != null ? EpicQuestDef.Id : null; }
		}

		public bool HasNewEpicQuest {
			get { return hasNewEpicQuest; }
		}

		public class OnUpdateEventArgs : EventArgs
		{
			public OnUpdateEventArgs( bool activeEpicQuestChanged )
			{
				ActiveEpicQuestChanged = activeEpicQuestChanged;
			}

			public bool ActiveEpicQuestChanged { get; private set; }
		}
	}
}
