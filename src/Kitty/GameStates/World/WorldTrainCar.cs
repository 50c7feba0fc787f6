using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Timing;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// One car of a world train, carrying the crate of one of the train's orders. A car's order can be trashed: the
	/// car waits out the trash cooldown (the "train-order-trash-cooldown" global) and then gets a new order, raising
	/// TrashedOrderCooldownCompleteEvent; refreshing skips the wait. Rewards of a filled car (RewardContextsToApply)
	/// are applied when its fill animation ends, or when the car is disposed before that.
	/// </summary>
	public class WorldTrainCar : MonoBehaviour
	{
		public const string TRASH_COOLDOWN_GLOBAL_KEY = "train-order-trash-cooldown";
		public const string DEFAULT_TRASH_COOLDOWN = "5m";
		public const string SELECTED_TRIGGER = "Selected";
		public const string DESELECTED_TRIGGER = "Deselected";
		public const string TINT_PROPERTY = "_tint";

		[SerializeField]
		private WorldTrainCarCrate crate;

		[SerializeField]
		private Renderer carRenderer;

		private WorldTrain parentTrain;
		private TrainModel.TrainCarModel trainCarModel;
		private List<IDeltaContext> rewardContextsToApply;
		private ITimer cooldownTimer;

		public Action<WorldTrainCar> TrashedOrderCooldownCompleteEvent;

		public WorldTrainCarCrate Crate
		{
			get
			{
				if (crate == null)
				{
					crate = GetComponentInChildren<WorldTrainCarCrate>(true);
				}
				return crate;
			}
		}

		public WorldTrain ParentTrain
		{
			get { return parentTrain; }
		}

		public TrainModel.TrainCarModel TrainCarModel
		{
			get { return trainCarModel; }
		}

		public List<IDeltaContext> RewardContextsToApply
		{
			get { return rewardContextsToApply; }
			set { rewardContextsToApply = value; }
		}

		/// <summary>
		/// Whether the car's trashed order is still cooling down.
		/// </summary>
		public bool IsCoolingDown
		{
			get { return trainCarModel != null && !string.IsNullOrEmpty(trainCarModel.CooldownTimerId); }
		}

		public void Init(WorldTrain parentTrain, TrainModel.TrainCarModel trainCarModel)
		{
			this.parentTrain = parentTrain;
			this.trainCarModel = trainCarModel;
			gameObject.SetActive(true);

			if (IsCoolingDown)
			{
				cooldownTimer = WorldTimerManager.StartTimer(trainCarModel.CooldownTimerId, false, OnCooldownComplete);
				if (cooldownTimer == null)
				{
					trainCarModel.CooldownTimerId = null;
				}
			}

			if (Crate != null)
			{
				Crate.Init(this);
				Crate.gameObject.SetActive(!IsCoolingDown);
			}
		}

		public void Dispose()
		{
			if (rewardContextsToApply != null)
			{
				foreach (IDeltaContext context in rewardContextsToApply)
				{
					context.Apply();
				}
				rewardContextsToApply.Clear();
			}

			DetachCooldownTimer();

			if (Crate != null)
			{
				Crate.Dispose();
			}

			trainCarModel = null;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void UpdateView()
		{
			gameObject.SetActive(true);
			if (Crate != null)
			{
				Crate.gameObject.SetActive(!IsCoolingDown);
				Crate.UpdateView(false);
			}
		}

		/// <summary>
		/// Tints the car in its train line's colour.
		/// </summary>
		public void SetRequestCarColor(Color color)
		{
			Renderer target = carRenderer != null ? carRenderer : GetComponentInChildren<SkinnedMeshRenderer>();
			if (target == null)
			{
				return;
			}

			foreach (Material material in target.materials)
			{
				material.SetColor(TINT_PROPERTY, color);
			}
		}

		public void Selected()
		{
			SetTrigger(SELECTED_TRIGGER);
		}

		public void Deselected()
		{
			SetTrigger(DESELECTED_TRIGGER);
		}

		/// <summary>
		/// Drops the car's order: the crate goes away until the trash cooldown is over, then a new order comes.
		/// </summary>
		public void TrashOrder()
		{
			if (trainCarModel == null)
			{
				return;
			}

			DestroyCooldownTimer();

			long cooldown = TimeUtils.FormattedTimeToMilliseconds(GlobalsManager.Opt<string>(TRASH_COOLDOWN_GLOBAL_KEY, DEFAULT_TRASH_COOLDOWN), true);
			cooldownTimer = WorldTimerManager.CreateTimer(cooldown, OnCooldownComplete);
			trainCarModel.CooldownTimerId = cooldownTimer != null ? cooldownTimer.Id : null;

			if (Crate != null)
			{
				Crate.gameObject.SetActive(false);
			}

			if (cooldownTimer == null)
			{
				OnCooldownComplete(null);
			}
		}

		/// <summary>
		/// Gives the car a new order now (ending a trash cooldown).
		/// </summary>
		public void RefreshOrder()
		{
			if (trainCarModel == null)
			{
				return;
			}

			DestroyCooldownTimer();
			UntimedOrdersManager.RefreshTrainCarModel(trainCarModel);
			ShowNewOrder();
		}

		private void OnCooldownComplete(string timerId)
		{
			DetachCooldownTimer();
			if (trainCarModel == null)
			{
				return;
			}

			UntimedOrdersManager.RefreshTrainCarModel(trainCarModel);
			ShowNewOrder();

			if (TrashedOrderCooldownCompleteEvent != null)
			{
				TrashedOrderCooldownCompleteEvent(this);
			}
		}

		private void ShowNewOrder()
		{
			if (Crate != null)
			{
				Crate.gameObject.SetActive(true);
				Crate.AddSocialHelpRequestListeners();
				Crate.UpdateView(true);
			}
		}

		private void DetachCooldownTimer()
		{
			if (cooldownTimer != null)
			{
				cooldownTimer.Complete -= OnCooldownComplete;
				cooldownTimer = null;
			}
		}

		private void DestroyCooldownTimer()
		{
			DetachCooldownTimer();
			if (trainCarModel != null && !string.IsNullOrEmpty(trainCarModel.CooldownTimerId))
			{
				WorldTimerManager.DestroyTimer(trainCarModel.CooldownTimerId);
				trainCarModel.CooldownTimerId = null;
			}
		}

		private void SetTrigger(string trigger)
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.TrySetTrigger(trigger);
			}
		}
	}
}
