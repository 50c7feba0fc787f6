/*
 * Shows a starter-pack sale popup, but only once the platform store has initialized. show keeps
 * the object inactive behind a loading panel and waits on the IAP initialization events. The
 * success handler resolves, in order, the sku from the CRM event data, its IAP def and the first
 * bonus item that has a character def. If any of these is missing, it takes the failure path,
 * which dismisses the popup and opens the IAP error menu. Otherwise Init fills the labels and
 * optional countdown and loads a kitten into a render texture, which loops animations until hide
 * disposes it.
 */
using Core;
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using Kitty.DataModel;
using Kitty.UI;
using Kitty.Utils;
using Kitty.Managers;
using Kitty.Analytics;
using Kitty.GameStates.World;
using Kitty.Characters;
using gs;

namespace Kitty.GameStates.World.UI.Sales {
	public class StarterPackPopup : CustomCRMPopup {
		public const string ASSET_ID = "StarterPack";
		public const string SKU_KEY = "package";

		[SerializeField] private Transform countdownContainer;
		[SerializeField] private TextMeshPro countdownLabel;
		[SerializeField] private TextMeshPro costLabel;
		[SerializeField] private TextMeshPro gemCountLabel;
		[SerializeField] private MenuTransition menuTransition;
		[SerializeField] private UITexture characterTexture;

		private IAPDef iapDef;
		private UICharacter displayCharacter;
		private string kittenCharacterId;
		/// <summary>
		/// Disposed by whichever initialization handler runs first, which also removes the loading
		/// panel.
		/// </summary>
		private IDisposable loadingPanelHandle;

		[SerializeField] private Vector3 cameraOffset = new Vector3(0, -0.01f, 1.2f);
		[SerializeField] private Vector3 characterWorldOffset = new Vector3(0, -10f, 0);

		private string[] animationNames = new string[]{"starterpack", "starterpack-1", "starterpack-2"};

		private static gs.log.Logger logger = LoggerFactory.GetLogger<StarterPackPopup>();

		public override void show() {
			// Kept inactive so nothing appears before the store and pack data have been validated.
			gameObject.SetActive(false);
			loadingPanelHandle = WorldViewerUI.Instance.ShowLoadingPanel ();
			AddIAPInitializationListeners ();
			IAPManager.Instance.InitializePlatformStore();
		}

		public override void UpdateView() {
			return;
		}

		private void OnIAPInitializationSuccessful() {
			// Listeners are removed first so a later initialization event cannot run either
			// handler again.
			RemoveIAPInitializationListeners();
			loadingPanelHandle.Dispose();
			string sku = gs.data.Data.Opt<string>(crmEvent.data, SKU_KEY, null);
			if (string.IsNullOrEmpty(sku)) {
				logger.Error ("StarterPack data is missing a sku.");
				OnIAPInitializationFailed (UnityEngine.Purchasing.InitializationFailureReason.NoProductsAvailable);
				return;
			}
			iapDef = IAPManager.Instance.GetIAPDefByBundleId (sku);
			if (iapDef == null) {
				logger.Error ("Missing def for starter pack with sku {0}.", sku);
				OnIAPInitializationFailed (UnityEngine.Purchasing.InitializationFailureReason.NoProductsAvailable);
				return;
			}
			if (iapDef.BonusItems != null) {
				// The first bonus item key that resolves to a character def is used as the
				// displayed kitten; other bonus items are ignored.
				foreach (string potentialKittenId in iapDef.BonusItems.Keys) {
					if (KittenManager.GetCharacterDef (potentialKittenId) != null) {
						kittenCharacterId = potentialKittenId;
						break;
					}
				}
			}
			if (string.IsNullOrEmpty (kittenCharacterId)) {
				logger.Error ("Starter pack with sku {0} is missing kitten id.", sku);
				OnIAPInitializationFailed (UnityEngine.Purchasing.InitializationFailureReason.NoProductsAvailable);
				return;
			}
			gameObject.SetActive (true);
			Init ();
			PanelManager.AddPanels(transform, true, true, true);
			// base.show is handed to the transition as its callback rather than called here.
			menuTransition.TransitionIn (base.show);
		}

