/*
 * Drives one building placed in the world. Init restores the building's saved state, links it to
 * its Placeable and associated characters, and from then on the model's state-change event keeps
 * the placeable's animator in step. Construction and repair run on world timers whose ids are
 * stored on the model. Their callbacks move the building from Constructing to Constructed, or from
 * Repairing to a replacement building in the Repaired state. Scaffolding and present prefabs hide
 * the building's renderers and later restore them. Associated characters report model loads and
 * marker changes back here, so building and character animators are synced once every expected
 * character has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;
using Core.AssetManager;
using Kitty.Characters;
using Kitty.Command;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.Visit;
using Kitty.GameStates.WorldViewer.Events;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.Utils;
using gs;
using gs.log;
using Kitty;
using Kitty.Misc;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The attribute guarantees a Placeable on the same GameObject, so the GetComponent call in
	/// Init finds one.
	/// </summary>
	[RequireComponent(typeof(Placeable))]
	public class BaseBuilding : MonoBehaviour, GameStates.World.WorldInteractable.IWorldInteractable
	{
		// This path designates where in their prefab hierarchy building prefabs put their extra prefabs.
		public const string EXTRA_PREFABS_PATH = "Meshes/Mesh/ExtraPrefabs/";

		/// <summary>
		/// Asset ids passed to LoadAndPlayParticleSystem. The unwrap effect plays when construction
		/// finishes, when the present's exit completes and when a repair returns to idle. The
		/// constructed effect plays when the construction timer completes.
		/// </summary>
		public const string BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID = "e2413ace7eddfa1428c9d6f24202eec9";
		public const string BUILDING_CONSTRUCTED_PARTICLE_SYSTEM_ASSET_ID = "fb13bb1e9c3f24788af0e2ef2c8793a9";

		/// <summary>
		/// Asset id that the social help alert code loads asynchronously and then instantiates
		/// during visits.
		/// </summary>
		public const string SOCIAL_HELP_ALERT_ASSET_ID = "HelpInWorldAlert";

		/// <summary>
		/// Name fragment searched for under the building; a match other than the root is destroyed
		/// unless the building is Dirty.
		/// </summary>
		public const string MUCK_TRANSFORM_NAME = "Muck";

		/// <summary>
		/// Animator state names. The idle and idle_active names also serve as the base entries of
		/// the fidget randomizers, whose variants append "-1", "-2" and so on.
		/// </summary>
		public const string ANIM_DEPLOY = "deploy";
		public const string ANIM_IDLE_ACTIVE = "idle_active";
		public const string ANIM_IDLE = "idle";
		public const string ANIM_IDLE_TO_ACTIVE = "idle_to_active";
		public const string ANIM_PICK_UP = "pick_up";
		public const string ANIM_UP = "up";
		public const string ANIM_ACTIVE_TO_COLLECT = "active_to_collect";
		public const string ANIM_COLLECT = "collect";
		public const string ANIM_COLLECT_TO_IDLE = "collect_to_idle";
		public const string ANIM_CELEBRATE = "celebrate";
		public const string ANIM_READY_TO_REPAIR = "ready_to_repair";

		protected Transform cachedTransform;
		protected BaseBuildingModel model;
		protected Placeable placeable;
		protected MeshRenderer placeableMeshRenderer;
		/// <summary>
		/// Each renderer's enabled flag as saved by DisableRenderers; ReturnRenderersToDefaultState
		/// replays it and then empties it.
		/// </summary>
		private Dictionary<Renderer, bool> defaultRendererStates = new Dictionary<Renderer, bool>();
		protected Dictionary<BaseBuildingModel.BuildingStates, string> stateToCutsceneMap = new Dictionary<BaseBuildingModel.BuildingStates, string>();
		protected string buildingType;

		/// <summary>
		/// Public delegates raised with a building as the argument. The repair-complete one is
		/// raised on the old building after its replacement has been created.
		/// </summary>
		public Action<BaseBuilding> BuildingConstructedEvent;
		public Action<BaseBuilding> BuildingRepairedEvent;
		public Action<BaseBuilding> BuildingConstructionTimeCompleteEvent;
		public Action<BaseBuilding> BuildingRepairTimeCompleteEvent;

		/// <summary>
		/// The scaffolding prefab shown while Constructing and the wrapped present shown once
		/// Constructed; each field is null while nothing is on screen.
		/// </summary>
		private BuildingConstructionState buildingConstructionState;
		private BuildingConstructedState buildingConstructedState;
		private GameObject blobShadowGO;

		protected bool isNewBuilding = false;

		/// <summary>
		/// The first counter is the expected number of characters, taken from character
		/// definitions; the second goes up once per load callback. Animator sync waits until the
		/// second reaches the first.
		/// </summary>
		private int numAssociatedCharacters = 0;
		private int numAssociatedCharacterModelsLoaded = 0;
		private HashSet<Character> associatedCharacters = new HashSet<Character>();

		// Associated bounds and box collider data
		private Bounds cachedBounds;
		private BoxCollider boxCollider;
		/// <summary>
		/// Set only when GetBounds found at least one renderer, so a building with no renderers
		/// recomputes its bounds on every call.
		/// </summary>
		private bool boundsCached = false;

		protected BuildingSelectedRing buildingSelectedRing;

		/// <summary>
		/// Weighted pools of animation names, built once in SetupFidgetAnimations from the
		/// FidgetAnimationWeights component.
		/// </summary>
		private WeightedRandomizer<string> idleFidgetRandomizer = new WeightedRandomizer<string>();
		private WeightedRandomizer<string> idleActiveFidgetRandomizer = new WeightedRandomizer<string>();
		private FidgetAnimationWeights fidgetAnimationWeights;

		private bool disposed = false;

		protected Transform extraPrefabsContainer;

		protected static gs.log.Logger logger = LoggerFactory.GetLogger<BaseBuilding>();

		private BuildingRepairVisualProxy buildingRepairingVisualProxy;
		private BuildingRepairVisualProxy buildingRepairedVisualProxy;

		private GameObject socialHelpAlert;
		private AssetLoadProxy socialHelpAlertLoadProxy;

		/// <summary>
		/// A GUID created lazily and used as the default alert id, so show and hide requests for
		/// this building refer to the same alert.
		/// </summary>
		private string buildingAlertId;

		public BaseBuilding()
		{
		}

		/// <summary>
		/// Must run before other members are used, since nearly every method dereferences the
		/// cached transform, placeable and model set here. It registers with BuildingManager,
		/// resolves a saved None state, and resumes any construction or repair in progress before
		/// it attaches the state-change handler.
		/// </summary>
		public virtual void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			this.model = model;
			this.buildingType = buildingType;
			this.isNewBuilding = isNewBuilding;

			cachedTransform = transform;
			extraPrefabsContainer = cachedTransform.Find(EXTRA_PREFABS_PATH);

			// Cache the box collider
			boxCollider = GetComponent<BoxCollider>();

			// Same path as EXTRA_PREFABS_PATH plus "BlobShadow". The shadow is optional and stays
			// null when absent, and the renderer toggling code checks for that.
			Transform shadowTransform = cachedTransform.Find("Meshes/Mesh/ExtraPrefabs/BlobShadow");
			if (shadowTransform != null)
			{
				blobShadowGO = shadowTransform.gameObject;
			}

			// Runs after cachedTransform is assigned, because the weights component is looked up
			// relative to it.
			SetupFidgetAnimations();

			BuildingManager.AddBuilding(this);

			placeable = cachedTransform.GetComponent<Placeable>();
			Renderer placeableRender = placeable.transform.GetComponentInChildren<MeshRenderer>();
			placeableMeshRenderer = (MeshRenderer)placeableRender;

			// If this is a new building there are certain things we don't want to do.
			if (!isNewBuilding && model.BuildingState == BaseBuildingModel.BuildingStates.None)
			{
				// Only a saved building whose state is still None reaches this point. With quests
				// skipped it goes straight to Idling; otherwise the placeable definition's initial
				// state name decides.
				if (PlayerModel.SkipQuests)
				{
					model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
				}
				else
				{
					// Set building state from placeable.
					string placeableInitialBuildingState = placeable.PlaceableModel.InitialBuildingStateId;

					// The name is matched against the enum's names and the index is cast straight
					// to the enum, so this relies on the enum values running 0, 1, 2 in
					// declaration order. An empty name or a negative index falls back to value 0.
					int idx = string.IsNullOrEmpty(placeableInitialBuildingState) ?
						-1 : ObjectUtils.IndexOf(System.Enum.GetNames(typeof(BaseBuildingModel.BuildingStates)), placeableInitialBuildingState);

					BaseBuildingModel.BuildingStates state = (BaseBuildingModel.BuildingStates)(idx < 0 ? 0 : idx);

					// A resolved None is replaced by Idling, so this branch never leaves the state
					// at None.
					model.BuildingState = (state == BaseBuildingModel.BuildingStates.None) ? BaseBuildingModel.BuildingStates.Idling : state;
				}
			}

			// Muck survives Init only for a Dirty building; OnBuildingStateChanged removes it
			// later, once the building reaches Idling.
			if (model.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
				DestroyMuckObject();

			// Cache the number of characters that reside in this building so we can
			// sync the animators once all the models have been loaded.
			CacheNumAssociatedCharacters();

			// If we've been constructing take care of that when we're ready.
			if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && Timer != null)
			{
				// Timer is read through the property, which recovers a saved timer by the model's
				// TimerId. A live timer resumes construction with the remaining time; a missing
				// timer treats construction as finished.
				FastForwardBuildingConstruction();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && Timer == null)
			{
				ForceBuildingConstructed();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructed)
			{
				ForceBuildingConstructed();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repairing && Timer != null)
			{
				FastForwardBuildingRepairing();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repairing && Timer == null)
			{
				// A Repairing building without a timer completes its repair here, which disposes
				// this building and swaps in a replacement placeable before Init returns.
				OnBuildingRepaired(null);
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repaired)
			{
				// An already repaired building only needs its repaired effect, animation and
				// bouncing arrow recreated.
				ShowBuildingRepairedState();
			}

			// Subscribe to building state change event
			Model.BuildingStateChanged += OnBuildingStateChanged;

			// update the building visual to the initial state
			OnBuildingStateChanged(Model);
		}

		/// <summary>
		/// The base dispose should be the last thing called to properly clean up associated event handlers.
		/// </summary>
		public virtual void Dispose()
		{
			// Repeated calls return early, so handlers and alerts are released only once. The
			// timer field is cleared directly rather than through the Timer property, so the
			// model's TimerId and the registered timer stay in place and the getter can recover
			// them.
			if (disposed)
				return;

			// Have to remove the event handlers here cause no guarantee
			// by the time OnDestroy is called that this will be valid.
			if (timer != null)
			{
				// Removing a handler that was never added does nothing, so both callbacks are
				// detached whichever one the timer was started with.
				timer.Complete -= OnBuildingConstructed;
				timer.Complete -= OnBuildingRepaired;
				timer = null;
			}

			placeableMeshRenderer = null;
			Model.BuildingStateChanged -= OnBuildingStateChanged;

			UnregisterAssociatedCharacters();

			DestroySocialHelpAlert();

			disposed = true;
		}

		public void DestroyMuckObject()
		{
			// The search may return the root itself; the root is excluded so this call never
			// destroys the building.
			Transform muckTransform = TransformUtils.FindTransformContainingName(cachedTransform, MUCK_TRANSFORM_NAME, false);
			if (muckTransform != null && muckTransform != cachedTransform)
			{
				Destroy(muckTransform.gameObject);
			}
		}

		private void DestroyBuildingRepairVisualProxy(BuildingRepairVisualProxy proxy)
		{
			// Disposes the proxy first, then destroys only the component and leaves its GameObject
			// in place.
			if (proxy != null)
			{
				proxy.Dispose();
				Destroy(proxy);
				proxy = null;
			}
		}

		private void StopBuildingRepairVisual(BuildingRepairVisualProxy proxy)
		{
			if (proxy != null)
			{
				proxy.StopVisualAndAutoDestroy();
				proxy = null;
			}
		}

		public void Interact(RaycastHit? hit)
		{
			// Forwards to the placeable; ShowBuildingRepairToIdleEffect calls this with null
			// because no raycast hit exists there.
			placeable.Interact(hit);
		}

		#region Fidget Animations
		private void SetupFidgetAnimations()
		{
			// The weights component is optional. Without it both randomizers stay empty and the
			// two fidget play methods return early.
			fidgetAnimationWeights = GameObjectUtils.FindChildComponent<FidgetAnimationWeights>(
					cachedTransform, EXTRA_PREFABS_PATH + "FidgetAnimationWeights");

			if (fidgetAnimationWeights == null)
				return;

			// Entry i of the weight list maps to an animation name: index 0 to the plain name,
			// later indices to a "-i" suffix. For example, weights [70, 20, 10] give idle 70,
			// idle-1 20 and idle-2 10.
			if (fidgetAnimationWeights.IdleFidgetAnimationWeights.Count > 0)
			{
				for (int i = 0; i < fidgetAnimationWeights.IdleFidgetAnimationWeights.Count; i++)
				{
					if (i == 0)
					{
						idleFidgetRandomizer.AddEntry(ANIM_IDLE, fidgetAnimationWeights.IdleFidgetAnimationWeights[i]);
					}
					else
					{
						idleFidgetRandomizer.AddEntry(string.Format("{0}-{1}", ANIM_IDLE, i), fidgetAnimationWeights.IdleFidgetAnimationWeights[i]);
					}
				}
			}
			else
			{
				// An empty list yields one idle entry at weight 100, so every pick returns the
				// plain name and no fidget ever plays.
				idleFidgetRandomizer.AddEntry(ANIM_IDLE, 100f);
			}

			// idle active fidget anims
			if (fidgetAnimationWeights.IdleActiveFidgetAnimationWeights.Count > 0)
			{
				for (int i = 0; i < fidgetAnimationWeights.IdleActiveFidgetAnimationWeights.Count; i++)
				{
					if (i == 0)
					{
						idleActiveFidgetRandomizer.AddEntry(ANIM_IDLE_ACTIVE, fidgetAnimationWeights.IdleActiveFidgetAnimationWeights[i]);
					}
					else
					{
						idleActiveFidgetRandomizer.AddEntry(string.Format("{0}-{1}", ANIM_IDLE_ACTIVE, i), fidgetAnimationWeights.IdleActiveFidgetAnimationWeights[i]);
					}
				}
			}
			else
			{
				idleActiveFidgetRandomizer.AddEntry(ANIM_IDLE_ACTIVE, 100f);
			}
		}

		/// <summary>
		/// Draws from the pool built in SetupFidgetAnimations; the pool has entries only if a
		/// weights component was found.
		/// </summary>
		public string GetRandomIdleFidgetAnimation()
		{
			return idleFidgetRandomizer.GetRandomEntry();
		}

		public string GetRandomIdleActiveFidgetAnimation()
		{
			return idleActiveFidgetRandomizer.GetRandomEntry();
		}
		#endregion

		#region State Changed
		/// <summary>
		/// Setup Updates for state change event
		/// </summary>
		/// <param name="model">Model.</param>
		public virtual void OnBuildingStateChanged(BaseBuildingModel model)
		{
			// NOTE: Since our enum MUST match the state names in the animator controller we convert directly.
			placeable.SetAnimatorPlaceableState(model.BuildingState.ToString());

			// in case timer was exited, destroy muck
			if (model.BuildingState == BaseBuildingModel.BuildingStates.Idling)
			{
				// Also removes muck that Init kept because the building was Dirty at the time.
				DestroyMuckObject();
			}

			// Every state change re-runs the cat-unlock achievement check for the building's
			// primary character, if one exists.
			Character character = CharacterManager.GetPrimaryCharacterAtBuilding(model.Id);
			if (character != null)
			{
				AchievementEvaluationManager.EvaluateCatUnlocked(character.CharacterModel.CharacterId);
			}
		}
		#endregion

		#region Character Callbacks
		public void RegisterAssociatedCharacter(Character character)
		{
			// The guard prevents the handlers from being subscribed twice for the same character.
			if (!associatedCharacters.Contains(character))
			{
				associatedCharacters.Add(character);
				character.MarkerIdChanged += OnCharacterMarkerIdChanged;
				character.LoadedCallback += OnCharacterModelLoaded;
			}
		}

		public void UnregisterAssociatedCharacter(Character character)
		{
			// Remove returns false for an unknown character, so handlers are detached only from
			// characters that were registered.
			if (!associatedCharacters.Remove(character))
				return;

			character.MarkerIdChanged -= OnCharacterMarkerIdChanged;
			character.LoadedCallback -= OnCharacterModelLoaded;
		}

		private void UnregisterAssociatedCharacters()
		{
			// Null entries are skipped. The set is cleared afterwards, so the building keeps no
			// character references after Dispose.
			foreach (Character character in associatedCharacters)
			{
				if (character != null)
				{
					character.MarkerIdChanged -= OnCharacterMarkerIdChanged;
					character.LoadedCallback -= OnCharacterModelLoaded;
				}
			}

			associatedCharacters.Clear();
		}

		public bool HasAssociatedCharacter(Character character)
		{
			return associatedCharacters.Contains(character);
		}

		protected void OnCharacterModelLoaded(string characterId)
		{
			// Finds the character whose definition id matches. A character loaded while the
			// building is Constructing or Constructed is hidden unless its state is StuckIdle, and
			// that load does not trigger a sync.
			bool shouldSyncAnimators = true;
			foreach (Character c in associatedCharacters)
			{
				if (characterId == c.CharacterDef.Id)
				{
					if ((IsConstructingOrConstructed() && c.CharacterModel.CharacterState != "StuckIdle"))
					{
						c.gameObject.SetActive(false);
						shouldSyncAnimators = false;
					}

					// One load is counted per matching callback, and the check below uses >= so
					// extra callbacks still allow a sync. For example, with two expected
					// characters the first load leaves 1 of 2 and no sync; the second reaches 2
					// and starts the coroutine.
					++numAssociatedCharacterModelsLoaded;
					break;
				}
			}

			// if all associated characters animators are loaded in, sync up anims
			if (shouldSyncAnimators && numAssociatedCharacterModelsLoaded >= numAssociatedCharacters)
			{
				// The coroutine runs on the shared MonoBehaviourProxy instead of this component,
				// so deactivating or destroying this building's GameObject does not stop it.
				MonoBehaviourProxy.Instance.StartCoroutine(SyncBuildingAndCharacterAnimations());
			}
		}

		private void OnCharacterMarkerIdChanged(System.Object sender, System.EventArgs e)
		{
			Character c = (Character)sender;

			// Reacts only after every expected character has loaded, and only for a character
			// currently parented under this building.
			if (numAssociatedCharacterModelsLoaded >= numAssociatedCharacters &&
				c.GetComponentInParent<BaseBuilding>() == this)
			{
				SyncAnimatorProperties();
				// Raises the character-loaded parameter, steps every animator by zero time so the
				// change applies immediately, then lowers the parameter again within the same
				// call.
				placeable.TriggerCharacterLoadedParameter(true);

				foreach (var animator in placeable.AllAnimators)
				{
					animator.Update(0f);
				}

				placeable.TriggerCharacterLoadedParameter(false);
			}
		}

		private IEnumerator SyncBuildingAndCharacterAnimations()
		{
			SyncAnimatorProperties();
			placeable.TriggerCharacterLoadedParameter(true);
			// Waiting until the end of the frame lets the animators pick up the raised parameter
			// before all current states restart together, which puts building and characters back
			// in step.
			yield return new WaitForEndOfFrame();

			foreach (var animator in placeable.AllAnimators)
			{
				AnimationUtils.RestartCurrentStates(animator);
			}

			placeable.TriggerCharacterLoadedParameter(false);
		}

		/// <summary>
		/// Anything that sets animator state on the building and building characters
		/// should be done here to ensure its done even when the models load asynchronously.
		/// </summary>
		protected virtual void SyncAnimatorProperties()
		{
			// Virtual so subclasses can set further parameters; both sync paths above call it.
			placeable.SetAnimatorPlaceableState(model.BuildingState.ToString());
		}
		#endregion

		#region Fidget Animation Helpers

		protected bool CanPlayAnimation(string animationName)
		{
			// Checks layer 0 of every character animator. A single animator without the state
			// makes the animation unplayable, and with no character animators the result is true.
			int animHash = Animator.StringToHash(animationName);

			// check if character animator can play animation
			foreach (var animator in placeable.CharacterAnimators)
			{
				if (!animator.HasState(0, animHash))
					return false;
			}

			return true;
		}

		protected void TryPlayAnimation(string animationName, string defaultAnimationName, bool playImmediate = true,
			bool forceStopLoopingAnimation = false, System.Action<string> animationEndCallback = null)
		{
			// The default name is played without being checked.
			string anim = CanPlayAnimation(animationName) ? animationName : defaultAnimationName;
			placeable.PlayAnimation(anim, playImmediate, forceStopLoopingAnimation, animationEndCallback);
		}

		#endregion


		#region Idle Fidget Animations

		public void PlayIdleFidgetAnimation()
		{
			if (fidgetAnimationWeights == null)
				return;

			// Drawing the plain idle name means no fidget plays this time, so the weight at index
			// 0 is the chance of staying in plain idle. For example, weights [70, 30] play idle-1
			// on about 30 percent of calls when the characters have that state.
			string animName = GetRandomIdleFidgetAnimation();

			// only play fidget anims if building has it
			if (animName != ANIM_IDLE)
			{
				if (CanPlayAnimation(animName))
				{
					placeable.PlayAnimation(animName);
				}
			}
		}

		public void PlayIdleActiveFidgetAnimation()
		{
			if (fidgetAnimationWeights == null)
				return;

			// Same scheme as the idle fidget, with idle_active as the base name that plays
			// nothing.
			string animName = GetRandomIdleActiveFidgetAnimation();

			// only play fidget anims if building has it
			if (animName != ANIM_IDLE_ACTIVE)
			{
				if (CanPlayAnimation(animName))
				{
					placeable.PlayAnimation(animName);
				}
			}
		}

		#endregion

		#region Characters

		protected void CacheNumAssociatedCharacters()
		{
			// Counts the character definitions whose associated building id equals this building's
			// id; Init calls this once.
			foreach (CharacterDef characterDef in ItemManager.GetItemDefs<CharacterDef>())
			{
				if (characterDef.AssociatedBuildingId == Id)
				{
					numAssociatedCharacters++;
				}
			}
		}

		public virtual void Placed()
		{
			// A new building arrives here in state None, so its build time comes from the building
			// definition.
			if (model.BuildingState == BaseBuildingModel.BuildingStates.None)
			{
				ConstructBuilding(true);
			}
		}

		public virtual void PickedUp()
		{
			placeable.SetAnimatorPlaceableAction("PickUp");
		}

		#endregion

		#region Collectables

		public virtual bool HasItemsToCollect()
		{
			return false;
		}

		public virtual bool CanCollectItems()
		{
			return false;
		}

		/// <summary>
		/// Try to collect any items this building is containing currently.
		/// </summary>
		/// <returns></returns>
		public virtual bool TryCollectItems()
		{
			return false;
		}

		#endregion

		#region Selection

		public virtual void Selected()
		{
			placeable.Selected();
		}

		public virtual void Deselected()
		{
		}

		public void ShowBuildingSelectedRing(BuildingSelectedRing.States state)
		{
			// The ring size is the larger of cell width and height. Rings come from a pool through
			// Get and go back through Return in HideBuildingSelectedRing.
			buildingSelectedRing = BuildingSelectedRing.Get(placeable.CachedTransform.position, Math.Max(placeable.CellWidth, placeable.CellHeight));
			buildingSelectedRing.SetState(state);
		}

		public void SetBuildingSelectedRingState(BuildingSelectedRing.States state)
		{
			if (buildingSelectedRing != null)
				buildingSelectedRing.SetState(state);
		}

		public void HideBuildingSelectedRing()
		{
			BuildingSelectedRing.Return(buildingSelectedRing);
			buildingSelectedRing = null;
		}

		#endregion

		#region Construction/Repair

		/// <summary>
		/// completionInterval is in seconds, because CreateTimer multiplies it by 1000. If a timer
		/// already exists, it is started again under the same id with the construction callback,
		/// and the interval only selects the branch. A zero or negative interval skips the timer
		/// and completes construction at once.
		/// </summary>
		public virtual void ConstructBuilding(bool getIntervalFromDefinition, long completionInterval = 0)
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);
			if (getIntervalFromDefinition)
				completionInterval = buildingDef.BuildTimeRequirement;
			// If we have a valid time create the timer and set building state.
			if (completionInterval > 0)
			{
				model.BuildingState = BaseBuildingModel.BuildingStates.Constructing;

				if (Timer == null)
					CreateTimer(completionInterval, OnBuildingConstructed);
				else
					Timer = WorldTimerManager.StartTimer(Timer.Id, false, OnBuildingConstructed);
				
				logger.Info("Constructing '{0}'.",buildingDef.DisplayNameId);
				BuildingManager.BuildingConstructionStarted(this);

				ShowBuildingConstructionState();
			}
			else 
			{
				ForceBuildingConstructed();
			}
		}

		/// <summary>
		/// Sets building state, destroys timer, and ensures building visibilty properties.
		/// </summary>
		/// <param name="timerId">Optional timerId for use with Timer complete event.</param>
		protected virtual void OnBuildingConstructed(string timerId)
		{
			// The wrapped present appears before the state changes. The state ends at Constructed,
			// not Idling, so the building does not count as built until FinishConstruction runs.
			ShowBuildingConstructedState();
			model.BuildingState = BaseBuildingModel.BuildingStates.Constructed;
			// Goes through the Timer setter, which destroys the registered timer and empties the
			// model's TimerId.
			DestroyTimer();

			// let outside listeners the timer hit zero, but the building is still being constructed, waiting on input
			if (BuildingConstructionTimeCompleteEvent != null)
			{
				BuildingConstructionTimeCompleteEvent(this);
			}

			GlobalEventDispatcher.DispatchEvent("BUILDING_READY_TO_UNWRAP", model.Id);
		}

		public void ForceBuildingConstructed()
		{
			// The timer id argument is null because no timer fired.
			OnBuildingConstructed(null);
		}

		public virtual Placeable FinishConstruction(Action completeCallback)
		{
			Placeable placeableToFocusAfterClose = null;

			// Rewards and the state change apply only while Constructed, and only then is the
			// placeable returned for refocus; otherwise the result is null. The present's exit
			// still runs whenever a present exists.
			if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructed)
			{
				FinishConstruction();

				//Give focus back to placeabl
				placeableToFocusAfterClose = this.Placeable;
			}

			if (buildingConstructedState != null)
			{
				// Register whatever this construction was for to watch for the exit complete event again.
				buildingConstructedState.ExitCompleteEvent += completeCallback;
				// Both the caller's callback and the cleanup handler fire when the present's exit
				// animation ends.
				buildingConstructedState.ExitCompleteEvent += OnConstructedPresentAnimationComplete;

				// Start transition out of construction present animation.
				buildingConstructedState.Exit();
			}

			return placeableToFocusAfterClose;
		}

		private void OnConstructedPresentAnimationComplete()
		{
			if (buildingConstructedState != null)
			{
				// Unhooks itself, disposes and destroys the present, then plays the unwrap effect
				// and reveals the building with its renderers restored to their saved flags.
				buildingConstructedState.ExitCompleteEvent -= OnConstructedPresentAnimationComplete;
				buildingConstructedState.Dispose();
				Destroy(buildingConstructedState.gameObject);
				buildingConstructedState = null;
			}

			LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);

			placeable.Reveal();
			ReturnRenderersToDefaultState();
		}

		public void StartBuildingRepair(bool getIntervalFromDefinition, long completionInterval = 0)
		{
			// Works like ConstructBuilding: the interval is in seconds, an existing timer is
			// started again by id, and a non-positive interval completes at once. It reads the
			// same BuildTimeRequirement field that construction uses.
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);
			if (getIntervalFromDefinition)
				completionInterval = buildingDef.BuildTimeRequirement;

			// If we have a valid time create the timer and set building state.
			if (completionInterval > 0)
			{
				model.BuildingState = BaseBuildingModel.BuildingStates.Repairing;

				if (Timer == null)
					CreateTimer(completionInterval, OnBuildingRepaired);
				else
					Timer = WorldTimerManager.StartTimer(Timer.Id, false, OnBuildingRepaired);
				
				logger.Info("Repairing '{0}'.",buildingDef.DisplayNameId);
				
				ShowBuildingRepairingState();
			}
			else
			{
				OnBuildingRepaired(null);
			}
		}

		/// <summary>
		/// Reached from the repair timer, and with null from Init and the fast-forward path. It
		/// looks up the replacement building's definition, disposes this instance, has the
		/// placeable create the replacement, and destroys the old placeable last. A missing
		/// definition, building id or replacement logs an error and returns; in the last case
		/// Dispose has already run.
		/// </summary>
		public virtual void OnBuildingRepaired(string timerId)
		{
			// get new placeable def from replacement building ID
			PlaceableDef def = PlaceableManager.GetPlaceableDefFromBuildingId(model.BuildingDef.ReplacementBuildingId);

			if (def == null)
			{
				logger.Error("No placeable def for replacement building {0}", model.BuildingDef.ReplacementBuildingId);
				return;
			}

			// Only the first building id of the replacement definition is used.
			if (def.BuildingIds.Count == 0)
			{
				logger.Error("No building id found in def for replacement building {0}", model.BuildingDef.ReplacementBuildingId);
				return;
			}

			// destroy all attached assets (NOTE: we do not want to destroy the building GO because it's is the parent of the placeable, don't want to destroy that
			Dispose();

			// replace the placeable
			var newPlaceable = placeable.CreateReplacementPlaceable(def, def.BuildingIds[0]);

			if (newPlaceable == null || newPlaceable.Building == null)
			{
				logger.Error("Replacement placeable creation failed");
				return;
			}

			if (buildingRepairingVisualProxy != null)
			{
				// The repairing effect is moved to the new placeable before it stops, so it keeps
				// playing out after the old placeable is destroyed below.
				buildingRepairingVisualProxy.transform.SetParent(newPlaceable.transform);
				StopBuildingRepairVisual(buildingRepairingVisualProxy);
			}

			// Empties this model's TimerId and destroys its registered timer, which Dispose left
			// in place.
			DestroyTimer();

			// update building for the new placeable
			newPlaceable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Repaired;
			// The replacement building, not this one, is set to Repaired and given the repaired
			// visuals.
			newPlaceable.Building.ShowBuildingRepairedState();

			if (BuildingRepairTimeCompleteEvent != null)
			{
				BuildingRepairTimeCompleteEvent(this);
			}

			// destroy old placeable
			PlaceableManager.DestroyPlaceable(placeable.Id);
		}

		public virtual void FinishBuildingRepair()
		{
			// Returns the building to Idling with the idle animation and unwrap effect, then
			// dispatches BUILDING_REPAIRED and runs quest checks.
			model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			ShowBuildingRepairToIdleEffect();
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);
			GlobalEventDispatcher.DispatchEvent("BUILDING_REPAIRED", this);
			// Three counts are tracked: all buildings, the building's group and the single
			// building id.
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", "repaired"), 1, true);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "repaired"), 1, true);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "repaired"), 1, true);
			KittyQuestManager.RunChecks();
		}

		private void ShowBuildingRepairingState()
		{
			// The repairing effect gets its own child under the extra prefabs container, so it can
			// be moved to a replacement placeable.
			GameObject repairObj = new GameObject();
			repairObj.transform.SetParent(extraPrefabsContainer, false);
			buildingRepairingVisualProxy = repairObj.AddComponent<BuildingRepairVisualProxy>();
			buildingRepairingVisualProxy.Init(model.BuildingDef.RepairingEffectAssetId);
		}

		public void ShowBuildingRepairedState()
		{
			// The repaired effect is added to this building's own GameObject. The arrow offsets
			// come from virtual string getters, which return "0,1,0" by default.
			buildingRepairedVisualProxy = gameObject.AddComponent<BuildingRepairVisualProxy>();
			buildingRepairedVisualProxy.Init(model.BuildingDef.RepairedEffectAssetId);
			placeable.PlayAnimation(ANIM_READY_TO_REPAIR, true);

			Dictionary<string, object> arrowParams = new Dictionary<string, object>();
			arrowParams.Add("bounce-distance", GetRepairedStateArrowBounceDistance());
			arrowParams.Add("arrow-position-offset", GetRepairedStateArrowPositionOffset());
			ShowBouncingArrowCommand.CreateArrowFromCommandData(arrowParams, this.transform);
		}

		public void ShowBuildingRepairToIdleEffect()
		{
			// Stops the repaired effect started by ShowBuildingRepairedState, returns to idle and
			// plays the unwrap effect.
			StopBuildingRepairVisual(buildingRepairedVisualProxy);
			placeable.PlayAnimation(ANIM_IDLE);
			Interact(null);
			LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);
		}

		protected void LoadAndPlayParticleSystem(string assetId)
		{
			GameObject effect = AssetManager.Instance.Instantiate<GameObject>(assetId);
			if (effect != null)
			{
				// Parented to the building's parent rather than the building, so DisableRenderers'
				// child search never picks it up. The instantiated root is expected to carry a
				// ParticleSystem; a TimedAutoDestroy, when present, is started.
				effect.transform.SetParent(cachedTransform.parent);
				effect.transform.position = cachedTransform.position;
				effect.GetComponent<ParticleSystem>().Play();

				Core.FX.TimedAutoDestroy autoDestroy = effect.GetComponent<Core.FX.TimedAutoDestroy>();
				if (autoDestroy != null)
				{
					autoDestroy.BeginTimer();
				}
			}
		}

		protected virtual void FinishConstruction()
		{
			// Moves the building from Constructed to Idling and clears the timer. It then grants
			// the definition's construction XP through a doober, refreshes player attributes and
			// registers the building as constructed. Last, it tracks three counts and raises
			// BuildingConstructedEvent.
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);
			model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			DestroyTimer();

			// Now dispatch events other game systems can use for constructing this building.
			logger.Info("'{0}' constructed.",buildingDef.DisplayNameId);
			// The doober's context is whatever AddXp returns for the granted amount, and the
			// doober starts at the building's world position.
			DooberManager.Instance.AddXPDoober(new DooberParams
			{
				Context = PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted),
				Icon = "xp-icon",
				StartPosUIWorldSpace = cachedTransform.position
			});

			PlayerModel.Instance.UpdateAttributes();

			// Register building with manager.
			BuildingManager.BuildingConstructed(this);

			ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1, true);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1, true);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1, true);
			KittyQuestManager.RunChecks();

			LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);

			if (BuildingConstructedEvent != null)
			{
				BuildingConstructedEvent(this);
			}
		}

		private bool ShowBuildingConstructionState()
		{
			// Any earlier scaffolding is destroyed first, so at most one exists. Its size is the
			// larger cell dimension; for example, a 2 by 3 footprint gives 3.
			if (buildingConstructionState != null)
			{
				Destroy(buildingConstructionState.gameObject);
				buildingConstructionState = null;
			}

			buildingConstructionState = BuildingConstructionState.Create(Mathf.Max(placeable.CellWidth, placeable.CellHeight));
			if (buildingConstructionState == null)
			{
				logger.Error("Couldn't load building construction state.");
				return false;
			}

			PlaceBuildingConstructionPrefab(buildingConstructionState.gameObject, true);
			return true;
		}

		private void ShowBuildingConstructedState()
		{
			// If scaffolding was showing, ShowBuildingConstructionState already hid the renderers,
			// so they are left as they are. A building restored straight to Constructed has its
			// renderers hidden here.
			bool disableRenderers = true;
			if (buildingConstructionState != null)
			{
				buildingConstructionState.AnimateOutAndDestroy();
				buildingConstructionState = null;
				disableRenderers = false;
			}

			LoadAndPlayParticleSystem(BUILDING_CONSTRUCTED_PARTICLE_SYSTEM_ASSET_ID);

			buildingConstructedState = BuildingConstructedState.Create();
			if (buildingConstructedState == null)
			{
				logger.Error("Couldn't load building constructed state.");
				return;
			}

			PlaceBuildingConstructionPrefab(buildingConstructedState.gameObject, disableRenderers);
			buildingConstructedState.Enter();
		}

		/// <summary>
		/// Places the building construction prefab and optionally disables building renderers.
		/// </summary>
		/// <param name="buildingConstructionPrefab"></param>
		/// <param name="disableRenderers"></param>
		private void PlaceBuildingConstructionPrefab(GameObject buildingConstructionPrefab, bool disableRenderers)
		{
			if (disableRenderers)
			{
				DisableRenderers();
			}

			// Parented without keeping its world position, then centred on the container's origin.
			buildingConstructionPrefab.transform.SetParent(extraPrefabsContainer, false);
			buildingConstructionPrefab.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Disables all renderers on the building, blob shadow, and muck.
		/// </summary>
		private void DisableRenderers()
		{
			// Make sure any old renderers we've disabled get set back to their default.
			ReturnRenderersToDefaultState();

			// Disable blob shadow and muck objects.
			if (blobShadowGO != null && blobShadowGO.activeSelf)
				blobShadowGO.SetActive(false);

			// Disable renderers.
			Renderer[] foundRenderers = GetComponentsInChildren<Renderer>(true);
			// Includes inactive children. Add throws on a duplicate key; the restore call at the
			// top prevents that by emptying the dictionary first.
			foreach (Renderer foundRenderer in foundRenderers)
			{
				defaultRendererStates.Add(foundRenderer, foundRenderer.enabled);
				foundRenderer.enabled = false;
			}
		}

		/// <summary>
		/// Iterates all default renderer states and returns the renderer to
		/// the default state. Clearing the default state.
		/// </summary>
		private void ReturnRenderersToDefaultState()
		{
			// The blob shadow is reactivated whenever it is inactive, even if it was already
			// inactive before DisableRenderers ran.
			if (blobShadowGO != null && !blobShadowGO.activeSelf)
				blobShadowGO.SetActive(true);

			foreach (var kvp in defaultRendererStates)
			{
				// Renderers destroyed since the snapshot compare equal to null in Unity and are
				// skipped.
				if (kvp.Key != null)
				{
					kvp.Key.enabled = kvp.Value;
				}
			}

			defaultRendererStates.Clear();
		}
		#endregion

		#region Alert Helpers
		protected void ShowBuildingAlert(GameObject anchor, Vector3 offset, bool localOnly, string customId = null)
		{
			// ShowBuildingAlert and HideBuildingAlert share the same lazily created id, so a hide
			// without customId clears an alert that was shown without one.
			if (string.IsNullOrEmpty(buildingAlertId))
			{
				buildingAlertId = Guid.NewGuid().ToString();
			}
			GlobalEventDispatcher.DispatchEvent("SHOW_WORLD_ACTION_ALERT", new ShowWorldActionAlertEventArgs(customId ?? buildingAlertId, anchor, offset, localOnly));
		}

		protected void HideBuildingAlert(string customId = null)
		{
			if (string.IsNullOrEmpty(buildingAlertId))
			{
				buildingAlertId = Guid.NewGuid().ToString();
			}
			GlobalEventDispatcher.DispatchEvent("HIDE_WORLD_ACTION_ALERT", new HideWorldActionAlertEventArgs(customId ?? buildingAlertId));
		}

		public virtual bool IsProducingGoods()
		{
			return false;
		}
		#endregion

		#region Visit

		public virtual bool IsConstructing()
		{
			return (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing);
		}

		public bool IsConstructingOrConstructed()
		{
			return (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing) || (model.BuildingState == BaseBuildingModel.BuildingStates.Constructed);
		}

		#endregion

		#region Edit

		private void FastForwardBuildingConstruction()
		{
			// TimeElapsed is divided by 1000, treating it as milliseconds, for comparison with the
			// build time in seconds. For example, build time 600 and elapsed 250000 give 250, so
			// 350 seconds remain; because the timer exists, ConstructBuilding starts it again by
			// id, and 350 only selects the timed branch. An elapsed value of exactly 600 leaves 0,
			// and ConstructBuilding completes construction.
			var elapsed = Timer.TimeElapsed / 1000;
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			var constructionTime = (long)buildingDef.BuildTimeRequirement;

			// the building is actually done constructing
			if (elapsed > constructionTime)
			{
				ForceBuildingConstructed();
			}
			else
			{
				var newTime = constructionTime - elapsed;
				ConstructBuilding(false, newTime);
			}
		}

		private void FastForwardBuildingRepairing()
		{
			// Same arithmetic as the construction fast-forward; when time has run out it takes the
			// repair-complete path.
			var elapsed = Timer.TimeElapsed / 1000;
			BuildingDef bdef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			var constructionTime = (long)bdef.BuildTimeRequirement;

			// the building is actually done repairing
			if (elapsed > constructionTime)
			{
				OnBuildingRepaired(null);
			}
			else
			{
				var newTime = constructionTime - elapsed;
				StartBuildingRepair(false, (long)newTime);
			}
		}

		#endregion

		#region Messing with things

		public void EnableColliders()
		{
			// Searches only active children, and only ever enables colliders.
			Collider[] foundColliders = GetComponentsInChildren<Collider>();

			for (int counter = 0; counter < foundColliders.Length; counter++)
			{
				foundColliders[counter].enabled = true;
			}
		}

		/// <summary>
		/// Calculates the bounds that encapsulate every renderer on this building.
		/// </summary>
		/// <returns>The bounds.</returns>
		public Bounds GetBounds(bool updateCache)
		{
			// Returns the cached bounds unless updateCache is true. The bounds start from the
			// first renderer and grow to enclose each of the others. With no active renderers, an
			// empty Bounds at the origin is returned and nothing is cached.
			if (!updateCache && boundsCached)
			{
				return cachedBounds;
			}

			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			if (renderers.Length > 0)
			{
				cachedBounds = renderers[0].bounds;
				for (int ctr = 1; ctr < renderers.Length; ctr++)
				{
					Renderer r = renderers[ctr];
					cachedBounds.Encapsulate(r.bounds);
				}

				boundsCached = true;
			}
			else
			{
				cachedBounds = new Bounds();
			}
			return cachedBounds;
		}
		#endregion

		#region Timer Helpers
		protected virtual void CreateTimer(long interval, Action<string> callback)
		{
			// Converts seconds to the timer manager's units; for example, 30 becomes 30000.
			Timer = WorldTimerManager.CreateTimer(interval * 1000, callback);
		}

		protected virtual void DestroyTimer()
		{
			// The setter destroys the registered timer and empties the model's TimerId.
			Timer = null;
		}
		#endregion

		#region Repaired State Overrides
		protected virtual string GetRepairedStateArrowPositionOffset()
		{
			// Passed to the bouncing arrow command as the arrow-position-offset parameter.
			return "0,1,0";
		}

		protected virtual string GetRepairedStateArrowBounceDistance()
		{
			return "0,1,0";
		}
		#endregion

		#region Social Help Alert
		protected void SetupSocialHelp(string helpType)
		{
			// Acts only during a visit, and only when an active help request matches the given
			// help type with empty further requirements.
			VisitState visitState = KittyGameStateController.Instance.CurrentState as VisitState;
			if (visitState == null)
			{
				return;
			}

			if (!SocialHelpManager.CheckRequestMatchesRequirements(visitState.ActiveHelpRequests, helpType, string.Empty, string.Empty))
			{
				return;
			}

			CreateSocialHelpAlert();
		}

		private void CreateSocialHelpAlert()
		{
			// Returns if an alert instance already exists. The asset loads asynchronously, and
			// OnSocialHelpAlertLoaded then instantiates it.
			if (socialHelpAlert != null)
			{
				return;
			}

			socialHelpAlertLoadProxy = AssetManager.Instance.LoadAssetAsync(SOCIAL_HELP_ALERT_ASSET_ID, OnSocialHelpAlertLoaded);
		}

		private void OnSocialHelpAlertLoaded(AssetLoadProxy loadProxy)
		{
			// A callback for any proxy other than the current one is ignored, which covers loads
			// that finish after DestroySocialHelpAlert has cleared the proxy.
			if (loadProxy == null || loadProxy != socialHelpAlertLoadProxy)
			{
				return;
			}

			socialHelpAlert = AssetManager.Instance.Instantiate<GameObject>(SOCIAL_HELP_ALERT_ASSET_ID);

			if (socialHelpAlert == null)
			{
				return;
			}

			// Parented under the world viewer UI, and kept over this building by
			// AutoFollowPositionUI with the virtual SocialHelpAlertOffset.
			socialHelpAlert.transform.SetParent(WorldViewerUI.Instance.transform, false);

			AutoFollowPositionUI autoFollow = NGUITools.AddMissingComponent<AutoFollowPositionUI>(socialHelpAlert);
			autoFollow.WorldSpaceFollowOffset = SocialHelpAlertOffset;
			autoFollow.FollowTarget = gameObject;
		}

		public void DestroySocialHelpAlert()
		{
			if (socialHelpAlert != null)
			{
				Destroy(socialHelpAlert);
				socialHelpAlert = null;
			}

			if (socialHelpAlertLoadProxy != null)
			{
				// Unloads by the proxy's load id, so the loaded asset is released along with the
				// instance.
				AssetManager.Instance.UnloadAssets(socialHelpAlertLoadProxy.LoadId);
				socialHelpAlertLoadProxy = null;
			}
		}

		public void ShowSocialHelpAlert(bool show)
		{
			if (socialHelpAlert != null)
			{
				socialHelpAlert.SetActive(show);
			}
		}

		protected virtual Vector3 SocialHelpAlertOffset
		{
			get { return Vector3.zero; }
		}
		#endregion

		#region Accessors

		public Transform CachedTransform
		{
			get { return cachedTransform; }
		}

		public string Id
		{
			get { return model.Id; }
		}

		public string BuildingType
		{
			get { return buildingType; }
		}

		public BaseBuildingModel Model
		{
			get { return model; }
		}

		public Placeable Placeable
		{
			get { return placeable; }
		}

		protected Kitty.Timing.ITimer timer;
		/// <summary>
		/// The getter recovers a missing timer from the registry by TimerId. The setter destroys
		/// the registered timer when it is cleared or replaced, then stores the new id or an empty
		/// string. For example, with TimerId "a" and a new timer "b", "a" is destroyed and TimerId
		/// becomes "b".
		/// </summary>
		public Kitty.Timing.ITimer Timer
		{
			get
			{
				// check to see if timer was destroyed, recover it from the registry
				timer = timer ?? WorldTimerManager.GetTimer(Model.TimerId);
				return timer;
			}
			set
			{
				if (!String.IsNullOrEmpty(Model.TimerId) && (value == null || value.Id != Model.TimerId))
				{
					WorldTimerManager.DestroyTimer(Model.TimerId);
				}

				Model.TimerId = value == null ? string.Empty : value.Id;
				timer = value;
			}
		}

		public virtual bool Movable
		{
			get
			{
				RegionDef regionDef;
				// Requires a movable definition, a region that is not locked, and a state other
				// than Broken or FloodedBroken.
				return model.BuildingDef.Movable
						&& !placeable.IsInLockedRegion(out regionDef)
						&& model.BuildingState != BaseBuildingModel.BuildingStates.Broken
						&& model.BuildingState != BaseBuildingModel.BuildingStates.FloodedBroken;
			}
		}

		public BoxCollider BoxCollider
		{
			get { return boxCollider; }
		}

		public virtual bool IsQuestLocked
		{
			get 
			{ 
				// Each quest must be at or above its paired required state; the first one below
				// that locks the building. When the two arrays differ in length, the building
				// counts as not quest locked.
				if (Model.BuildingDef.RequiredUnlockedQuests.Length == Model.BuildingDef.RequiredQuestStates.Length)
				{
					for (int i = 0; i < Model.BuildingDef.RequiredUnlockedQuests.Length; i++)
					{
						string questID =  Model.BuildingDef.RequiredUnlockedQuests[i];
						int requiredState = Model.BuildingDef.RequiredQuestStates[i];
						if (KittyQuestManager.GetQuestState(questID) < requiredState) return true;
					}
				}
			
				return false; 
			}
		}

		public virtual bool IsLevelLocked
		{
			get
			{
				// The building is locked while the required level exceeds the player's level;
				// equal levels unlock it.
				return Model.BuildingDef.RequiredLevel > PlayerModel.Instance.Level;
			}
		}

		public bool Available
		{
			get
			{
				RegionDef regionDef;
				
				// The building is available only when it is not level locked, not in a locked
				// region, Idling or Working, not quest locked, and every required character exists
				// in CharacterManager.
				return !IsLevelLocked &&
						!placeable.IsInLockedRegion(out regionDef) &&
						((model.BuildingState == BaseBuildingModel.BuildingStates.Idling ||
						model.BuildingState == BaseBuildingModel.BuildingStates.Working)) &&
						!IsQuestLocked && !Model.BuildingDef.RequiredCharacters.Any(id => CharacterManager.GetCharacter(id) == null);
			}
		}

		#endregion
	}
}
