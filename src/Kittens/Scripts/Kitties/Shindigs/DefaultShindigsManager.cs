/*
 * Tracks which configured shindigs are in which date phase, loads a controller for each one that
 * leaves the inactive phase, and shows or hides their world views. Construction reads the
 * definitions from config and saved state from game state, and puts every enabled entry in the
 * inactive list. Init builds a task group that loads controllers for entries already past
 * inactive, and it hooks the per-frame update. OnUpdate does nothing until LoadView has set a
 * world. Phase moves, controller loads and unloads, and view loads all share the phase lists, the
 * controller store and the list of loaded views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Services;
using Kitty.Timing;
using UnityEngine;

namespace Kitty.Shindigs
{
	public class DefaultShindigsManager : IShindigsManager
	{
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<DefaultShindigsManager>();

		public const string DEF_CONFIG_PATH = "shindigs";
		public const string MODEL_STATE_PATH = "world.shindigs";

		private readonly IUpdateProvider updateProvider;
		/// <summary>
		/// Ids whose controller LoadView was called, so UnloadView and UnloadController unload only
		/// those views.
		/// </summary>
		private readonly IList<string> shindigsWithLoadedViews = new List<string>();
		private readonly ShindigControllerStore controllerStore;

		private ShindigsDef def;
		private ShindigsModel model;
		/// <summary>
		/// Maps each phase to the ids currently in it. Inactive is created up front; other phase
		/// keys appear only when SetPhase first adds an id to them.
		/// </summary>
		private IDictionary<ShindigDateRange.Phase,IList<string>> shindigsByPhase;
		private World currentWorld;
		private bool currentWorldIsLocal;

		public DefaultShindigsManager(IUpdateProvider updateProvider)
		{
			this.updateProvider = updateProvider;
			this.def = new ShindigsDef(KittyDataManager.Config.Opt(DEF_CONFIG_PATH, (IDictionary<string,object>)null));
			// Saved per-shindig state lives under world.shindigs; when it is missing, an empty
			// object is used so the model always has data.
			this.model = new ShindigsModel(KittyDataManager.State.GetOSD<IDictionary<string,object>>(MODEL_STATE_PATH, (Dictionary<string, object>)Data.Obj()));
			this.controllerStore = new ShindigControllerStore(def.Entries);
			// Only enabled entries start here, so entries turned off in config are never tracked
			// or loaded.
			this.shindigsByPhase = new Dictionary<ShindigDateRange.Phase, IList<string>>() {
				{ ShindigDateRange.Phase.Inactive, def.Entries.Where(kvp=>kvp.Value.Enabled).Select(kvp=>kvp.Key).ToList() }
			};
		}

		/// <summary>
		/// Every phase list except Inactive, i.e. shindigs whose controllers have finished loading.
		/// </summary>
		private IEnumerable<KeyValuePair<ShindigDateRange.Phase,IList<string>>> ActiveShindigs { get {
			return shindigsByPhase.Where(kvp=>kvp.Key != ShindigDateRange.Phase.Inactive);
		} }

		/// <summary>
		/// The update is unhooked first so no tick runs against the nulled fields. SetPhase checks
		/// for null, so a controller load that completes after this leaves the phase map alone.
		/// </summary>
		public void Dispose()
		{
			if (this.updateProvider != null) {
				this.updateProvider.Update -= OnUpdate;
			}
			this.shindigsByPhase = null;
			UnloadView();
			this.controllerStore.Dispose();
			def.SafeDispose();
			def = null;
			model.SafeDispose();
			model = null;
		}

		/// <summary>
		/// If the feature is off, this returns a finished task and never subscribes to updates, so
		/// OnUpdate never runs.
		/// </summary>
		public IAsyncTask Init()
		{
			if (!def.Enabled) {
				return new AutoCompleteTask();
			}

			this.updateProvider.Update += OnUpdate;
			var now = this.updateProvider.Now;
			var inactiveShindigs = shindigsByPhase[ShindigDateRange.Phase.Inactive];
			// Entries are grouped by their phase at the current time; disabled ones report
			// Inactive and are skipped. Each remaining id is taken out of the inactive list, and a
			// load is queued whose completion records its phase through OnControllerLoaded.
			var task = new AsyncTaskGroup(
				def.Entries
					.GroupBy(entry=>entry.Value.GetPhase(now))
					.Where(group=>group.Key != ShindigDateRange.Phase.Inactive)
					.SelectMany(group=>group.Select(kvp => {
						logger.Debug("Shindig [{0}]: Controller will be loaded in init", kvp.Key);
						inactiveShindigs.Remove(kvp.Key);
						var loadTask = this.controllerStore.LoadController(kvp.Key);
						loadTask.TaskCompleted += _=>this.OnControllerLoaded(kvp.Key, kvp.Value, loadTask.Controller, group.Key);
						loadTask.TaskError += _=>this.OnControllerLoadFailed(kvp.Key, loadTask.AsyncTaskError);
						return (IAsyncTask)loadTask;
					}))
			);
			// Each subtask's own error handler logs its failure through OnControllerLoadFailed.
			task.SubtaskFailureBehavior = AsyncTaskGroup.FailureBehavior.Never;
			return task;
		}

		/// <inheritDoc />
		public IEnumerable<string> GetWorldAssets(WorldModel worldModel, bool isLocal)
		{
			// Ids without a loaded controller add nothing. The non-local world state for the id
			// and a null world are always passed.
			return ActiveShindigs.SelectMany(kvp =>
				kvp.Value.SelectMany(id => {
					IShindigController controller;
					return !this.controllerStore.TryGetController(id, out controller) ?
						Enumerable.Empty<string>() :
						controller.GetWorldAssets(
							new WorldViewParams(null, GetNonLocalState(worldModel, id), kvp.Key)
						);
				})
			);
		}

		/// <summary>
		/// A null world throws. A second call without UnloadView logs an error and unloads first.
		/// Local worlds pass null state; other worlds pass the state stored under
		/// shindigs.&lt;id&gt;. Only ids whose controller has finished loading get a view and are
		/// recorded.
		/// </summary>
		public void LoadView(World world, bool isLocal)
		{
			if (world == null) {
				throw new ArgumentNullException("world");
			} else if (this.currentWorld != null) {
				logger.Error("Attempted to load shindigs more than once; attempting to work around by forcing an immediate unload");
				UnloadView();
			}
			this.currentWorld = world;
			this.currentWorldIsLocal = isLocal;
			foreach(var pair in ActiveShindigs) {
				foreach(var id in pair.Value) {
					IShindigController controller;
					if(this.controllerStore.TryGetController(id, out controller) && controller != null) {
						logger.Debug("Shindig [{0}]: Loading world view at phase {1}", id, pair.Key);
						controller.LoadView(new WorldViewParams(world, isLocal ? null : GetNonLocalState(world.Model, id), pair.Key));
						this.shindigsWithLoadedViews.Add(id);
					}
				}
			}
		}

		/// <summary>
		/// Without a current world this does nothing. Otherwise it clears the world first, which
		/// stops OnUpdate, then unloads every recorded view and empties the record.
		/// </summary>
		public void UnloadView()
		{
			if (this.currentWorld == null) {
				return;
			}
			this.currentWorld = null;
			foreach(var id in this.shindigsWithLoadedViews) {
				IShindigController controller;
				if(this.controllerStore.TryGetController(id, out controller) && controller != null) {
					logger.Debug("Shindig [{0}]: Unloading world view", id);
					controller.UnloadView();
				}
			}
			this.shindigsWithLoadedViews.Clear();
		}

		/// <summary>
		/// Returns the first Active controller whose user is eligible, still has goals and has a
		/// world marker. Returns null if there is none or no id has ever reached Active.
		/// </summary>
		public IShindigController GetActiveShindigControllerForCameraTargeting()
		{
			if (!this.shindigsByPhase.ContainsKey(ShindigDateRange.Phase.Active)) {
				return null;
			}
			foreach(var id in this.shindigsByPhase[ShindigDateRange.Phase.Active]) {
				IShindigController controller;
				if(this.controllerStore.TryGetController(id, out controller) && controller != null
					&& controller.UserIsEligible && !controller.UserHasCompletedAllGoals
					&& controller.WorldMarkerTransform != null)
				{
					return controller;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends the id to the phase's list, creating the list on first use, and does nothing
		/// after Dispose. It does not remove the id from its old list; the caller does that.
		/// </summary>
		private void SetPhase(string id, ShindigDateRange.Phase phase)
		{
			if(this.shindigsByPhase != null) {
				IList<string> phaseIds;
				if(!this.shindigsByPhase.TryGetValue(phase, out phaseIds)) {
					phaseIds = new List<string>();
					this.shindigsByPhase[phase] = phaseIds;
				}
				phaseIds.Add(id);
			}
		}

		private void OnUpdate(object sender, Timing.UpdateEventArgs e)
		{
			if (this.currentWorld != null) {
				var now = e.Now;
				// OrderByDescending copies the keys before the loop, so SetPhase can add a new
				// phase key while the loop runs.
				foreach(var group in this.shindigsByPhase.OrderByDescending(x=>x.Key)) {
					// Phase changes are collected and applied after the inner loop, because
					// removing from group.Value inside its foreach would break the enumeration.
					IDictionary<string, ShindigDateRange.Phase> updatedPhases = null;
					foreach(var id in group.Value) {
						var defEntry = def.Entries[id];
						var newPhase = defEntry.GetPhase(now);
						if(newPhase != group.Key) {
							logger.Debug("Shindig [{0}]: transitioning from phase {1} to phase {2}", id, group.Key, newPhase);
							updatedPhases = updatedPhases ?? new Dictionary<string, ShindigDateRange.Phase>();
							updatedPhases[id] = newPhase;
						}
						// The case is chosen by the old phase the id was listed under, not by the
						// new one.
						switch(group.Key) {
						// An inactive id whose dates have started gets a controller load. On
						// completion, OnControllerLoaded records the new phase and, if a world is
						// still loaded, loads the view. Until then the id sits in no phase list.
						case ShindigDateRange.Phase.Inactive:
							if(newPhase != ShindigDateRange.Phase.Inactive) {
								logger.Debug("Shindig [{0}]: Starting controller load at phase {1}", id, newPhase);
								var loadTask = this.controllerStore.LoadController(id);
								var loadedId = id;
								loadTask.TaskCompleted += _ => {
									this.OnControllerLoaded(loadedId, defEntry, loadTask.Controller, newPhase);
									if (this.currentWorld != null) {
										logger.Debug("Shindig [{0}]: Loading world view at phase {1}", loadedId, newPhase);
										loadTask.Controller.LoadView(new WorldViewParams(this.currentWorld, this.currentWorldIsLocal ? null : GetNonLocalState(this.currentWorld.Model, loadedId), newPhase));
										this.shindigsWithLoadedViews.Add(loadedId);
									}
								};
								loadTask.TaskError += _ => this.OnControllerLoadFailed(loadedId, loadTask.AsyncTaskError);
								loadTask.StartTask();
							}
							break;
						// A loaded controller ticks with the new phase. When that phase is
						// Inactive, its view and controller are unloaded.
						default:
							IShindigController controller;
							if(this.controllerStore.TryGetController(id, out controller) && controller != null) {
								controller.Tick(now, e.DeltaTime, newPhase);
								if(newPhase == ShindigDateRange.Phase.Inactive) {
									UnloadController(id, controller);
								}
							}
							break;
						}
					}
					// Changed ids leave their old list. Ids leaving a non-inactive phase go
					// straight into their new list, including Inactive, so a later date can reload
					// them. Ids leaving Inactive wait for OnControllerLoaded.
					if(updatedPhases != null) {
						foreach(var kvp in updatedPhases) {
							group.Value.Remove(kvp.Key);
							if(group.Key != ShindigDateRange.Phase.Inactive) {
								SetPhase(kvp.Key, kvp.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Records the phase, then, unless the manager is disposed, initialises the controller with
		/// its date range, config data and saved state, and registers its model so later changes
		/// are stored under its id.
		/// </summary>
		private void OnControllerLoaded(string id, ShindigsDef.Entry entry, IShindigController controller, ShindigDateRange.Phase phase)
		{
			logger.Debug("Shindig [{0}]: Controller loaded at phase {1}", id, phase);
			SetPhase(id, phase);
			if(model != null) {
				controller.Init(entry.DateRange, entry.Data, model.GetModelData(id));
				model.RegisterModel(id, controller.Model);
			}
		}

		private void OnControllerLoadFailed(string id, AsyncTaskError error)
		{
			logger.Error("Shindig [{0}]: Failed to load controller: {1}", id, error);
		}

		/// <summary>
		/// Unloads the view only if one was recorded, unregisters the model so its state stops
		/// syncing, then has the store dispose the controller and its handle.
		/// </summary>
		private void UnloadController(string id, IShindigController controller)
		{
			if (this.shindigsWithLoadedViews.Contains(id)) {
				logger.Debug("Shindig [{0}]: Unloading world view", id);
				controller.UnloadView();
				this.shindigsWithLoadedViews.Remove(id);
			}
			logger.Debug("Shindig [{0}]: Unloading controller", id);
			this.model.UnregisterModel(id);
			this.controllerStore.UnloadController(id);
		}

		/// <summary>
		/// For example, id "x" reads shindigs.x from the world state; if it is missing, an empty
		/// object is returned.
		/// </summary>
		private IDictionary<string, object> GetNonLocalState(BaseModel worldModel, object id)
		{
			return worldModel.State.Opt<IDictionary<string, object>>(string.Format("shindigs.{0}", id), (Dictionary<string, object>)Data.Obj());
		}

		public IShindigController GetShindigController(string id)
		{
			IShindigController controller = null;
			this.controllerStore.TryGetController(id, out controller);
			return controller;
		}
	}
}