		private void OnIAPInitializationFailed(UnityEngine.Purchasing.InitializationFailureReason failureReason) {
			RemoveIAPInitializationListeners();
			loadingPanelHandle.Dispose();
			// The loaded and shown events are dispatched before dismissing, even though the popup
			// was never displayed.
			DispatchLoadedEvent();
			DispatchShownEvent();
			OnDismiss();
			Kitty.UI.IAPConfirmationMenu.Show(new Kitty.UI.IAPConfirmationMenu.InitializationVO(failureReason), null);
		}

		private void AddIAPInitializationListeners() {
			IAPManager.Instance.InitializationSuccessEvent += OnIAPInitializationSuccessful;
			IAPManager.Instance.InitializationFailureEvent += OnIAPInitializationFailed;
		}

		private void RemoveIAPInitializationListeners() {
			IAPManager.Instance.InitializationSuccessEvent -= OnIAPInitializationSuccessful;
			IAPManager.Instance.InitializationFailureEvent -= OnIAPInitializationFailed;	
		}

		public override void hide()
		{	
			// The texture is cleared before the character that owns it is disposed and destroyed.
			characterTexture.mainTexture = null;
			if(displayCharacter != null)
			{
				displayCharacter.Dispose();
				GameObject.Destroy(displayCharacter.gameObject);
				displayCharacter = null;
			}
			// Removes any countdown registered by Init under this popup as key.
			CountdownController.DestroyCountdown (this);
			PanelManager.RemovePanels(transform);
			menuTransition.TransitionOut(base.hide);
		}

		public void Init()
		{
			if(HasCountdown)
			{
				// expireAt is read as a millisecond timestamp. OnTimerUpdate refreshes the label,
				// and expiry dismisses the popup.
				CountdownController.CreateCountdown(this, DateUtils.FromTimestampMS(crmEvent.expireAt), OnTimerUpdate, OnTimerComplete);
				countdownContainer.gameObject.SetActive(true);
			}
			else
			{
				countdownContainer.gameObject.SetActive(false);
			}
			// Each placeholder token in the localized string is replaced with the pack's price or
			// premium-currency amount.
			costLabel.text = LocalizationUtils.Get("StarterPack-Purchase", new Dictionary<string, string>{{ "{PRICE}", iapDef.CostString}});
			gemCountLabel.text = LocalizationUtils.Get("quantity-required", new Dictionary<string, string>{{ "{QUANTITY}", iapDef.PremiumCurrencyValue.ToString()}});
			// Loading may complete later; OnDisplayCharacterLoaded then wires the render texture.
			displayCharacter = CharacterManager.CreateUICharacter (kittenCharacterId, OnDisplayCharacterLoaded);

		}		

		private void OnDisplayCharacterLoaded() {
			characterTexture.mainTexture = displayCharacter.CharacterRenderTexture;
			characterTexture.gameObject.SetActive (true);		
			// The offset is added to the current position, so the default (0, -10, 0) moves the
			// character 10 units down.
			displayCharacter.transform.position = displayCharacter.transform.position + characterWorldOffset;
			displayCharacter.CharacterCameraOffset = cameraOffset;
			displayCharacter.SetCharacterState ("Idle");
			// The first animation is always index 0; every later one is chosen at random by
			// OnAnimationComplete.
			displayCharacter.PlayAnimation (animationNames [0], OnAnimationComplete);
		}

		private void OnAnimationComplete(string animationId) {
			// hide nulls displayCharacter, so a completion that arrives after hide ends the
			// animation loop.
			if(displayCharacter != null) {
				displayCharacter.CharacterCameraOffset = cameraOffset;
				// Range with int arguments excludes the upper bound, giving indices 0 to 2 for the
				// three names.
				displayCharacter.PlayAnimation (animationNames [UnityEngine.Random.Range(0, animationNames.Length)], OnAnimationComplete);
			}
		}

		protected void OnTimerUpdate(object key, TimeSpan timeRemaining)
		{		
			countdownLabel.text = RichTextUtils.TimerString(timeRemaining);
		}
		
		protected void OnTimerComplete(object key)
		{
			OnDismiss();
		}
	}
}
