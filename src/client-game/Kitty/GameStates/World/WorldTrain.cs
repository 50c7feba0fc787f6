/*
 * Moves an order train between a request stop and a reward stop by scrubbing animator clips with a
 * LeanTween value tween instead of letting them play freely. Init loads the animator controller
 * named by the train Id, colors the engine and cars, then either snaps the train to its stop or
 * sends it in. SendOffRequestTrain runs request_to_reward to the clip end, and its callback reruns
 * reward_to_request up to the stop. SendOffRewardTrain does the reverse after rebuilding the
 * model. currentAnimationTValue is shared by every tween as its start point, so it is reset to 0
 * before a new clip begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.Utils;
using System.Collections;
using Core;
using Core.Utils;
using Kitty.GameStates.World.Buildings;

namespace Kitty.GameStates.World {
	public class WorldTrain : MonoBehaviour {

		public const string ASSET_ID = "WorldTrain";
		public const string ANIMATOR_CONTROLLER_PATH = "AnimatorControllers/{0}";
		private const string SMOKE_PARTICLE_SYSTEM_NAME = "ChimneySmoke";
		public const string ANIM_REQUEST_TO_REWARD = "request_to_reward";
		public const string ANIM_REWARD_TO_REQUEST = "reward_to_request";
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

		[SerializeField]
		private float trainTweenTime = 4.0f;

		private WorldTrainCar[] trainCars;
		private WorldTrainEngine trainEngine;
		private ParticleSystem smokeParticleSystem;
		private TrainModel trainModel;
		private Animator animator;
		private Marker[] markers;
		private string currentAnimationName;
		private float currentAnimationTValue;
		private bool stoppedAtTrainStation = false;
		private int trainCarFillAnimsInProgress = 0;
		private System.Action trainTweenedAnimationCompleteCallback;

		public Action ReachedTrainStationEvent;
		public Action<string> AnimationCompleteEvent;
		public Action<string> AnimationEventTriggeredEvent;

		/// <summary>
		/// Normalized stop times indexed by car count minus one, so they cover 1 to 5 cars; for
		/// example, 3 cars in REQUEST stop at 0.40468228.
		/// </summary>
		private List<float> requestTrainStopAnimationTValues = new List<float>() { 0.3865f, 0.39464882f, 0.40468228f, 0.4147157f, 0.42809364f };
		private List<float> rewardTrainStopAnimationTValues = new List<float>() { 0.48494983f, 0.4949833f, 0.5083612f, 0.51839465f, 0.5250836f };

		/// <summary>
		/// Looked up directly by train Id in Init, so every train Id must be a key here.
		/// </summary>
		private Dictionary<string, Color> requestTrainColors = new Dictionary<string, Color> { {"train_1", new Color32(251, 40, 40, 206) }, { "train_2", new Color32(69, 245, 36, 206) },
			{ "train_3", new Color32(0, 109, 236, 206) } };
			
		public TrainModel TrainModel {
			get {
				return trainModel;
			}
		}

		public WorldTrainCar[] TrainCars {
			get {
				return trainCars;
			}
		}

		public bool StoppedAtTrainStation {
			get {
				return this.stoppedAtTrainStation;
			}
		}

		public float TrainTweenTime {
			get {
				return trainTweenTime;
			}
			set {
				trainTweenTime = value;
			}
		}

		public int TrainCarFillAnimsInProgress
		{
			get { return trainCarFillAnimsInProgress; }
			set { trainCarFillAnimsInProgress = value; }
		}

		/// <summary>
		/// A null model is stored and Init returns before any component is fetched.
		/// </summary>
		public void Init(TrainModel trainModel, bool newTrain) {

			this.trainModel = trainModel;
			if (trainModel == null) {
				return;
			}
			
			animator = GetComponent<Animator>();
			markers = gameObject.GetComponentsInChildren<Marker>(true);

			var particleSystemTransform = TransformUtils.FindTransformContainingName(transform, SMOKE_PARTICLE_SYSTEM_NAME);
			if (particleSystemTransform != null)
			{
				smokeParticleSystem = particleSystemTransform.GetComponent<ParticleSystem>();
			}
			
			animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(string.Format(ANIMATOR_CONTROLLER_PATH, trainModel.Id));
			this.trainEngine = gameObject.GetComponentInChildren<WorldTrainEngine>();
			trainEngine.Init(this);
			
			trainCars = gameObject.GetComponentsInChildren<WorldTrainCar>(true);
			
			foreach (WorldTrainCar trainCar in this.trainCars)
			{
				this.trainEngine.SetColor(this.requestTrainColors[trainModel.Id]);
				trainCar.SetRequestCarColor(requestTrainColors[trainModel.Id]);
			}

			UpdateTrainCars();

			// A new train other than train_1 tweens in from the clip start; an existing train is
			// snapped to its stop and counts as stopped.
			if (newTrain)
			{
				//if its not the first train
				if (trainModel.Id != "train_1")
				{
					SendRequestTrainToStation();
				}
			}
			else
			{
				SetTrainOrientation();
				this.stoppedAtTrainStation = true;
			}

			// Scale stays zero until the end of this frame, after the pose has been applied.
			HideTrain();
			StartCoroutine(UnhideTrain());
		}

		public void Dispose() {
			foreach (WorldTrainCar trainCar in this.trainCars)
			{
				trainCar.Dispose();
			}
		}

		/// <summary>
		/// Every car is hidden, then only the first TrainSize cars are disposed and re-initialized
		/// with their car models; the rest stay hidden.
		/// </summary>
		private void UpdateTrainCars() {
			HideTrainCars();
			if (trainModel == null) {
				return;
			}

			for (int i = 0; i < this.trainCars.Length; i++) {
				if (i < trainModel.TrainSize) {
					trainCars[i].Dispose();
					trainCars[i].Init(this, trainModel.TrainCarModels[i]);
				}
			}
		}

		public void UpdateView() {
			for (int i = 0; i < this.trainCars.Length; i++) {
				if (i < trainModel.TrainSize) {
					trainCars[i].UpdateView();
				} else {
					trainCars[i].Hide();
				}
			}
		}

		public void UpdateOrientation() {
			UpdateTrainCars();
			SetTrainOrientation();
		}

		private void HideTrainCars() {
			foreach (WorldTrainCar car in this.trainCars) {
				car.Hide();
			}
		}

		public WorldTrainCar GetTrainCar(int index) {
			if (index < trainCars.Length) {
				return trainCars[index];
			}
			return null;
		}

		private void PlaySmokeEffect()
		{
			if (smokeParticleSystem != null)
			{
				this.smokeParticleSystem.Play();
			}
		}

		private void StopSmokeEffect()
		{
			if (smokeParticleSystem != null)
			{
				this.smokeParticleSystem.Stop();
			}
			
		}

		public void RemoveAllSocialHelpListeners() {
			foreach (WorldTrainCar trainCar in trainCars) {
				trainCar.Crate.RemoveSocialHelpRequestListeners();
			}
		}

		public void SendRequestTrainToStation() {
			// The tween starts from the beginning of the clip.
			currentAnimationTValue = 0.0f;
			this.PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, GetAnimationStopTValue(), this.OnTrainReachedStation);
		}

		public void SendOffRequestTrain() {
            this.trainModel.CreateTrainCarGoodsRewardData();

			PlaySmokeEffect();

			ActionTracker.Track("untimed-order-filled");
			AudioManager.PlayAudio("sfx_train_departs");

			// A t of 1.0 runs the clip to its end, off-screen from the stop.
			this.PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, 1.0f, this.OnRequestTrainReachedDestination);
			this.EnableCarColliders(false);

			this.stoppedAtTrainStation = false;
		}

		private void OnRequestTrainReachedDestination() {
			//prepare carts to be set for the reward animation
			currentAnimationTValue = 0.0f;
			UpdateTrainCars();

			this.PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, GetAnimationStopTValue(), this.OnTrainReachedStation);
			AudioManager.PlayAudio("sfx_train_arrives");

			GlobalEventDispatcher.DispatchEvent("TRAIN_REACHED_DELIVERY_DESTINATION", null);
		}

		public void SendOffRewardTrain() {
			ActionTracker.Track("untimed-order-rewards-collected");

			UntimedOrdersManager.CreateTrainModel(this.trainModel.Id, false);
			AudioManager.PlayAudio("sfx_train_departs");
			PlaySmokeEffect();
			
			this.PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, 1.0f, this.OnRewardTrainReachedDestination);
			EnableCarColliders(false);

			this.stoppedAtTrainStation = false;
		}

		private void OnRewardTrainReachedDestination() {
			//prepare carts to be set for the request animation
			currentAnimationTValue = 0.0f;
			// The model is fetched again because SendOffRewardTrain asked UntimedOrdersManager to
			// create a new one for this Id.
			trainModel = UntimedOrdersManager.GetTrainModel(this.trainModel.Id);
			UpdateTrainCars();

			this.PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, this.GetAnimationStopTValue(), this.OnTrainReachedStation);
			EnableCarColliders(true);

			AudioManager.PlayAudio("sfx_train_arrives");
		}

		private void OnTrainReachedStation() {
			StopSmokeEffect();
			EnableCarColliders(true);
			this.stoppedAtTrainStation = true;

			if (ReachedTrainStationEvent != null) {
				ReachedTrainStationEvent();
			}
		}

		/// <summary>
		/// currentAnimationTValue is set to the stop time first, so PlayTweenedAnimation takes its
		/// equal-value branch and snaps the pose without tweening.
		/// </summary>
		private void SetTrainOrientation() {
			this.currentAnimationTValue = GetAnimationStopTValue();

			if (this.trainModel.TrainState == TrainModel.TrainStates.REQUEST) {
				this.PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, this.currentAnimationTValue, null);
			}
			else {
				this.PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, this.currentAnimationTValue, null);
			}
		}

		private void HideTrain() {
			transform.localScale = Vector3.zero;
		}

		private IEnumerator UnhideTrain() {
			yield return new WaitForEndOfFrame();
			transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Any tween on this object is cancelled first. If the current and target times are
		/// approximately equal, the clip is posed at the target, frozen with speed 0, and the
		/// callback runs at once. Otherwise the callback is stored and t is eased with
		/// easeInOutExpo over trainTweenTime seconds, reposing the clip on each update.
		/// </summary>
		public void PlayTweenedAnimation(string animationName, float destinationTValue, System.Action animationCompleteCallback) {
			currentAnimationName = animationName;
			LeanTween.cancel(gameObject);

			if (Mathf.Approximately(this.currentAnimationTValue, destinationTValue)) {
				this.animator.Play(animationName, 0, destinationTValue);
				animator.speed = 0;

				if (animationCompleteCallback != null) {
					animationCompleteCallback();
				}
			} else {
				trainTweenedAnimationCompleteCallback = animationCompleteCallback;
				animator.speed = 1f;
				LeanTween.value(gameObject, currentAnimationTValue, destinationTValue, this.trainTweenTime).setOnUpdate(OnAnimationTValueTweenUpdate).setOnComplete(OnAnimationTValueTweenComplete).setEase(LeanTweenType.easeInOutExpo);
			}
		}

		private void OnAnimationTValueTweenUpdate(float tVal) {
			if (String.IsNullOrEmpty(this.currentAnimationName)) {
				logger.Warn("Attempting to play empty train animation on train {0}", this.trainModel.Id);
				return;
			}
			this.currentAnimationTValue = tVal;
			this.animator.Play(this.currentAnimationName, 0, this.currentAnimationTValue);
		}

		private void OnAnimationTValueTweenComplete() {
			this.animator.speed = 0;
			if (trainTweenedAnimationCompleteCallback != null) {
				// The callback is cleared before it runs, so a callback that starts another tween
				// can store its own callback.
				System.Action tmpCallback = trainTweenedAnimationCompleteCallback;
				trainTweenedAnimationCompleteCallback = null;
				tmpCallback();
			}
		}

		/// <summary>
		/// Uses the same car-count indexing as the stop tables, so the count must be between 1 and
		/// 5.
		/// </summary>
		public float GetAnimationStopTValue() {
			if (this.trainModel.TrainState == TrainModel.TrainStates.REQUEST) {
				return this.requestTrainStopAnimationTValues[this.trainModel.TrainCarModels.Count - 1];
			}
			else {
				return this.rewardTrainStopAnimationTValues[this.trainModel.TrainCarModels.Count - 1];
			}
		}

		public void PlayAnimation(string animationName) {
			animator.speed = 1f;
			this.animator.Play(animationName, 0, 0f);
		}

		private void OnAnimationComplete(string animationName) {
			if (this.AnimationCompleteEvent != null) {
				this.AnimationCompleteEvent(animationName);
			}
		}

		private void OnTriggerAnimationEvent(string eventName) {
			if (this.AnimationEventTriggeredEvent != null) {
				this.AnimationEventTriggeredEvent(eventName);
			}
		}

		public void EnableCarColliders(bool enable) {
			WorldTrainCar[] trainCars = this.trainCars;
			foreach (WorldTrainCar trainCar in trainCars) {
				// Without includeInactive, only colliders on active objects are toggled.
				Collider[] colliders = trainCar.GetComponentsInChildren<Collider>();
				foreach (Collider colider in colliders) {
					colider.enabled = enable;
				}
			}
		}

		public Marker GetMarker(string markerId) {
			// Matches on the marker's GameObject name; returns null when no marker matches.
			return this.markers.FirstOrDefault(marker => marker.name == markerId);
		}
	}
}
