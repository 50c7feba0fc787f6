/*
 * Drives one world character from its CharacterModel: Init binds the model, ties the character to
 * its associated building or waits for that building to be placed, starts the load, and subscribes
 * to model and global events, so Init must run before the animator and marker methods, which read
 * the model. Once loaded, the model's state and actions become prefixed animator parameters, and
 * the character is parented to the marker named by the model's MarkerId. PlayAnimation and
 * OnAnimationComplete share a queue and a current-animation slot, which the blend tree calls
 * reset. Dispose undoes the building registration and every subscription Init made.
 */
using Core;
using Core.AssetManager;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.WorldInteractable;
using Kitty.Managers;
using Kitty.Services;
using gs.data;
using gs;
using gs.log;
using Logger = gs.log.Logger;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Kitty.GameStates.World
{
	public class Character : BaseCharacter, IEventHandler, IWorldInteractable
	{
		private static Logger logger = LoggerFactory.GetLogger<Character>();
		public const string POOF_PARTICLE_SYSTEM_ASSET_ID = "CharacterPoofParticleSystem";

		/// <summary>
		/// Parameters starting with a prefix form one group, selected by exact name within it; the
		/// state "StuckIdle" targets "State_StuckIdle", and an action "Wave" would target
		/// "Action_Wave".
		/// </summary>
		public const string ANIMATOR_STATE_PARAMETER_PREFIX = "State_";
		public const string ANIMATOR_ACTION_PARAMETER_PREFIX = "Action_";
		public const string ANIMATOR_INIT_TRIGGER = "Initialized";
		public const string ANIMATOR_MARKER_GROUP_CHANGED_TRIGGER = "MarkerGroupChanged";

		public const string CHARACTER_STATE_IDLE = "Idle";
		public const string CHARACTER_STATE_STUCK_IDLE = "StuckIdle";

		/// <summary>
		/// Starts with an empty delegate so MoveToMarker can raise it with no null check.
		/// </summary>
		public event EventHandler MarkerIdChanged = delegate { };

		private CharacterModel characterModel;
		/// <summary>
		/// Animations waiting to play; they advance only in OnAnimationComplete, one per
		/// completion.
		/// </summary>
		private Queue<AnimationUtils.AnimationInfo> queuedAnimations;
		/// <summary>
		/// Non-null while a tracked animation plays; while set, PlayAnimation queues instead of
		/// playing.
		/// </summary>
		private AnimationUtils.AnimationInfo currentAnimation;

		public Character()
		{
			queuedAnimations = new Queue<AnimationUtils.AnimationInfo>();
		}

		public void Start()
		{
			name = "Character";
		}

		/// <summary>
		/// A second call while the load proxy exists returns at once and keeps the first model; the
		/// warning names the new model's id.
		/// </summary>
		public void Init(CharacterModel characterModel)
		{
			if (characterPrefabLoadProxy != null)
			{
				logger.Warn("Load is already in progress for " + characterModel.CharacterId);
				return;
			}

			// Must be stored before CharacterDef is read, because CharacterDef is derived from
			// this field.
			this.characterModel = characterModel;

			if(CharacterDef == null)
			{
				throw new NullReferenceException(string.Format("Character def is null for {0}.", characterModel.CharacterId));
			}

			// Without a building yet, the character waits for BUILDING_PLACED_IN_WORLD, which
			// HandleEvent turns into a move to that building's origin marker.
			BaseBuilding associatedBuilding = BuildingManager.GetBuilding(CharacterDef.AssociatedBuildingId);
			if (associatedBuilding != null)
			{
				associatedBuilding.RegisterAssociatedCharacter(this);
			}
            else
			{				
				GlobalEventDispatcher.Subscribe("BUILDING_PLACED_IN_WORLD", this, true);
			}
			
			trackingNode = transform;

			Load();

			characterModel.CharacterStateChanged += OnCharacterModelStateChanged;
			characterModel.MarkerIdChanged += OnCharacterMarkerIdChanged;

			GlobalEventDispatcher.Subscribe("COMPLETED_TRANSITION_EVENT", this, true);
		}

		/// <summary>
		/// The building is looked up through CharacterDef, which needs characterModel, so the model
		/// reference is cleared only after the unregister and the handler removals.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			GlobalEventDispatcher.Unsubscribe("COMPLETED_TRANSITION_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);
			
			if (characterModel != null)
			{
				BaseBuilding associatedBuilding = BuildingManager.GetBuilding(CharacterDef.AssociatedBuildingId);
				if (associatedBuilding != null)
				{
					associatedBuilding.UnregisterAssociatedCharacter(this);
				}
				characterModel.CharacterStateChanged -= OnCharacterModelStateChanged;
				characterModel.MarkerIdChanged -= OnCharacterMarkerIdChanged;
				characterModel = null;
			}
		}

		/// <summary>
		/// The state is set before the init trigger so the zero-time animator updates inside
		/// TriggerAnimatorInit already see the right state; the marker move follows, then the
		/// loaded callback with the def id.
		/// </summary>
		protected override void OnCharacterLoaded(AssetLoadProxy assetLoadProxy)
		{
			base.OnCharacterLoaded(assetLoadProxy);

			// Since characters are listening for state changes and they are animator based, we need to set the current state when character
			// is loaded so the animator knows what state to be in
			SetAnimatorStateParameter(characterModel.CharacterState);
			TriggerAnimatorInit();

			MoveToMarker();

			if (LoadedCallback != null)
			{
				LoadedCallback(CharacterDef.Id);
			}
		}

		/// <summary>
		/// Update(0) evaluates the animator without advancing time, so new parameters apply this
		/// frame; the second Update consumes the init trigger at once, and the trigger is set only
		/// if the controller defines it.
		/// </summary>
		public void TriggerAnimatorInit()
		{
			if (Animator != null)
			{
				logger.Debug("[{0}] Triggering {1}", Animator.gameObject.name, ANIMATOR_INIT_TRIGGER);

				// we are visible so update animator to see our state
				Animator.Update(0);
				if (Animator.HasTriggerParameter(ANIMATOR_INIT_TRIGGER))
				{
					Animator.SetTrigger(ANIMATOR_INIT_TRIGGER);
					Animator.Update(0);
				}
			}
		}

		public void OnMarkerEnabled()
		{
			TriggerAnimatorInit();
		}

		private void OnCharacterLoadFailed(AssetLoadError error)
		{
			logger.Error(string.Format("Failed to load character '{0}' with error '{1}'.", CharacterDef.Id, error.Message));
		}

		/// <summary>
		/// The hit is not used; the camera's current jiggle amount is copied into the animator,
		/// when it has that float, before the jiggle action fires.
		/// </summary>
		public void Interact(RaycastHit? hit)
		{
			if(animator != null)
            {
                if(animator.HasFloatParameter("JiggleAmount"))
                {
                    animator.SetFloat("JiggleAmount", WorldCamera.ActiveInstance.JiggleAmount);
                }
                SetAnimatorCharacterAction(CHARACTER_ACTION_JIGGLE);
			}
		}

		public void SetAnimatorCharacterAction(string actionName)
		{
			SetAnimatorParameters(ANIMATOR_ACTION_PARAMETER_PREFIX, actionName);
		}

		/// <summary>
		/// Trigger and bool parameters in the paramType group are both offered the match, and their
		/// results are OR-ed, so one hit of either kind counts as success; a null name matches no
		/// parameter and logs nothing.
		/// </summary>
		private void SetAnimatorParameters(string paramType, string paramName)
		{
			logger.Debug("[{0}] Setting animation param type {1}, name {2}",
				characterModel.CharacterId,
				paramType, paramName ?? "null");

			if(animator != null)
			{
				string matchingParameterName = paramName == null ? null : paramType + paramName;
				bool success = AnimationUtils.SetTriggerParameters(animator,
					p => p.name.StartsWith(paramType),
					p => p.name == matchingParameterName);
				success |= AnimationUtils.SetBoolParameters(animator,
					p => p.name.StartsWith(paramType),
					p => p.name == matchingParameterName);
				
				if (!success && paramName != null)
				{
					logger.Info("[{0}] No parameter with name {1} found on animator", characterModel.CharacterId, matchingParameterName);
				}
			}
		}

		/// <summary>
		/// The animator is updated only while the object is active in the hierarchy; OnEnable
		/// reapplies the state later, so a change made while inactive still takes effect.
		/// Achievement evaluation runs either way.
		/// </summary>
		private void OnCharacterModelStateChanged(object sender, EventArgs e)
		{
			if (gameObject.activeInHierarchy)
			{
				SetAnimatorStateParameter(characterModel.CharacterState);
			}
			AchievementEvaluationManager.EvaluateCatUnlocked(characterModel.CharacterId);
		}

		private void OnCharacterMarkerIdChanged(object sender, EventArgs e)
		{
			MoveToMarker();
		}

		/// <summary>
		/// Same grouping as SetAnimatorParameters but with the state prefix, and a missing
		/// parameter is logged as a warning rather than info.
		/// </summary>
		private void SetAnimatorStateParameter(string stateName)
		{
			logger.Debug("[{0}] Setting animation state {1}", characterModel.CharacterId, stateName);

			if (Animator != null)
			{
				string matchingParameterName = stateName == null ? null : ANIMATOR_STATE_PARAMETER_PREFIX + stateName;
				bool success = Animator.SetTriggerParameters(
					p => p.name.StartsWith(ANIMATOR_STATE_PARAMETER_PREFIX),
					p => p.name == matchingParameterName);
				success |= Animator.SetBoolParameters(
					p => p.name.StartsWith(ANIMATOR_STATE_PARAMETER_PREFIX),
					p => p.name == matchingParameterName);

				if (!success && stateName != null)
				{
					logger.Warn("[{0}] No parameter with name {1} found on animator", characterModel.CharacterId, matchingParameterName);
				}
			}
			else
			{
				logger.Warn("[{0}] No animator found", characterModel.CharacterId);
			}
		}

		/// <summary>
		/// Checks layer 0 only, so a state that exists only on other layers reports false.
		/// </summary>
		public bool HasAnimation(string animationName)
		{
			return Animator != null && Animator.HasState(0, Animator.StringToHash(animationName));
		}

		/// <summary>
		/// With playImmediate, the queue and current slot are emptied first, so the new animation
		/// plays now. Otherwise it queues behind a current animation. One that plays at once is
		/// tracked as current only when it isn't immediate or has a callback, so an immediate call
		/// with no callback leaves later calls free to play at once too.
		/// </summary>
		public void PlayAnimation(string animationName, bool playImmediate = true, Action<string> animationEndCallback = null)
		{
			if (Animator == null)
			{
				return;
			}

			if (playImmediate)
			{
				queuedAnimations.Clear();
				currentAnimation = null;
			}

			AnimationUtils.AnimationInfo info = new AnimationUtils.AnimationInfo(animationName, animationEndCallback);

			if (currentAnimation != null)
			{
				queuedAnimations.Enqueue(info);
			}
			else
			{
				if (queuedAnimations.Count == 0)
				{
					PlayAnimationInternal(animationName);

					if (!playImmediate || animationEndCallback != null)
					{
						currentAnimation = info;
					}
				}
			}
		}

		/// <summary>
		/// Restarts the state from normalized time 0 on every layer that contains it; layers
		/// without it are left alone.
		/// </summary>
		private void PlayAnimationInternal(string animationName)
		{
			if (animator == null)
			{
				return;
			}
			int animationHash = Animator.StringToHash(animationName);
			for (int i = 0; i < animator.layerCount; i++)
			{
				if (animator.HasState(i, animationHash))
				{
					animator.Play(animationName, i, 0);
				}
			}
		}

		/// <summary>
		/// The finished current animation's callback runs first, with its own name. A queued
		/// animation then plays on layer 0 and becomes current, callback or not. With nothing
		/// queued, a name without "_loop" falls through to its loop variant: "Eat" completing plays
		/// "Eat_loop" if layer 0 has it, and "Eat_loop" completing stops the chain.
		/// </summary>
		public override void OnAnimationComplete(string animationName)
		{
			base.OnAnimationComplete(animationName);

			if (currentAnimation != null)
			{
				if (currentAnimation.AnimationEndCallback != null)
				{
					currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
				}
				currentAnimation = null;
			}

			AnimationUtils.AnimationInfo nextAnimation = null;

			if (queuedAnimations.Count > 0)
			{
				nextAnimation = queuedAnimations.Dequeue();
				Animator.Play(nextAnimation.AnimationName, 0, 0);
				currentAnimation = nextAnimation;
				return;
			}

			if (animationName.Contains ("_loop"))
				return;

			nextAnimation = null;
			string idleAnimationId = animationName + "_loop";
			if (HasAnimation(idleAnimationId))
			{
				PlayAnimation(idleAnimationId);
			}
		}

		/// <summary>
		/// Clears queued and current animations, so their end callbacks never run, then plays the
		/// blend tree state. A nonzero duration tweens the parameter from its current value to t on
		/// this game object, e.g. 0 to 1 over 0.5 s eased out; a duration near zero sets t
		/// directly.
		/// </summary>
		public void Interpolate1DBlendTree(string blendTreeId, float t,
		float smoothingDuration = 0, string blendParamId = "blend", LeanTweenType easingType = LeanTweenType.easeOutQuad)
		{
			if (Animator == null)
			{
				return;
			}

			queuedAnimations.Clear();
			currentAnimation = null;

			Animator.Play(blendTreeId);

			if (!Mathf.Approximately(smoothingDuration, 0))
			{
				LeanTween.value(gameObject, Animator.GetFloat(blendParamId), t, smoothingDuration)
				.setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamId, v);
				}).setEase(easingType);
			}
			else
			{
				Animator.SetFloat(blendParamId, t);
			}
		}

		/// <summary>
		/// Same as the 1D form, with two independent tweens that share one duration and easing, one
		/// per axis.
		/// </summary>
		public void Interpolate2DBlendTree(string blendTreeId, float tx, float ty,
		float smoothingDuration = 0, string blendParamIdX = "blendX", string blendParamIdY = "blendY", LeanTweenType easingType = LeanTweenType.easeOutQuad)
		{
			if (Animator == null)
			{
				return;
			}

			queuedAnimations.Clear();
			currentAnimation = null;

			Animator.Play(blendTreeId);

			if (!Mathf.Approximately(smoothingDuration, 0))
			{
				LeanTween.value(gameObject, Animator.GetFloat(blendParamIdX), tx, smoothingDuration)
				.setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamIdX, v);
				}).setEase(easingType);
				LeanTween.value(gameObject, Animator.GetFloat(blendParamIdY), ty, smoothingDuration)
				.setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamIdY, v);
				}).setEase(easingType);
			}
			else
			{
				Animator.SetFloat(blendParamIdX, tx);
				Animator.SetFloat(blendParamIdY, ty);
			}
		}

		/// <summary>
		/// Does nothing when the model has no marker id; otherwise the id is parsed against the
		/// current world.
		/// </summary>
		public void MoveToMarker()
		{
			if (!string.IsNullOrEmpty(characterModel.MarkerId))
			{
				IMarker marker = MarkerParser.Parse(WorldManager.CurrentWorld, characterModel.MarkerId);
				MoveToMarker(marker);
			}
		}

		/// <summary>
		/// Parenting with worldPositionStays false, then zeroing the local position and rotation,
		/// puts the character exactly at the marker's pose. Animators under the marker are told
		/// before MarkerIdChanged is raised.
		/// </summary>
		public void MoveToMarker(IMarker marker)
		{
			if (marker == null)
			{
				logger.Error(string.Format("Unable to locate marker {0}", characterModel.MarkerId));
				return;
			}

			logger.Debug("[{0}] Moving to marker {1}", CharacterModel.CharacterId, marker.Transform.name);
			transform.SetParent(marker.Transform, false);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;

			TriggerMarkerGroupChanged(marker.Transform);

			MarkerIdChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The trigger is set, consumed by a zero-time update, then reset so it can't stay pending
		/// and fire on a later frame.
		/// </summary>
		private void TriggerMarkerGroupChanged(Transform groupRoot)
		{
			foreach (Animator childAnimator in CharacterVisual.ChildAnimators(groupRoot))
			{
				logger.Debug("[{0}] Triggering {1} (by character {2})", childAnimator.gameObject.name,
					ANIMATOR_MARKER_GROUP_CHANGED_TRIGGER,
					Animator != null ? Animator.gameObject.name : gameObject.name);

				childAnimator.TrySetTrigger(ANIMATOR_MARKER_GROUP_CHANGED_TRIGGER);
				childAnimator.Update(0);
				childAnimator.TryResetTrigger(ANIMATOR_MARKER_GROUP_CHANGED_TRIGGER);
			}
		}

		/// <summary>
		/// Guarded because Unity can enable the object before Init has supplied a model.
		/// </summary>
		private void OnEnable()
		{
			if (characterModel != null)
			{
				SetAnimatorStateParameter(characterModel.CharacterState);
			}
		}

		/// <summary>
		/// BUILDING_PLACED_IN_WORLD carries the placed building's instance id as a string. A stuck
		/// character ignores it and stays subscribed; otherwise it unsubscribes, plays the poof at
		/// its tracking node, shrinks to zero scale and sets its marker to the building's origin,
		/// e.g. "B1:origin". COMPLETED_TRANSITION_EVENT reacts only to this character's own
		/// animator and re-notifies the current marker group.
		/// </summary>
		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "BUILDING_PLACED_IN_WORLD":
					string buildingPlacedInWorldInstanceId = eventData as string;
					bool isStuckCharacter = characterModel.CharacterState == CHARACTER_STATE_STUCK_IDLE;
					if (CharacterDef.AssociatedBuildingId == buildingPlacedInWorldInstanceId && !isStuckCharacter)
					{
						GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);
						//creates the VFX ON the character, not the building.  It gives the effect of the character walking out from behind the building.  
						ParticleSystem buildingConstructedEffect = AssetManager.Instance.Instantiate<GameObject>(POOF_PARTICLE_SYSTEM_ASSET_ID).GetComponent<ParticleSystem>();
						buildingConstructedEffect.transform.position = TrackingNode.transform.position;
						buildingConstructedEffect.Play();
						transform.localScale = Vector3.zero;
						CharacterModel.MarkerId = string.Format("{0}:origin", CharacterDef.AssociatedBuildingId);
					}
					break;

				case "COMPLETED_TRANSITION_EVENT":
					if (eventData as Animator == Animator && !string.IsNullOrEmpty(characterModel.MarkerId))
					{
						logger.Debug("[{0}] Received COMPLETED_TRANSITION_EVENT, marker is {1}",
							Animator.gameObject.name, characterModel.MarkerId);
						IMarker marker = MarkerParser.Parse(WorldManager.CurrentWorld, characterModel.MarkerId);
						if(marker != null)
						{
							TriggerMarkerGroupChanged(marker.Transform);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Looked up from the manager on every access; null before Init and after Dispose.
		/// </summary>
		public override CharacterDef CharacterDef
		{
			get { return characterModel != null ? CharacterManager.GetDef(characterModel.CharacterId) : null; }
		}

		public CharacterModel CharacterModel
		{
			get { return characterModel; }
		}
	}
}
