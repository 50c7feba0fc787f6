/*
 * Drives one train car's crate. Init binds it to a car, wires the inventory and social-help
 * listeners, then UpdateView picks a UI state, icon, quantity and animation from the car model,
 * the train state and the help entries. While the crate is bound, inventory changes and the base
 * class's help callbacks rerun the fillability check or the whole view. Both fill sequences go
 * through StartFill, which waits fillAnimationDelay, plays an optional close state to its end and
 * then raises FillAnimationCompleteEvent. Init calls Dispose first, so binding again does not add
 * the inventory handler twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates.Visit;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The crate on a train car. While the train asks for goods it shows the good and quantity the car wants (and
	/// whether the player has them); a filled car's crate closes. While the train brings its rewards it shows the car's
	/// reward until it is collected. Filling plays the crate's fill and close animations, then raises
	/// FillAnimationCompleteEvent with the car.
	/// </summary>
	public class WorldTrainCarCrate : BaseOrderCrate
	{
		/// <summary>
		/// Optional animator state for collecting a reward; CollectReward falls back to ANIM_CLOSE
		/// when the animator lacks it.
		/// </summary>
		public const string ANIM_COLLECT = "Collect";

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private SpriteRenderer iconSpriteRenderer;

		[SerializeField]
		private TextMeshPro quantityLabel;

		[SerializeField]
		private UIStateController uiStateController;

		/// <summary>
		/// Seconds Fill waits before the close animation starts, giving the enter animation started
		/// by PlayFillSequence time to play.
		/// </summary>
		[SerializeField]
		private float fillAnimationDelay = 0.3f;

		/// <summary>
		/// Null until Init. Model reads through it, so every method treats a missing car the same
		/// as a missing model.
		/// </summary>
		private WorldTrainCar trainCar;
		private SpriteIcon icon;

		/// <summary>
		/// Raised once per StartFill with the bound car: either after the coroutine ends, or at
		/// once when the object is inactive.
		/// </summary>
		public Action<WorldTrainCar> FillAnimationCompleteEvent;

		private TrainModel.TrainCarModel Model
		{
			get { return trainCar != null ? trainCar.TrainCarModel : null; }
		}

		public void Init(WorldTrainCar trainCar)
		{
			// Drops subscriptions, the icon and running coroutines from any earlier binding before
			// the base Init runs.
			Dispose();
			Init();

			this.trainCar = trainCar;
			// Falls back to an Animator on the same object when none is assigned in the inspector.
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}

			// Without a car model the crate stays unbound: no inventory listener, no help lookup
			// and no view update.
			if (Model == null)
			{
				return;
			}

			InventoryManager.OnInventoryModified += OnInventoryChanged;

			// During a visit the help entries are read at once from the visited state's lists; at
			// home they arrive later through the OnReceived callbacks.
			if (inVisitState)
			{
				VisitState visitState = KittyGameStateController.Instance.CurrentState as VisitState;
				string trainId = Model.TrainModel.Id;
				// Entries are matched on the untimed-order type, the train id and this car's index
				// in the train, so each car finds only its own request.
				socialHelpPendingEntry = SocialHelpManager.GetRequestEntryMatchingRequirements(visitState.ActiveHelpRequests, "untimed-order", trainId, Model.IndexOrderInParentTrain);
				socialHelpCompletedEntry = SocialHelpManager.GetRequestEntryMatchingRequirements(visitState.CompletedHelpRequests, "untimed-order", trainId, Model.IndexOrderInParentTrain);
			}
			else
			{
				AddSocialHelpRequestListeners();
			}

			// Passing true lets the first view play its idle or sign-enter animation.
			UpdateView(true);
		}

		public override void Dispose()
		{
			base.Dispose();
			InventoryManager.OnInventoryModified -= OnInventoryChanged;
			if (icon != null)
			{
				icon.Unload();
			}
			StopAllCoroutines();
			helperContact = null;
		}

		/// <summary>
		/// Shows the car's request or reward as its model and the train's state say.
		/// </summary>
		public void UpdateView(bool playAnimation)
		{
			// Checks run in this order: reward phase, then filled car, then a friend's completed
			// help, else the open request. Example: a train in REWARD with RewardCollected false
			// shows the reward icon with quantity 1, whether or not the car was filled.
			TrainModel.TrainCarModel model = Model;
			if (model == null)
			{
				return;
			}

			if (model.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
			{
				if (model.RewardCollected)
				{
					ChangeUIState(UI_STATE_ORDER_FILLED);
					PlayIf(playAnimation, ANIM_CLOSED_IDLE);
				}
				else
				{
					// An empty RewardId leaves rewardDef null, so SetIcon receives null.
					ItemDef rewardDef = string.IsNullOrEmpty(model.RewardId) ? null : ItemManager.GetItemDef<ItemDef>(model.RewardId);
					SetIcon(rewardDef != null ? rewardDef.IconAssetId : null);
					SetQuantity(1);
					ChangeUIState(UI_STATE_ORDER_FILLABLE);
					PlayIf(playAnimation, ANIM_OPEN_IDLE);
				}
				return;
			}

			if (model.Filled)
			{
				// A filled car with a helper id shows the helped state and the helper's portrait
				// instead of the plain filled state.
				if (!string.IsNullOrEmpty(model.HelperUserId))
				{
					ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
					LoadSocialHelpersPortrait(model.HelperUserId);
				}
				else
				{
					ChangeUIState(UI_STATE_ORDER_FILLED);
				}
				PlayIf(playAnimation, ANIM_CLOSED_IDLE);
			}
			else if (socialHelpCompletedEntry != null)
			{
				// A completed help entry on a car not yet marked filled still shows the
				// requirement, the helper and an open crate. The bounce and particles play only at
				// home, whatever playAnimation says.
				ShowRequirement();
				ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
				LoadSocialHelpersPortrait(socialHelpCompletedEntry.HelperUserId);
				if (inVisitState)
				{
					PlayIf(true, ANIM_OPEN_IDLE);
				}
				else
				{
					PlayIf(true, ANIM_OPEN_BOUNCE);
					LoadHelpReadyParticleSystem();
				}
			}
			else
			{
				ShowRequirement();
				UpdateOrderFillability();
				PlayIf(playAnimation, ANIM_SIGN_ENTER);
			}
		}

		/// <summary>
		/// The fill of a car the player (or a visiting helper) filled: the goods go in, the crate closes.
		/// </summary>
		public void PlayFillSequence()
		{
			// Unsubscribing means inventory changes during the fill no longer rerun
			// UpdateOrderFillability and overwrite the filled UI state.
			InventoryManager.OnInventoryModified -= OnInventoryChanged;
			if (inVisitState)
			{
				ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
				PlayIf(true, ANIM_OPEN_ENTER);
				LoadSocialHelpersPortrait(ServerIdentityManager.ClientIdentity);
			}
			else
			{
				ChangeUIState(UI_STATE_ORDER_FILLED);
				PlayIf(true, ANIM_ENTER);
			}

			// During a visit no close animation plays: the crate stays open, and the event fires
			// after the delay alone.
			StartFill(inVisitState ? null : ANIM_CLOSE);
		}

		/// <summary>
		/// The fill of a car a friend filled for the player: the crate closes over the friend's goods.
		/// </summary>
		public void PlayHelpedFillSequence()
		{
			// With a completed help entry the crate was left open (ANIM_OPEN_IDLE or
			// ANIM_OPEN_BOUNCE), so it closes from the open pose; otherwise it plays the regular
			// close.
			StartFill(socialHelpCompletedEntry == null ? ANIM_CLOSE : ANIM_OPEN_CLOSE);
		}

		/// <summary>
		/// The car's reward was taken: the crate closes.
		/// </summary>
		public void CollectReward()
		{
			ChangeUIState(UI_STATE_ORDER_FILLED);
			// Prefers the collect state and falls back to close. Nothing plays if the animator has
			// neither.
			PlayIf(true, HasState(ANIM_COLLECT) ? ANIM_COLLECT : ANIM_CLOSE);
		}

		public void PlayAnimation(string animationState)
		{
			PlayIf(true, animationState);
		}

		public void ChangeUIState(string newState)
		{
			if (uiStateController != null)
			{
				uiStateController.ChangeState(newState);
			}
		}

		public void UpdateOrderFillability()
		{
			TrainModel.TrainCarModel model = Model;
			// Fillable when the owned count meets the required count. Example: owning 5 with 5
			// required is fillable, owning 4 is not. No model counts as not fillable.
			bool fillable = model != null && InventoryManager.InventoryItemCount(model.RequiredGoodId) >= model.RequiredGoodCount;

			// A pending help request selects the help variant of both states. Otherwise the order
			// is never shown as fillable during a visit.
			if (socialHelpPendingEntry != null)
			{
				ChangeUIState(fillable ? UI_STATE_ORDER_FILLABLE_HELP : UI_STATE_ORDER_NOT_FILLABLE_HELP);
			}
			else
			{
				ChangeUIState(fillable && !inVisitState ? UI_STATE_ORDER_FILLABLE : UI_STATE_ORDER_NOT_FILLABLE);
			}
		}

		protected override void OnReceivedUsersPendingRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{
			if (Model == null)
			{
				return;
			}

			// Once an entry is found, the pending listeners are removed and any completed entry is
			// cleared, so these callbacks never leave both entries set.
			socialHelpPendingEntry = SocialHelpManager.GetUsersPendingRequestEntry("untimed-order", Model.TrainModel.Id, Model.IndexOrderInParentTrain);
			if (socialHelpPendingEntry != null)
			{
				RemoveReceivePendingRequestsListeners();
				socialHelpCompletedEntry = null;
			}
			// Passing false refreshes the state without replaying the entry animation.
			UpdateView(false);
		}

		protected override void OnReceivedUsersCompletedRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{
			if (Model == null)
			{
				return;
			}

			socialHelpCompletedEntry = SocialHelpManager.GetUsersCompletedRequestEntry("untimed-order", Model.TrainModel.Id, Model.IndexOrderInParentTrain);
			if (socialHelpCompletedEntry != null)
			{
				RemoveReceiveCompletedRequestsListeners();
				socialHelpPendingEntry = null;
			}
			UpdateView(false);
		}

		private void ShowRequirement()
		{
			TrainModel.TrainCarModel model = Model;
			// Relies on a non-null model; its only caller, UpdateView, has already checked this.
			GoodsDef goodsDef = ItemManager.GetItemDef<GoodsDef>(model.RequiredGoodId);
			SetIcon(goodsDef != null ? goodsDef.IconAssetId : null);
			SetQuantity(model.RequiredGoodCount);
		}

		private void StartFill(string closeAnimation)
		{
			// Stops an earlier fill so that each StartFill raises at most one completion. This
			// also stops any other coroutine on the crate.
			StopAllCoroutines();
			// Coroutines cannot start on an inactive object, so an inactive crate raises the
			// completion at once and skips the delay.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Fill(closeAnimation));
			}
			else
			{
				OnFillComplete();
			}
		}

		private IEnumerator Fill(string closeAnimation)
		{
			yield return new WaitForSeconds(fillAnimationDelay);

			// A close state the animator lacks goes straight to the event after the delay.
			if (closeAnimation != null && HasState(closeAnimation))
			{
				int hash = Animator.StringToHash(closeAnimation);
				animator.Play(hash, 0, 0f);
				// Waits one frame so the animator reports the newly played state before the loop
				// checks it.
				yield return null;

				while (animator != null)
				{
					AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
					// The wait ends when the animator has left the state (through a transition or
					// another Play) or a non-looping state has reached its end. A looping state
					// ends only by leaving it. A destroyed animator also ends the wait.
					if (info.shortNameHash != hash || (!info.loop && info.normalizedTime >= 1f))
					{
						break;
					}
					yield return null;
				}
			}

			OnFillComplete();
		}

		private void OnFillComplete()
		{
			if (FillAnimationCompleteEvent != null)
			{
				FillAnimationCompleteEvent(trainCar);
			}
		}

		private bool HasState(string state)
		{
			return animator != null && animator.HasState(0, Animator.StringToHash(state));
		}

		/// <summary>
		/// Restarts the state from time 0 on layer 0; a state the animator lacks is ignored.
		/// </summary>
		private void PlayIf(bool play, string state)
		{
			if (play && HasState(state))
			{
				animator.Play(state, 0, 0f);
			}
		}

		private void SetQuantity(int quantity)
		{
			if (quantityLabel != null)
			{
				quantityLabel.text = LocalizationUtils.Get("quantity-required", new Dictionary<string, string>
				{
					{ "{QUANTITY}", quantity.ToString() }
				});
			}
		}

		private void SetIcon(string assetId)
		{
			if (icon == null)
			{
				icon = new SpriteIcon(iconSpriteRenderer);
			}
			// Loads only when the asset id changes, so repeated UpdateView calls for the same good
			// do not reload the sprite.
			if (assetId != icon.AssetKey)
			{
				icon.Show(assetId);
			}
		}

		private void OnInventoryChanged(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
		{
			TrainModel.TrainCarModel model = Model;
			// Reacts only to the required good, and only while the car is unfilled and the train
			// is in its request phase.
			if (model != null && !model.Filled && model.RequiredGoodId == itemId && model.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
			{
				UpdateOrderFillability();
			}
		}
	}
}
