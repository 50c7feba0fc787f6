/*
 * Swaps an animator's runtime controller when the attached state is entered or updated, and defers
 * the actual swap to the end of the frame. DoTransition picks the controller in this order: the
 * override tracking's return controller, then the asset manager's cached asset, then a synchronous
 * load by resourceId. The deferred step carries parameter values across, plays the configured
 * starting states, unloads the previously tracked load and then dispatches
 * COMPLETED_TRANSITION_EVENT with the animator.
 */
using System.Linq;
using UnityEngine;
using gs.log;
using Core;
using Core.AssetManager;

namespace Core.Animation
{
	/// <summary>
	/// Allows you to switch the controller at a given animation state.
	/// </summary>
	public class SwitchToController : StateMachineBehaviour
	{
		// =====================================================================
		// Data
		// =====================================================================
		public const string COMPLETED_TRANSITION_EVENT = "COMPLETED_TRANSITION_EVENT";
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<SwitchToController>();
		[SerializeField]
		private string resourceId = null;

		[SerializeField]
		private string[] startingStates = null;

		/// <summary>
		/// Set while a deferred switch is queued, so the per-frame update calls queue at most one;
		/// it is reset at the start of the deferred callback.
		/// </summary>
		private bool activelyTransitioning;

		// =====================================================================
		// Overrides
		// =====================================================================

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			DoTransition(animator);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			DoTransition(animator);
		}

		// =====================================================================
		// Event handling
		// =====================================================================

		private void DoTransition(Animator animator)
		{
			if (activelyTransitioning)
			{
				return;
			}

			var overrideInfo = AnimatorControllerOverrideTracking.Get(animator);
			// The tracked return controller takes precedence, and resourceId is only looked up
			// when that is null.
			var controller = (RuntimeAnimatorController)overrideInfo.ReturnToController
				?? AssetManager.AssetManager.Instance.Get<RuntimeAnimatorController>(resourceId);

			// Stays -1 unless this call performs the load itself, and the deferred step uses it to
			// choose between Track and Clear.
			int controllerLoadId = -1;
			if (controller == null)
			{
				logger.Debug("[{0}] Loading animator controller with asset ID {1}", animator.gameObject.name, resourceId);
				SyncAssetLoadResult assetLoadResult = AssetManager.AssetManager.Instance.LoadAssetSync(resourceId);
				if (!assetLoadResult.Success)
				{
					logger.Error("[{0}] Unable to switch to controller with ID {1}: {2}", animator.gameObject.name, resourceId, assetLoadResult.AssetLoadError.Message);
					// On a load failure nothing is queued and the flag stays false, so the next
					// state update tries the load again.
					return;
				}

				controller = AssetManager.AssetManager.Instance.Get<RuntimeAnimatorController>(resourceId);
				controllerLoadId = assetLoadResult.AssetLoadProxy.LoadId;
				logger.Debug("[{0}] Completed loading of asset with ID {1}; tracked as load ID {2}", animator.gameObject.name, resourceId, controllerLoadId);
			}
			else if (overrideInfo.ReturnToController == null)
			{
				logger.Debug("[{0}] Switching to previously loaded controller with asset ID {1}", animator.gameObject.name, resourceId);
			}
			else
			{
				logger.Debug("[{0}] Switching to externally managed controller with name {1}", animator.gameObject.name, overrideInfo.ReturnToController.name);
			}

			// The incoming controller's parameters aren't accessible while the current controller is
			// being marked for unloading, so the current values are scraped into a dictionary.
			if (controller != null)
			{
				activelyTransitioning = true;
				DelayedCallController.WaitForEndOfFrame(() =>
				{
					activelyTransitioning = false;

					// Read before Track or Clear below can replace the tracked load ID.
					int oldControllerId = overrideInfo.LoadId;

					// Mark animator controller for unloading. This may get unloaded or
					// evicted from the cache immediately.
					if (controllerLoadId >= 0)
					{
						// A controller loaded here is recorded under its load ID so that a later
						// switch can unload it by that ID.
						overrideInfo.Track(animator.runtimeAnimatorController, controllerLoadId);
					}
					else
					{
						overrideInfo.Clear();
					}

					// Values are taken from the outgoing controller before the swap. ApplyValue
					// then sets each one by name and type through the Try setters, so parameters
					// the new controller lacks are skipped.
					var oldValues = animator.parameters.ToDictionary(animParam => animParam, animParam => animParam.GetValue(animator));

					animator.runtimeAnimatorController = controller;

					foreach (var p in oldValues)
					{
						p.Key.ApplyValue(animator, p.Value);
					}

					if (startingStates != null && startingStates.Length > 0)
					{
						for (int i = 0; i < startingStates.Length; ++i)
						{
							logger.Debug("[{0}] Starting state for layer {1} is {2}", animator.gameObject.name, i, startingStates[i]);
							// Entry i names the state for layer i, so {"Idle", "Run"} plays Idle
							// on layer 0 and Run on layer 1.
							animator.Play(startingStates[i], i);
						}
					}

					// A zero-time update applies the Play calls and restored parameters without
					// advancing the animation.
					animator.Update(0);

					if (oldControllerId >= 0)
					{
						logger.Debug("[{0}] Unloading animator controller tracked with load ID {1}", animator.gameObject.name, oldControllerId);
						// The old load is released only after the new controller is in place.
						AssetManager.AssetManager.Instance.UnloadAssets(oldControllerId);
					}

					GlobalEventDispatcher.DispatchEvent(COMPLETED_TRANSITION_EVENT, animator);
				});
			}
		}
	}
}
