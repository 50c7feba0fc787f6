/*
 * Drives a timed-orders building's in-world view from the shared TimedOrdersManager model: a
 * countdown status label, a ready glow, a cooldown object, one flag and one order container per
 * order set, bay open/close animations and a balloon that collects crates. Init builds the view at
 * once if the manager's view is loaded, otherwise it waits for the view-loaded event. UpdateView
 * wires the global and manager events, removing them first so repeat calls register once. Manager
 * start, modify and expire callbacks move bays, flags and crates between states. A granted reward
 * sends crates to hover targets and then into the balloon; after the third crate arrives, the next
 * order set is opened.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Timing;
using TMPro;
using Core;
using Core.AssetManager;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// Receives global dispatcher events through HandleEvent once subscribed in Init or UpdateView.
	/// </summary>
	public class TimedOrdersBuilding : BaseBuilding, IEventHandler
	{
		private const string ORDER_STATUS_LABEL_NAME = "OrderStatusLabel";
		private const string TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER = "TimedOrdersBuildingCountdownTimer";
		private const string READY_GLOW_OBJECT_NAME = "ReadyAnimator";
		/// <summary>
		/// Seconds added per flag when lowering; with three flags the last starts at once, the
		/// middle after 0.2 and the first after 0.4.
		/// </summary>
		private const float LOWER_FLAGS_STAGGER_TIME = 0.2f;
		/// <summary>
		/// The bay animation names take the order set's Id in place of {0}.
		/// </summary>
		private const string ANIM_BAY_OPEN = "bay_open_{0}";
		private const string ANIM_BAY_OPEN_IDLE = "bay_open_idle_{0}";
		private const string ANIM_BAY_CLOSE = "bay_close_{0}";
		private const string TEMP_COOLDOWN_OBJECT = "Cooldown";

		private TextMeshPro orderStatusLabel;
		private GameObject readyGlow;

		private TimedOrdersBuildingOrderContainer[] orderContainers = null;
		private TimedOrdersBuildingFlag[] orderSetFlags = null;
		private TimedOrdersBuildingBalloon balloon;
		private TimedOrdersCrateHoverContainer crateHoverContainer;
		/// <summary>
		/// Set when a reward is granted and never cleared here, so once set it takes precedence
		/// over currentOrderSetId when StartNextOrderSet picks the bay to close.
		/// </summary>
		private TimedOrdersOrderSetModel lastFilledOrderSet = null;
		/// <summary>
		/// Id of the bay last opened or found in the Loading state; OnTimedOrderExpired closes this
		/// bay.
		/// </summary>
		private string currentOrderSetId;
		private Transform tempCooldownObject;
		/// <summary>
		/// Both counters are reset at the start of their animation stage and compared against 3 by
		/// the arrival handlers.
		/// </summary>
		private int numCratesReachedHoverTarget = 0;
		private int numCratesReachedBalloon = 0;
		/// <summary>
		/// This class only clears the flag, when the third crate reaches the balloon.
		/// </summary>
		private bool playingCollectionAnimation;
		private bool countdownHidden;
		private GameObject inWorldAlert;
		private AssetLoadProxy inWorldAlertLoadProxy;

		/// <summary>
		/// Raised from OnCratesCreated after an order container reports that its crates exist.
		/// </summary>
		public System.Action TimedOrderCratesCreatedEvent;

		public TimedOrdersBuildingBalloon Balloon {
			get {
				return balloon;
			}
		}

		public bool PlayingCollectionAnimation
		{
			get { return playingCollectionAnimation; }
			set { playingCollectionAnimation = value; }
		}

		/// <summary>
		/// The setter refreshes the label only after the manager's view is loaded, because
		/// orderStatusLabel is assigned in UpdateView.
		/// </summary>
		public bool CountdownHidden
		{
			get
			{
				return countdownHidden;
			}
			set
			{
				countdownHidden = value;

				if (TimedOrdersManager.Instance.ViewLoaded)
				{
					UpdateOrderStatusLabel();
				}
			}
		}

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding) {

			base.Init(model, buildingType, isNewBuilding);

			if (TimedOrdersManager.Instance.ViewLoaded)
			{
				UpdateView();
			}
			else
			{
				// UpdateView runs later from HandleEvent when this event arrives.
				GlobalEventDispatcher.Subscribe("TIMED_ORDER_MANAGER_VIEW_LOADED", this);
			}

		}

		/// <summary>
		/// Runs from Init, from the view-loaded event and after a repair, so every subscription is
		/// removed before it is added again to avoid duplicate handlers.
		/// </summary>
		private void UpdateView() {

			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_REWARD_GRANTED", this);
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_ROTATED_EVENT", this);

			GlobalEventDispatcher.Subscribe("TIMED_ORDER_REWARD_GRANTED", this);
			GlobalEventDispatcher.Subscribe("PLACEABLE_ROTATED_EVENT", this);

			orderStatusLabel = CachedTransform.FindTransformWithName(ORDER_STATUS_LABEL_NAME).GetComponent<TextMeshPro>();
			readyGlow = CachedTransform.FindTransformWithName(READY_GLOW_OBJECT_NAME).gameObject;
			TimedOrdersManager.Instance.TimedOrdersStartedEvent -= OnTimedOrderStarted;
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;
			TimedOrdersManager.Instance.TimedOrdersExpiredEvent -= OnTimedOrderExpired;
			TimedOrdersManager.Instance.TimedOrdersStartedEvent += OnTimedOrderStarted;
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;
			TimedOrdersManager.Instance.TimedOrdersExpiredEvent += OnTimedOrderExpired;
			UpdateOrderStatusLabel();

			// A missing or empty model is created first so the loops below have order sets to
			// bind.
			if (TimedOrdersManager.Instance.TimedOrdersModel == null || TimedOrdersManager.Instance.TimedOrdersModel.OrderSetModels.Count == 0)
			{
				TimedOrdersManager.Instance.CreateTimedOrdersModel(true, true);
			}

			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			tempCooldownObject = TransformUtils.FindTransformWithName(transform, TEMP_COOLDOWN_OBJECT);

			balloon = GetComponentInChildren<TimedOrdersBuildingBalloon>(true);
			balloon.gameObject.SetActive(false);

			crateHoverContainer = GetComponentInChildren<TimedOrdersCrateHoverContainer>(true);

			orderSetFlags = GetComponentsInChildren<TimedOrdersBuildingFlag>(true);

			// Flags and containers are matched to order sets by position in the child hierarchy,
			// so the building needs at least as many of each as there are order sets.
			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
			{
				orderSetFlags[i].Init(timedOrdersModel.OrderSetModels[i]);
			}

			orderContainers = GetComponentsInChildren<TimedOrdersBuildingOrderContainer>(true);
			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
			{
				orderContainers[i].Init(timedOrdersModel.OrderSetModels[i], false);
			}

			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				// Disable cooldown until we set the view state.
				EnableCooldownObject(false);

				//start correct idle animation on open bay
				foreach (TimedOrdersOrderSetModel orderSet in timedOrdersModel.OrderSetModels)
				{
					// Only the first order set in the Loading state gets its bay shown open and
					// becomes the current bay.
					if (orderSet.OrderSetState == TimedOrdersOrderSetModel.States.Loading)
					{
						string openIdleAnim = string.Format(ANIM_BAY_OPEN_IDLE, orderSet.Id);
						this.TryPlayAnimation(openIdleAnim, openIdleAnim, true, false);
						this.currentOrderSetId = orderSet.Id;
						break;
					}
				}
			}

			// Shown only in COOLDOWN; in the other states it stays hidden.
			EnableCooldownObject(timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN);

			UpdateOrderStatusLabelOrientation();
			SetupSocialHelp("timed-order");
			readyGlow.SetActive((timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY));
		}

		/// <summary>
		/// orderContainers is set to null after the crates are disposed, so later DestroyAllCrates
		/// calls return early.
		/// </summary>
		public override void Dispose() {
			base.Dispose();

			CountdownController.DestroyCountdown(TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER);

			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_REWARD_GRANTED", this);
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_ROTATED_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_MANAGER_VIEW_LOADED", this);

			TimedOrdersManager.Instance.TimedOrdersStartedEvent -= OnTimedOrderStarted;
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;
			TimedOrdersManager.Instance.TimedOrdersExpiredEvent -= OnTimedOrderExpired;

			DestroyAllCrates();
			orderContainers = null;
		}

		public void HandleEvent(string eventType, object eventData) {
			switch (eventType)
			{
				case "TIMED_ORDER_REWARD_GRANTED":
					OnFilledOrderSetRewardGranted(eventData as TimedOrdersOrderSetModel);

					break;
				case "PLACEABLE_ROTATED_EVENT":
					// Only a rotation of this building's own placeable re-mirrors the label.
					if(eventData != null && eventData is Placeable && base.placeable == (Placeable)eventData)
					{
						UpdateOrderStatusLabelOrientation();
					}
					break;
				case "TIMED_ORDER_MANAGER_VIEW_LOADED":
					// Unsubscribing here means the view is built once for this load; UpdateView
					// resubscribes the other events itself.
					GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_MANAGER_VIEW_LOADED", this);
					UpdateView();
					break;
				default:
					break;
			}
		}

		public override void FinishBuildingRepair()
		{
			base.FinishBuildingRepair();
			UpdateView();
		}

		/// <summary>
		/// Any running countdown under the shared name is destroyed first, so each call leaves at
		/// most one countdown. READY shows the localized ready text. Otherwise the countdown runs
		/// to server now plus the timer's remaining milliseconds; for example, 90000 ms sets a
		/// deadline 90 seconds ahead. The direct OnStatusTimerUpdate call fills the label before
		/// the first tick.
		/// </summary>
		private void UpdateOrderStatusLabel() {
			CountdownController.DestroyCountdown(TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER);

			TimedOrdersModel model = TimedOrdersManager.Instance.TimedOrdersModel;
			if (model == null || this.CountdownHidden) {
				orderStatusLabel.text = string.Empty;
				return;
			}

			if (model.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY) {
				orderStatusLabel.text = LocalizationUtils.Get("ready_caps");
			} else {
				ITimer timer = model.TimerId == null ? null : WorldTimerManager.GetTimer(model.TimerId);

				if (timer == null)
				{
					orderStatusLabel.text = string.Empty;
					return;
				}

				CountdownController.CreateCountdown(TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER, ServerTimestampManager.GetNow().AddMilliseconds(timer.TimeRemaining), OnStatusTimerUpdate, null);
				OnStatusTimerUpdate(null, TimeSpan.FromMilliseconds(timer.TimeRemaining));
			}
		}

		private void UpdateOrderStatusLabelOrientation() {
			// Mathf.Sign gives 1 for zero or positive and -1 for negative, so the label's x scale
			// becomes exactly 1 or -1 to match the placeable's mirroring. Any other magnitude it
			// had is discarded.
			float scaleSign = Mathf.Sign(placeable.CachedTransform.localScale.x);
			Vector3 labelScale = orderStatusLabel.transform.localScale;

			labelScale.x = scaleSign;
			orderStatusLabel.transform.localScale = labelScale;
		}

		private void OnTimedOrderStarted() {
			readyGlow.SetActive(false);

			UpdateOrderStatusLabel();
			StartNextOrderSet();
		}

		private void OnTimedOrderModified() {
			UpdateOrderStatusLabel();

			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;
			// Reaching READY hides the cooldown object; the label was already refreshed above.
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY)
			{
				EnableCooldownObject(false);
			}
		}

		/// <summary>
		/// Expiry closes the open bay, clears the crates, shows the cooldown object and lowers
		/// every flag.
		/// </summary>
		private void OnTimedOrderExpired() {
			//either close the last filled orderset, or just close the open orderset
			if (!string.IsNullOrEmpty(this.currentOrderSetId))
			{
				string closeAnim = string.Format(ANIM_BAY_CLOSE, currentOrderSetId);
				this.TryPlayAnimation(closeAnim, closeAnim, true, false);
			}

			DestroyAllCrates();
			EnableCooldownObject(true);
			LowerFlags();
			UpdateOrderStatusLabel();
		}

		/// <summary>
		/// The DisplayIndex of the filled set selects its container. Crate i flies to hover target
		/// i, so there must be at least as many hover targets as crates. The balloon's Enter
		/// animation runs at the same time, and its EnteredEvent starts the second stage.
		/// </summary>
		private void OnFilledOrderSetRewardGranted(TimedOrdersOrderSetModel filledOrderSet) {
			lastFilledOrderSet = filledOrderSet;
			balloon.EnteredEvent += OnBalloonReachedEnterPosition;
			balloon.PlayAnimation("Enter");

			numCratesReachedHoverTarget = 0;
			TimedOrdersBuildingOrderContainer buildingOrderContainer = orderContainers[filledOrderSet.DisplayIndex];
			for (int i = 0; i < buildingOrderContainer.CrateContainers.Length; ++i) {
				buildingOrderContainer.CrateContainers[i].ReachedHoverTargetEvent += OnCrateReachedHoverPosition;
				buildingOrderContainer.CrateContainers[i].AnimateCrateToHoverTarget(crateHoverContainer.HoverTargetTransforms[i]);
			}

			GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_COLLECTION_ANIMATION_STARTED", null);
		}

		/// <summary>
		/// The handler removes itself so each granted reward triggers one balloon stage.
		/// </summary>
		private void OnBalloonReachedEnterPosition() {
			balloon.EnteredEvent -= OnBalloonReachedEnterPosition;
			numCratesReachedBalloon = 0;
			TimedOrdersBuildingOrderContainer buildingOrderContainer = orderContainers[lastFilledOrderSet.DisplayIndex];
			for (var i = 0; i < buildingOrderContainer.CrateContainers.Length; ++i)
			{
				// Arrival at the balloon is reported through the same ReachedHoverTargetEvent as
				// arrival at the hover target, so each stage swaps in its own handler.
				buildingOrderContainer.CrateContainers[i].ReachedHoverTargetEvent += OnCrateReachedBalloon;
				buildingOrderContainer.CrateContainers[i].AnimateCrateToBalloonTarget(balloon.CrateDestination);
			}
		}

		private void OnCrateReachedHoverPosition(TimedOrdersBuildingCrateContainer crateContainer) {
			crateContainer.ReachedHoverTargetEvent -= OnCrateReachedHoverPosition;
			// The hover animation starts when the third crate arrives.
			if (++numCratesReachedHoverTarget >= 3) {
				crateHoverContainer.PlayHoverAnimation();
			}
		}

		private void OnCrateReachedBalloon(TimedOrdersBuildingCrateContainer crateContainer) {
			crateContainer.ReachedHoverTargetEvent -= OnCrateReachedBalloon;
			// After the third crate reaches the balloon, the balloon exits, the next order set
			// opens and the finished event is dispatched.
			if (++numCratesReachedBalloon >= 3) {
				balloon.PlayAnimation("Exit");
				StartNextOrderSet();
				playingCollectionAnimation = false;

				GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", null);
			}
		}

		/// <summary>
		/// In COOLDOWN, the bay of the last filled set, or else the current bay, is closed and the
		/// building is put in its cooldown look. Otherwise the next fillable set raises its flag,
		/// opens its bay and becomes current. The model is then queried again, and crates are built
		/// for the set it returns; a null result only clears the crates.
		/// </summary>
		private void StartNextOrderSet() {
			if (TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				string closeOrderSetId = (lastFilledOrderSet != null) ? lastFilledOrderSet.Id : currentOrderSetId;

				if (!string.IsNullOrEmpty(closeOrderSetId))
				{
					string closeAnim = string.Format(ANIM_BAY_CLOSE, closeOrderSetId);
					this.TryPlayAnimation(closeAnim, closeAnim, true, false);
				}

				DestroyAllCrates();
				EnableCooldownObject(true);
				LowerFlags();
				return;
			}

			TimedOrdersOrderSetModel orderSetModel = TimedOrdersManager.Instance.TimedOrdersModel.GetNextFillableOrderSetModel();
			if (orderSetModel != null) {

				int orderSetIndex = TimedOrdersManager.Instance.TimedOrdersModel.GetOrderSetModelIndex(orderSetModel);
				orderSetFlags[orderSetIndex].PlayAnimation("Enter");

				string openAnim = string.Format(ANIM_BAY_OPEN, orderSetModel.Id);
				this.TryPlayAnimation(openAnim, openAnim, true, false);
				this.currentOrderSetId = orderSetModel.Id;


				TimedOrdersOrderSetModel nextOrderSet = TimedOrdersManager.Instance.TimedOrdersModel.GetNextFillableOrderSetModel();
				CreateOrderCrates(nextOrderSet, true);
			}
		}

		private void LowerFlags()
		{
			// Flags are lowered from last to first; the delay grows by LOWER_FLAGS_STAGGER_TIME
			// for each flag.
			int lastFlag = orderSetFlags.Length - 1;
			for (int flagIndex = lastFlag; flagIndex >= 0; --flagIndex)
			{
				float delay = (lastFlag - flagIndex) * LOWER_FLAGS_STAGGER_TIME;
				orderSetFlags[flagIndex].PlayDelayedAnimation(delay, "Exit");
			}
		}

		/// <summary>
		/// The countdown callback picks the cooldown or the order timer format from the model's
		/// state on every tick.
		/// </summary>
		private void OnStatusTimerUpdate(object key, TimeSpan timeRemaining) {

			TimedOrdersModel model = TimedOrdersManager.Instance.TimedOrdersModel;
			if (model.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN) {
				orderStatusLabel.text = RichTextUtils.CooldownString(timeRemaining);
			} else {
				orderStatusLabel.text = RichTextUtils.TimerString(timeRemaining);
			}
		}

		/// <summary>
		/// Every container's crates are cleared first, so at most one container holds crates
		/// afterward. A null or out-of-range order set returns after that clear. The handler is
		/// attached before Init so that a CratesCreatedEvent raised during Init is not missed.
		/// </summary>
		public void CreateOrderCrates(TimedOrdersOrderSetModel orderSetModel, bool staggerCrateCreation) {

			DestroyAllCrates();

			if (orderSetModel == null)
			{
				return;
			}

			int orderSetIndex = TimedOrdersManager.Instance.TimedOrdersModel.GetOrderSetModelIndex(orderSetModel);
			if (orderSetIndex < 0 || orderSetIndex >= (TimedOrdersManager.Instance.TimedOrdersModel.OrderSetModels.Count))
			{
				return;
			}

			orderContainers[orderSetIndex].CratesCreatedEvent += OnCratesCreated;
			orderContainers[orderSetIndex].Init(orderSetModel, staggerCrateCreation);
		}

		/// <summary>
		/// The handler removes itself so each crate creation is reported once.
		/// </summary>
		private void OnCratesCreated (TimedOrdersBuildingOrderContainer orderContainer) {
			orderContainer.CratesCreatedEvent -= OnCratesCreated;

			if (TimedOrderCratesCreatedEvent != null) {
				TimedOrderCratesCreatedEvent();
			}
		}

		private void DestroyAllCrates() {
			if (orderContainers == null) {
				return;
			}
			foreach (TimedOrdersBuildingOrderContainer container in orderContainers) {
				container.Dispose();
			}
		}

		/// <summary>
		/// Scans containers, then crates, in array order, and returns the first existing crate
		/// whose cargo is not filled; null if there is none.
		/// </summary>
		public WorldTimedOrderCrate GetFirstFillableCrate() {
			foreach (TimedOrdersBuildingOrderContainer container in orderContainers) {
				foreach (TimedOrdersBuildingCrateContainer crateContainer in container.CrateContainers) {
					if (crateContainer.Crate != null && !crateContainer.CargoModel.Filled) {
						return crateContainer.Crate;
					}
				}
			}

			return null;
		}

		public List<WorldTimedOrderCrate> GetAllCrates() {
			List<WorldTimedOrderCrate> crates = new List<WorldTimedOrderCrate>();

			foreach (TimedOrdersBuildingOrderContainer container in orderContainers) {
				foreach (TimedOrdersBuildingCrateContainer crateContainer in container.CrateContainers) {
					if (crateContainer.Crate != null) {
						crates.Add(crateContainer.Crate);
					}
				}
			}

			return crates;
		}

		/// <summary>
		/// Returns null rather than an empty list when no crate is fillable, unlike GetAllCrates.
		/// </summary>
		public List<WorldTimedOrderCrate> GetAllFillableCrates() {
			List<WorldTimedOrderCrate> crates = null;

			foreach (TimedOrdersBuildingOrderContainer container in orderContainers) {
				foreach (TimedOrdersBuildingCrateContainer crateContainer in container.CrateContainers) {
					if (crateContainer.Crate != null && !crateContainer.CargoModel.Filled) {
						if (crates == null) {
							crates = new List<WorldTimedOrderCrate>();
						}

						crates.Add(crateContainer.Crate);
					}
				}
			}

			return crates;
		}

		public int GetNumFillableCrates() {
			int cratesCount = 0;

			foreach (TimedOrdersBuildingOrderContainer container in orderContainers) {
				foreach (TimedOrdersBuildingCrateContainer crateContainer in container.CrateContainers) {
					if (crateContainer.Crate != null && !crateContainer.CargoModel.Filled) {
						cratesCount++;
					}
				}
			}

			return cratesCount;
		}

		private void EnableCooldownObject(bool enabled)
		{
			// Tolerates a building without a Cooldown child.
			if (tempCooldownObject != null)
			{
				tempCooldownObject.gameObject.SetActive(enabled);
			}
		}

		protected override Vector3 SocialHelpAlertOffset
		{
			get
			{
				// Places the social help alert 6 units above the building.
				return new Vector3(0.0f, 6.0f, 0.0f);
			}
		}
	}
}
