/*
 * Drives the world crate that shows one timed-order cargo slot. Init binds the crate to its
 * container and cargo model, caches components and subscribes to inventory changes, and UpdateView
 * then picks a UI state and animation. The choice depends on whether the cargo is filled, a help
 * request for it has been completed, or it still waits for goods. A fill runs PlayFillSequence,
 * then the delayed sprite-fill coroutine, then a closing animation whose end raises
 * FillAnimationCompleteEvent. In visit state the event is raised straight after the sprite fill.
 * Dispose releases the icon load, unsubscribes and applies any pending reward contexts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.GameStates.Visit;
using Kitty.Managers;
using Kitty.Misc;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class WorldTimedOrderCrate : BaseOrderCrate
	{
		public const string ASSET_ID = "WorldTimedOrderCrate";

		[SerializeField]
		private SkinnedMeshRenderer crateMeshRenderer;

		[SerializeField]
		private SkinnedMeshRenderer signMeshRenderer;

		[SerializeField]
		private SpriteRenderer requiredItemSpriteRenderer;

		[SerializeField]
		private TextMeshPro quantityLabel;

		[SerializeField]
		private GameObject spriteFillContainer;

		[SerializeField]
		private GameObject crateShadow;

		[SerializeField]
		private GameObject tooltipTarget;

		/// <summary>
		/// Seconds the fill coroutine waits before it sets the fill sprites and starts the
		/// sprite-fill animation.
		/// </summary>
		[SerializeField]
		private float spriteFillAnimationDelay = 0.3f;

		private Transform cachedTransform;

		private TimedOrdersBuildingCrateContainer parentContainer;

		private UIStateController uiStateController;

		private Animator animator;

		private TimedOrdersCargoModel timedOrderCargoModel;

		private AssetLoadProxy requiredItemAssetLoadProxy;

		private Sprite requiredItemSprite;

		/// <summary>
		/// Static, so every crate shares it; it is filled by the load callback started in Init.
		/// </summary>
		private static Sprite fillTokenSprite;

		/// <summary>
		/// Non-null once any crate has started the token icon load, which keeps later crates from
		/// loading it again.
		/// </summary>
		private static AssetLoadProxy fillTokenLoadProxy;

		private Animator spriteFillAnimator;

		private AnimatorProxy spriteFillAnimatorProxy;

		/// <summary>
		/// Collected from spriteFillContainer in Init, inactive children included, so hidden
		/// renderers can be filled too.
		/// </summary>
		private SpriteRenderer[] fillSprites;

		private BoxCollider boxCollider;

		/// <summary>
		/// Each context is applied and the list cleared in Dispose, so a context queued here takes
		/// effect when the crate is disposed or re-initialised.
		/// </summary>
		private List<IDeltaContext> rewardContextsToApply;

		public Transform CachedTransform
		{
			get
			{
				// The cast uses Unity's overloaded equality, so a destroyed transform also counts
				// as null and is fetched again.
				if ((UnityEngine.Object)cachedTransform == (UnityEngine.Object)null)
				{
					cachedTransform = base.transform;
				}
				return cachedTransform;
			}
		}

		public TimedOrdersBuildingCrateContainer ParentContainer
		{
			get
			{
				return parentContainer;
			}
		}

		public TimedOrdersCargoModel TimedOrderCargoModel
		{
			get
			{
				return timedOrderCargoModel;
			}
		}

		public BoxCollider BoxCollider
		{
			get
			{
				return boxCollider;
			}
			set
			{
				boxCollider = value;
			}
		}

		public GameObject CrateShadow
		{
			get
			{
				return crateShadow;
			}
		}

		public List<IDeltaContext> RewardContextsToApply
		{
			get
			{
				return rewardContextsToApply;
			}
			set
			{
				rewardContextsToApply = value;
			}
		}

		/// <summary>
		/// Outside visit state this fires when a closing animation reports completion; in visit
		/// state it fires right after the sprite fill ends.
		/// </summary>
		public Action<WorldTimedOrderCrate> FillAnimationCompleteEvent;

		public void Init(TimedOrdersBuildingCrateContainer parentContainer, TimedOrdersCargoModel timedOrderCargoModel)
		{
			// Calling Dispose first drops any earlier icon load and inventory subscription, so
			// re-initialising a reused crate does not subscribe twice.
			Dispose();
			Init();
			this.parentContainer = parentContainer;
			this.timedOrderCargoModel = timedOrderCargoModel;
			uiStateController = GetComponent<UIStateController>();
			animator = GetComponent<Animator>();
			boxCollider = GetComponentInChildren<BoxCollider>(true);
			spriteFillAnimator = spriteFillContainer.GetComponent<Animator>();
			spriteFillAnimatorProxy = spriteFillContainer.GetComponent<AnimatorProxy>();
			fillSprites = spriteFillContainer.GetComponentsInChildren<SpriteRenderer>(true);
			InventoryManager.OnInventoryModified += OnInventoryChanged;
			// In visit state the help entries come from the visit state's active and completed
			// lists, matched on this order set id and cargo id.
			if (inVisitState)
			{
				VisitState visitState = KittyGameStateController.Instance.CurrentState as VisitState;
				socialHelpPendingEntry = SocialHelpManager.GetRequestEntryMatchingRequirements(visitState.ActiveHelpRequests, "timed-order", timedOrderCargoModel.OrderSetModel.Id, timedOrderCargoModel.Id);
				socialHelpCompletedEntry = SocialHelpManager.GetRequestEntryMatchingRequirements(visitState.CompletedHelpRequests, "timed-order", timedOrderCargoModel.OrderSetModel.Id, timedOrderCargoModel.Id);
			}
			UpdateView(true);
			// Outside visit state the entries arrive later through OnReceivedUsersPendingRequests
			// and OnReceivedUsersCompletedRequests, which refresh the view.
			if (!inVisitState)
			{
				AddSocialHelpRequestListeners();
				SocialHelpManager.RetrieveUsersActiveRequests(false);
				SocialHelpManager.RetrieveUsersCompletedRequests(null, false);
			}
			// The token icon loads only while no proxy exists; if the item def is missing, the
			// proxy stays null and the next Init tries again.
			if (fillTokenLoadProxy == null)
			{
				ConsumableTokenDef itemDef = ItemManager.GetItemDef<ConsumableTokenDef>(GlobalsManager.Get<string>("ft-balloons-item-id"));
				if (itemDef != null)
				{
					fillTokenLoadProxy = AssetManager.Instance.LoadAssetAsync(itemDef.IconAssetId, delegate
					{
						fillTokenSprite = GetSpriteFromAssetLoadProxy(fillTokenLoadProxy);
					}, null, false);
				}
			}
		}

		public override void Dispose()
		{
			// Releases the icon load and the inventory subscription before the reward contexts are
			// applied and cleared, so each context is applied only once.
			base.Dispose();
			UnloadIconAsset(requiredItemAssetLoadProxy);
			requiredItemAssetLoadProxy = null;
			requiredItemSprite = null;
			InventoryManager.OnInventoryModified -= OnInventoryChanged;
			if (rewardContextsToApply != null)
			{
				foreach (IDeltaContext item in rewardContextsToApply)
				{
					item.Apply();
				}
				rewardContextsToApply.Clear();
			}
			helperContact = null;
		}

		public void UpdateView(bool playAnimation)
		{
			// Filled cargo takes priority over a completed help entry, and both take priority over
			// showing the requirement. playAnimation does not gate the completed-help branch,
			// which always plays an animation.
			if (timedOrderCargoModel.Filled)
			{
				// A non-empty helper id means another user filled the order, so that user's
				// portrait is shown.
				if (!string.IsNullOrEmpty(timedOrderCargoModel.HelperUserId))
				{
					ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
					LoadSocialHelpersPortrait(timedOrderCargoModel.HelperUserId);
				}
				else
				{
					ChangeUIState(UI_STATE_ORDER_FILLED);
				}
				if (playAnimation)
				{
					animator.Play(ANIM_CLOSED_IDLE);
				}
			}
			else if (socialHelpCompletedEntry != null)
			{
				GoodsDef itemDef = ItemManager.GetItemDef<GoodsDef>(timedOrderCargoModel.RequiredGoodId);
				if (itemDef != null)
				{
					SetItemIcon(itemDef.IconAssetId, ref requiredItemAssetLoadProxy, OnRequiredIconLoaded);
				}
				ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
				LoadSocialHelpersPortrait(socialHelpCompletedEntry.HelperUserId);
				if (inVisitState)
				{
					animator.Play(ANIM_OPEN_IDLE);
				}
				else
				{
					animator.Play(ANIM_OPEN_BOUNCE);
					LoadHelpReadyParticleSystem();
				}
			}
			else
			{
				UpdateOrderRequirement();
				if (playAnimation)
				{
					animator.Play(ANIM_SIGN_ENTER);
				}
			}
		}

		public void ChangeUIState(string newState)
		{
			uiStateController.ChangeState(newState);
		}

		public void PlayFillSequence()
		{
			// Unsubscribing here keeps inventory changes during the fill from calling
			// UpdateOrderRequirement and resetting the sign.
			InventoryManager.OnInventoryModified -= OnInventoryChanged;
			if (inVisitState)
			{
				ChangeUIState(UI_STATE_ORDER_FILLED_HELPED);
				animator.Play(ANIM_OPEN_ENTER);
				LoadSocialHelpersPortrait(ServerIdentityManager.ClientIdentity);
			}
			else
			{
				ChangeUIState(UI_STATE_ORDER_FILLED);
				animator.Play(ANIM_ENTER);
			}
			StartCoroutine(PlaySpriteFillAnimation());
		}

		public void PlayHelpedFillSequence()
		{
			StartCoroutine(PlaySpriteFillAnimation());
		}

		private IEnumerator PlaySpriteFillAnimation()
		{
			yield return new WaitForSeconds(spriteFillAnimationDelay);
			for (int i = 0; i < fillSprites.Length; i++)
			{
				SpriteRenderer spriteRenderer = fillSprites[i];
				// For a token fill only the middle renderer shows the token; with 5 renderers that
				// is index 2 (5/2), and with 4 it is also index 2.
				if (timedOrderCargoModel.FilledByToken && fillTokenSprite != null)
				{
					if (i == fillSprites.Length / 2)
					{
						spriteRenderer.sprite = fillTokenSprite;
						spriteRenderer.enabled = true;
					}
					else
					{
						spriteRenderer.enabled = false;
					}
				}
				else
				{
					spriteRenderer.sprite = requiredItemSprite;
					spriteRenderer.enabled = true;
				}
				// The billboard transform is refreshed at once so the new sprite faces the camera
				// before the animation plays.
				spriteRenderer.GetComponent<BillboardedWorldSprite>().ForceUpdateTransform();
			}
			// Subscribed just before playing; the handler unsubscribes itself, so each sprite fill
			// produces one completion.
			spriteFillAnimatorProxy.AnimationComplete += OnSpriteFillAnimationComplete;
			spriteFillAnimator.Play(ANIM_SPRITE_FILL);
		}

		public void OnAnimationComplete(string animationName)
		{
			// Only the two closing animations end the fill; any other name is ignored.
			if ((animationName == ANIM_CLOSE || animationName == ANIM_OPEN_CLOSE) && this.FillAnimationCompleteEvent != null)
			{
				this.FillAnimationCompleteEvent(this);
			}
		}

		private void OnSpriteFillAnimationComplete(string animationName)
		{
			spriteFillAnimatorProxy.AnimationComplete -= OnSpriteFillAnimationComplete;
			// The closing animation depends on whether a completed help entry exists; in visit
			// state no close is played and the event is raised directly.
			if (!inVisitState)
			{
				if (socialHelpCompletedEntry == null)
				{
					animator.Play(ANIM_CLOSE);
				}
				else
				{
					animator.Play(ANIM_OPEN_CLOSE);
				}
			}
			else if (this.FillAnimationCompleteEvent != null)
			{
				this.FillAnimationCompleteEvent(this);
			}
		}

		/// <summary>
		/// Returns without change when the required good has no GoodsDef. Otherwise it refreshes
		/// the fill state and reloads the icon only when the current sprite is not already this
		/// item's.
		/// </summary>
		public void UpdateOrderRequirement()
		{
			GoodsDef itemDef = ItemManager.GetItemDef<GoodsDef>(timedOrderCargoModel.RequiredGoodId);
			if (itemDef != null)
			{
				animator.Play(ANIM_SIGN_IDLE);
				Sprite sprite = requiredItemSpriteRenderer.sprite;
				UpdateOrderFillability();
				// OnRequiredIconLoaded renames the texture to the icon asset id, so a match here
				// means the right icon is already shown and no new load is needed.
				if (sprite != null && sprite.texture != null && sprite.texture.name == itemDef.IconAssetId)
				{
					SetRequiredItemQuantity(timedOrderCargoModel.RequiredGoodCount);
					requiredItemSpriteRenderer.sprite = sprite;
					return;
				}
				// The old icon is cleared first so it does not stay visible while the new one
				// loads.
				requiredItemSpriteRenderer.sprite = null;
				SetItemIcon(itemDef.IconAssetId, ref requiredItemAssetLoadProxy, OnRequiredIconLoaded);
				SetRequiredItemQuantity(timedOrderCargoModel.RequiredGoodCount);
			}
		}

		public void UpdateOrderFillability()
		{
			// With enough goods the state is fillable-with-help when a help request is pending,
			// fillable outside visit state, and not fillable when visiting. Without enough goods
			// it is not fillable, with the help variant when a request is pending.
			if (InventoryManager.InventoryItemCount(timedOrderCargoModel.RequiredGoodId) >= timedOrderCargoModel.RequiredGoodCount)
			{
				if (socialHelpPendingEntry != null)
				{
					ChangeUIState(UI_STATE_ORDER_FILLABLE_HELP);
				}
				else if (!inVisitState)
				{
					ChangeUIState(UI_STATE_ORDER_FILLABLE);
				}
				else
				{
					ChangeUIState(UI_STATE_ORDER_NOT_FILLABLE);
				}
			}
			else if (socialHelpPendingEntry != null)
			{
				ChangeUIState(UI_STATE_ORDER_NOT_FILLABLE_HELP);
			}
			else
			{
				ChangeUIState(UI_STATE_ORDER_NOT_FILLABLE);
			}
		}

		public void PlayAnimation(string animationState)
		{
			animator.Play(animationState);
		}

		/// <summary>
		/// The ref parameter lets the caller's field hold the new proxy, which OnRequiredIconLoaded
		/// compares against to spot stale loads.
		/// </summary>
		private void SetItemIcon(string iconAssetId, ref AssetLoadProxy assetLoadProxy, Action<AssetLoadProxy> iconLoadedCallback)
		{
			UnloadIconAsset(assetLoadProxy);
			assetLoadProxy = AssetManager.Instance.LoadAssetAsync(iconAssetId, iconLoadedCallback, null, false);
		}

		private void SetRequiredItemQuantity(int requiredItemQuantity)
		{
			// The count replaces {QUANTITY} in the localized text; for example, 3 is inserted as
			// "3".
			quantityLabel.text = LocalizationUtils.Get("quantity-required", new Dictionary<string, string> { 
			{
				"{QUANTITY}",
				requiredItemQuantity.ToString()
			} });
		}

		private void OnRequiredIconLoaded(AssetLoadProxy assetLoadProxy)
		{
			// Drops callbacks from loads that a later SetItemIcon replaced or that Dispose
			// cleared.
			if (requiredItemAssetLoadProxy != assetLoadProxy)
			{
				return;
			}
			requiredItemSprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
			requiredItemSpriteRenderer.sprite = requiredItemSprite;
			requiredItemSpriteRenderer.enabled = true;
			GoodsDef itemDef = ItemManager.GetItemDef<GoodsDef>(timedOrderCargoModel.RequiredGoodId);
			if (itemDef != null)
			{
				// Renaming the texture to the icon asset id is what lets UpdateOrderRequirement
				// recognise the sprite later and skip a reload.
				requiredItemSpriteRenderer.sprite.texture.name = itemDef.IconAssetId;
			}
		}

		/// <summary>
		/// Builds a sprite from the first asset key's texture over its full rect with a centred
		/// pivot. It returns null when the proxy is null or the texture is not loaded.
		/// </summary>
		private Sprite GetSpriteFromAssetLoadProxy(AssetLoadProxy assetLoadProxy)
		{
			if (assetLoadProxy == null)
			{
				return null;
			}
			Texture texture = AssetManager.Instance.Get<Texture>(assetLoadProxy.AssetKeys[0]);
			if ((UnityEngine.Object)texture == (UnityEngine.Object)null)
			{
				return null;
			}
			return Sprite.Create(texture as Texture2D, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}

		private void UnloadIconAsset(AssetLoadProxy assetLoadProxy)
		{
			if (assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}
		}

		protected override void OnReceivedUsersPendingRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{
			// Once a pending entry is found the crate stops listening for pending results and
			// drops any completed entry, so only one entry state is held.
			if (timedOrderCargoModel != null && timedOrderCargoModel.OrderSetModel != null)
			{
				socialHelpPendingEntry = SocialHelpManager.GetUsersPendingRequestEntry("timed-order", timedOrderCargoModel.OrderSetModel.Id, timedOrderCargoModel.Id);
				if (socialHelpPendingEntry != null)
				{
					RemoveReceivePendingRequestsListeners();
					socialHelpCompletedEntry = null;
				}
				UpdateView(false);
			}
		}

		protected override void OnReceivedUsersCompletedRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{
			if (timedOrderCargoModel != null && timedOrderCargoModel.OrderSetModel != null)
			{
				// Once a completed entry is found the crate stops listening for completed results
				// and clears the pending entry.
				socialHelpCompletedEntry = SocialHelpManager.GetUsersCompletedRequestEntry("timed-order", timedOrderCargoModel.OrderSetModel.Id, timedOrderCargoModel.Id);
				if (socialHelpCompletedEntry != null)
				{
					RemoveReceiveCompletedRequestsListeners();
					socialHelpPendingEntry = null;
				}
				UpdateView(false);
			}
		}

		private void OnInventoryChanged(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
		{
			// Reacts only to changes of the required good while the order is unfilled.
			if (!(timedOrderCargoModel.RequiredGoodId != itemId) && !timedOrderCargoModel.Filled)
			{
				UpdateOrderRequirement();
			}
		}

		public GameObject GetTooltipTarget()
		{
			return tooltipTarget;
		}
	}
}
