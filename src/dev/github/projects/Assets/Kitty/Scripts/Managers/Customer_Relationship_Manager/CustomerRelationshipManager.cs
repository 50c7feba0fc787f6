/*
 * Runs server-defined CRM events (sales, deep links and map badges) when the game reports a named
 * trigger. CheckTrigger gates on player level and an optional completed quest, asks the CRM API
 * for an event, stores the caller's completion callback under that event, and walks the chain
 * through CheckNextEvent and DisplayEvent. DisplayEvent waits for the popup to load, wires click
 * and back-button handlers, then shows either a centered popup or a left-edge badge. Clicks are
 * routed by event type to purchase, deep-link or badge handling, which either completes the chain
 * (firing the stored callback) or moves on to the next step. Static sets of shown popups and
 * badges keep badges hidden while any popup is up; a single sale countdown badge and a loading
 * panel handle are shared across the IAP callbacks.
 */
using Core.AsyncTasks;
using Facebook.Unity;
using gs.crm;
using gs.popup;
using Kitty.Analytics;
using Kitty.CRM;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.UI.Sales;
using Kitty.Social.Facebook;
using Kitty.UI;
using Kitty.Utils;
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Kitty.Managers
{
  /// <summary>
  /// All state is static, so every trigger, popup and purchase flow shares the same collections and
  /// handles until Dispose clears the flags, popups and badges.
  /// </summary>
  public static class CustomerRelationshipManager
  {
    /// <summary>
    /// Trigger names that callers can pass to CheckTrigger.
    /// </summary>
    public const string CRM_EVENT_GAME_LAUNCH = "game_launch";
    public const string CRM_EVENT_MAP_SALE = "map_sale";
    public const string CRM_EVENT_MAP_READY = "map_ready";
    public const string CRM_EVENT_OUT_OF_CURRENCY = "out_of_currency";
    public const string CRM_EVENT_END_OF_CONTENT = "end_of_content";
    /// <summary>
    /// Values of crmEvent.type; DisplayEvent and HandleClickEvent switch on the same literals
    /// written inline.
    /// </summary>
    private const string EVENT_TYPE_SALE = "sale";
    private const string EVENT_TYPE_DEEP_LINK = "deep_link";
    private const string EVENT_TYPE_MAP_BADGE = "map_badge";
    /// <summary>
    /// Values of the "type" entry in deep-link data; HandleDeepLink switches on the same literals.
    /// </summary>
    private const string LINK_TYPE_URL = "web_url";
    private const string LINK_TYPE_STORE_IAP = "store_iap";
    private const string LINK_TYPE_STORE_COIN = "store_coin";
    private const string LINK_TYPE_INBOX = "inbox";
    private const string LINK_TYPE_FACEBOOK_CONNECT = "facebook_connect";
    private const string LINK_TYPE_SETTINGS = "settings";
    private const string LINK_TYPE_FIRE_TRIGGER = "fire_trigger";
    private const string LINK_TYPE_GIFT_ITEM = "gift_items";
    private const string LINK_TYPE_GIFT_MULTIPLE_ITEM_TYPES = "gift_multiple_items";
    /// <summary>
    /// Global config keys; UserMeetsRequirements reads the same strings as literals.
    /// </summary>
    private const string GLOBAL_MIN_LEVEL_KEY = "crm-min-level";
    private const string GLOBAL_MIN_COMPLETED_QUEST_KEY = "crm-min-completed-quest";
    /// <summary>
    /// ButtonClickArgs.id values compared by the click handlers; "dismiss" is also synthesized when
    /// the back button is pressed.
    /// </summary>
    public const string BUTTON_CLICK_ARG_CLICK = "click";
    public const string BUTTON_CLICK_ARG_OK = "ok";
    public const string BUTTON_CLICK_ARG_PURCHASE = "purchase";
    public const string BUTTON_CLICK_ARG_DISMISS = "dismiss";
    /// <summary>
    /// Event data key naming a custom sale; its values pick a prebuilt popup or badge in
    /// TryGetCustomPopup.
    /// </summary>
    private const string CRM_CUSTOM_SALE_KEY = "saleType";
    private const string CRM_CUSTOM_SALE_STARTER_PACK = "starterPack";
    private const string CRM_CUSTOM_SALE_SALE = "sale";
    private static CrmAccountFlags accountFlags;
    /// <summary>
    /// Opened when IAP store initialization starts and disposed by whichever init-failure or
    /// purchase callback ends that flow.
    /// </summary>
    private static IDisposable loadingPanelHandle;
    private static gs.log.Logger logger = gs.LoggerFactory.GetLogger(typeof(CustomerRelationshipManager).FullName);
    /// <summary>
    /// Badges currently tracked, including the sale countdown badge; they are hidden, not removed,
    /// while any popup is shown.
    /// </summary>
    private static HashSet<Popup> activeBadges = new HashSet<Popup>();
    /// <summary>
    /// Popups added by ShowPopup and removed by HidePopup; a non-empty set is what IsPopupShown
    /// reports.
    /// </summary>
    private static HashSet<Popup> activePopups = new HashSet<Popup>();
    /// <summary>
    /// The countdown badge created by the latest CreateSaleCountdown; HideSaleCountdown disposes it
    /// and resets this to null.
    /// </summary>
    private static CustomCRMPopup activeCountdownPopup = (CustomCRMPopup) null;
    /// <summary>
    /// Completion callback per event object; CheckTrigger stores it and OnEventChainComplete
    /// removes and invokes it once.
    /// </summary>
    private static Dictionary<CustomerRelationshipEvent, Action> eventCallbacks = new Dictionary<CustomerRelationshipEvent, Action>();

    public static bool IsPopupShown
    {
      get
      {
        return CustomerRelationshipManager.activePopups.Count > 0;
      }
    }

    public static bool IsBadgeActive
    {
      get
      {
        return CustomerRelationshipManager.activeBadges.Count > 0;
      }
    }

    /// <summary>
    /// Level must reach crm-min-level (default 1): with a minimum of 5, a level 3 player fails here
    /// before any quest check.
    /// </summary>
    private static bool UserMeetsRequirements()
    {
      if (PlayerModel.Instance.Level < GlobalsManager.Opt<int>("crm-min-level", 1))
        return false;
      string questId = GlobalsManager.Opt<string>("crm-min-completed-quest", (string) null);
      // An empty quest id or one with no quest definition means there is no quest gate, so the
      // user passes.
      if (string.IsNullOrEmpty(questId) || KittyQuestManager.GetQuestDef<Kitty.DataModel.BaseQuestDef>(questId) == null)
        return true;
      return KittyQuestManager.IsQuestCompleted(questId);
    }

    /// <summary>
    /// Creates and initializes the account flags; Dispose later disposes and clears them.
    /// </summary>
    public static void InitAccountFlags(object state)
    {
      CustomerRelationshipManager.accountFlags = new CrmAccountFlags(state);
      CustomerRelationshipManager.accountFlags.Init();
    }

    /// <summary>
    /// When requirements fail, onEventChainComplete is not invoked in this branch; when no event
    /// matches, it runs synchronously before returning.
    /// </summary>
    public static void CheckTrigger(string trigger, Action onEventChainComplete)
    {
      if (!CustomerRelationshipManager.UserMeetsRequirements())
      {
        CustomerRelationshipManager.logger.Debug("Not showing CRM Trigger: {0}. User does not meet requirements.", new object[1]
        {
          (object) trigger
        });
      }
      else
      {
        CustomerRelationshipManager.logger.Debug("Checking CRM Trigger: {0}", new object[1]
        {
          (object) trigger
        });
        CustomerRelationshipEvent crmEvent = gs.GS.Api.CRM.checkForEvent(trigger);
        if (crmEvent != null)
        {
          // The indexer replaces any callback already stored for the same event object rather than
          // throwing.
          CustomerRelationshipManager.eventCallbacks[crmEvent] = onEventChainComplete;
          CustomerRelationshipManager.CheckNextEvent(crmEvent);
        }
        else
        {
          if (onEventChainComplete == null)
            return;
          onEventChainComplete();
        }
      }
    }

    /// <summary>
    /// The entry is removed before invoking, so a second completion for the same event does nothing
    /// and the callback cannot run twice.
    /// </summary>
    private static void OnEventChainComplete(CustomerRelationshipEvent crmEvent)
    {
      if (crmEvent == null || !CustomerRelationshipManager.eventCallbacks.ContainsKey(crmEvent))
        return;
      Action action = CustomerRelationshipManager.eventCallbacks[crmEvent];
      CustomerRelationshipManager.eventCallbacks.Remove(crmEvent);
      if (action == null)
        return;
      action();
    }

    /// <summary>
    /// Each tracked popup and badge is hidden and disposed before the sets are cleared;
    /// eventCallbacks and the countdown field are left as they are.
    /// </summary>
    public static void Dispose()
    {
      if (CustomerRelationshipManager.accountFlags != null)
      {
        CustomerRelationshipManager.accountFlags.Dispose();
        CustomerRelationshipManager.accountFlags = (CrmAccountFlags) null;
      }
      foreach (Popup popup in CustomerRelationshipManager.activePopups)
      {
        popup.hide();
        popup.Dispose();
      }
      CustomerRelationshipManager.activePopups.Clear();
      foreach (Popup badge in CustomerRelationshipManager.activeBadges)
      {
        badge.hide();
        badge.Dispose();
      }
      CustomerRelationshipManager.activeBadges.Clear();
    }

    /// <summary>
    /// Used both to start a chain and after a non-accepting click; once the event is null or
    /// hasNext reports nothing more, the stored callback fires.
    /// </summary>
    private static void CheckNextEvent(CustomerRelationshipEvent crmEvent)
    {
      if (crmEvent == null || !crmEvent.hasNext())
      {
        CustomerRelationshipManager.OnEventChainComplete(crmEvent);
      }
      else
      {
        CustomerRelationshipManager.logger.Debug("Display Event: {0}", new object[1]
        {
          (object) crmEvent.type
        });
        CustomerRelationshipManager.DisplayEvent(crmEvent);
      }
    }

    /// <summary>
    /// Returns silently when the event has no popup or data, so in that case the chain's callback
    /// is not fired here.
    /// </summary>
    private static void DisplayEvent(CustomerRelationshipEvent crmEvent)
    {
      if (crmEvent == null || crmEvent.popup == null || crmEvent.data == null)
        return;
      Popup popup = (Popup) null;
      // A saleType can swap in a prebuilt popup: saleType "starterPack" on a "sale" event yields
      // StarterPackPopup, while on a "deep_link" event no custom popup matches and crmEvent.popup
      // is used.
      string customSaleType = CustomerRelationshipManager.GetCustomSaleType(crmEvent);
      if (!string.IsNullOrEmpty(customSaleType))
      {
        CustomCRMPopup customPopup = CustomerRelationshipManager.TryGetCustomPopup(customSaleType, crmEvent.type);
        if ((UnityEngine.Object) customPopup != (UnityEngine.Object) null)
        {
          customPopup.CrmEvent = crmEvent;
          popup = (Popup) customPopup;
        }
      }
      if (popup == null)
        popup = crmEvent.popup;
      // Both handlers start as null so each lambda can refer to the other and unsubscribe both on
      // whichever load outcome occurs.
      EventHandler<PopupEventArgs> loadFailureHandler = (EventHandler<PopupEventArgs>) null;
      EventHandler<PopupEventArgs> loadSuccessHandler = (EventHandler<PopupEventArgs>) null;
      // On load failure the popup is hidden and disposed and the chain does not advance.
      loadFailureHandler = (EventHandler<PopupEventArgs>) ((sender, e) =>
      {
        popup.PopupLoaded -= loadSuccessHandler;
        popup.PopupLoadFailed -= loadFailureHandler;
        popup.hide();
        popup.Dispose();
      });
      popup.PopupLoadFailed += loadFailureHandler;
      loadSuccessHandler = (EventHandler<PopupEventArgs>) ((sender, e) =>
      {
        popup.PopupLoaded -= loadSuccessHandler;
        popup.PopupLoadFailed -= loadFailureHandler;
        // close_on_click defaults to true for every type except "map_badge", so badges stay on
        // screen after a click unless the data says otherwise.
        bool closeOnClick = gs.data.Data.Opt<bool>(crmEvent.data, "close_on_click", crmEvent.type != "map_badge");
        EventHandler<ButtonClickArgs> clickHandler = (EventHandler<ButtonClickArgs>) null;
        EventHandler backButtonHandler = (EventHandler) null;
        // When closing, both handlers are detached first so a second click or back press during
        // the end-of-frame hide cannot run HandleClickEvent again; the type handler then runs
        // after the popup is gone.
        clickHandler = (EventHandler<ButtonClickArgs>) ((clickSender, clickEvent) =>
        {
          if (closeOnClick)
          {
            popup.onButtonClick -= clickHandler;
            InputManager.Instance.BackButtonPressed -= backButtonHandler;
            CustomerRelationshipManager.HidePopup(popup, (Action) (() => CustomerRelationshipManager.HandleClickEvent(popup, crmEvent, clickEvent)));
          }
          else
            CustomerRelationshipManager.HandleClickEvent(popup, crmEvent, clickEvent);
        });
        if (closeOnClick)
        {
          // The back button acts as a "dismiss" click, wired only for popups that close on click.
          backButtonHandler = (EventHandler) ((clickSender, clickEvent) => clickHandler((object) popup, new ButtonClickArgs("dismiss")));
          InputManager.Instance.BackButtonPressed += backButtonHandler;
        }
        popup.onButtonClick += clickHandler;
        string type = crmEvent.type;
        // An unknown or null type leaves the click handler attached but shows nothing.
        if (type == null)
          return;
        switch (type)
        {
          case "sale":
            CustomerRelationshipManager.ShowSalePopup(crmEvent, popup);
            break;
          case "deep_link":
            CustomerRelationshipManager.ShowPopup(popup);
            break;
          case "map_badge":
            CustomerRelationshipManager.ShowBadge(popup);
            break;
        }
      });
      // An already loaded popup runs the success path synchronously with null arguments instead of
      // waiting for PopupLoaded.
      if (popup.isLoaded())
        loadSuccessHandler((object) null, (PopupEventArgs) null);
      else
        popup.PopupLoaded += loadSuccessHandler;
    }

    private static void HandleClickEvent(Popup popup, CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
    {
      string type = crmEvent.type;
      if (type == null)
        return;
      switch (type)
      {
        case "sale":
          CustomerRelationshipManager.HandleSaleClickedEvent(crmEvent, args);
          break;
        case "deep_link":
          CustomerRelationshipManager.HandleDeepLinkClickedEvent(crmEvent, args);
          break;
        case "map_badge":
          CustomerRelationshipManager.HandleMapBadgeClickedEvent(popup, crmEvent, args);
          break;
      }
    }

    /// <summary>
    /// "ok" and "purchase" start buying the bundle named by "package"; any other id, such as
    /// "dismiss", advances the chain. A missing package only logs, leaving the chain unadvanced.
    /// </summary>
    private static void HandleSaleClickedEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
    {
      if ("ok".Equals(args.id) || "purchase".Equals(args.id))
      {
        string bundleId = gs.data.Data.Opt<string>(crmEvent.data, "package", (string) null);
        if (string.IsNullOrEmpty(bundleId))
        {
          CustomerRelationshipManager.logger.Error("Missing package.");
        }
        else
        {
          CustomerRelationshipManager.TryInitializeIAP(crmEvent, bundleId);
        }
      }
      else
        CustomerRelationshipManager.CheckNextEvent(crmEvent);
    }

    /// <summary>
    /// An unknown bundle id shows a ProductUnavailable confirmation and advances the chain when it
    /// closes. Otherwise the loading panel opens, IAP init events are subscribed, and store
    /// initialization starts; on success TryPurchaseBundle receives an IAPDef built from the
    /// matched def plus the event data.
    /// </summary>
    public static void TryInitializeIAP(CustomerRelationshipEvent crmEvent, string bundleId)
    {
      IAPDef iapDefByBundleId = IAPManager.Instance.GetIAPDefByBundleId(bundleId);
      if (iapDefByBundleId == null)
      {
        CustomerRelationshipManager.logger.Error("There is no matching def for bundle id {0}", new object[1]
        {
          (object) bundleId
        });
        IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO((string) null, PurchaseFailureReason.ProductUnavailable), (Action) (() => CustomerRelationshipManager.CheckNextEvent(crmEvent)));
      }
      else
      {
        CustomerRelationshipManager.loadingPanelHandle = WorldUI.Instance.ShowLoadingPanel();
        Action iapSuccess = (Action) (() => CustomerRelationshipManager.TryPurchaseBundle(crmEvent, new IAPDef(iapDefByBundleId, crmEvent.data)));
        Action<InitializationFailureReason> failureCallback = (Action<InitializationFailureReason>) (failureReason =>
        {
          CustomerRelationshipManager.loadingPanelHandle.Dispose();
          CustomerRelationshipManager.loadingPanelHandle = (IDisposable) null;
          IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(failureReason), (Action) (() => CustomerRelationshipManager.CheckNextEvent(crmEvent)));
        });
        IAPManager.Instance.InitializationSuccessEvent += iapSuccess;
        IAPManager.Instance.InitializationFailureEvent += failureCallback;
        IAPManager.Instance.InitializePlatformStore();
      }
    }

    /// <summary>
    /// On success the loading panel closes, the countdown badge is removed, and closing the
    /// confirmation fires the chain callback before crmEvent.complete(). On failure the chain
    /// advances when the confirmation closes.
    /// </summary>
    private static void TryPurchaseBundle(CustomerRelationshipEvent crmEvent, IAPDef def)
    {
      Action<IAPDef, Dictionary<string, IDeltaContext>> purchaseSuccessCallback = (Action<IAPDef, Dictionary<string, IDeltaContext>>) ((iapDef, deltaContexts) =>
      {
        CustomerRelationshipManager.loadingPanelHandle.Dispose();
        CustomerRelationshipManager.loadingPanelHandle = (IDisposable) null;
        CustomerRelationshipManager.HideSaleCountdown();
        IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(iapDef, deltaContexts), (Action) (() =>
        {
          if (crmEvent == null)
            return;
          CustomerRelationshipManager.OnEventChainComplete(crmEvent);
          crmEvent.complete();
        }));
      });
      Action<string, PurchaseFailureReason> failureCallback = (Action<string, PurchaseFailureReason>) ((iapDefId, failureReason) =>
      {
        CustomerRelationshipManager.loadingPanelHandle.Dispose();
        CustomerRelationshipManager.loadingPanelHandle = (IDisposable) null;
        // A user cancellation keeps the countdown badge on screen; every other failure reason
        // removes it.
        if (failureReason != PurchaseFailureReason.UserCancelled)
          CustomerRelationshipManager.HideSaleCountdown();
        IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(iapDefId, failureReason), (Action) (() =>
        {
          if (crmEvent == null)
            return;
          CustomerRelationshipManager.CheckNextEvent(crmEvent);
        }));
      });
      IAPManager.Instance.TryPurchase(def, purchaseSuccessCallback, failureCallback);
    }

    /// <summary>
    /// "ok" or "click" completes the chain and the event before running the link action, so the
    /// stored callback runs before, for example, the shop opens; other ids advance the chain.
    /// </summary>
    private static void HandleDeepLinkClickedEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
    {
      if ("ok".Equals(args.id) || "click".Equals(args.id))
      {
        CustomerRelationshipManager.OnEventChainComplete(crmEvent);
        crmEvent.complete();
        CustomerRelationshipManager.HandleDeepLink((IDictionary<string, object>) crmEvent.data);
      }
      else
        CustomerRelationshipManager.CheckNextEvent(crmEvent);
    }

    /// <summary>
    /// Dispatches on the data's "type" entry; a missing type or one not listed does nothing.
    /// </summary>
    private static void HandleDeepLink(IDictionary<string, object> data)
    {
      string s = gs.data.Data.Opt<string>(data, "type", (string) null);
      if (string.IsNullOrEmpty(s))
        return;
      switch (s)
      {
        case "web_url":
          string url = gs.data.Data.Opt<string>(data, "link", (string) null);
          if (string.IsNullOrEmpty(url))
            CustomerRelationshipManager.logger.Error("Missing link for web_url type deep link.");
          else
            UrlUtils.OpenLinkInWebView(url);
          // The optional gift under "gift_type" is granted even when the link is missing and
          // nothing opens.
          CustomerRelationshipManager.TryGrantPlayerItem(data, "gift_type", "Url Click", true);
          break;
        case "store_iap":
        // Both store link types open the same shop menu.
        case "store_coin":
          IAPShopMenu.Show((Action) null);
          break;
        case "inbox":
          WorldUI.Instance.ShowSocialVH(3);
          break;
        case "facebook_connect":
          // Skipped when already logged in; "social_ref" tags the connect tracking and defaults to
          // "unknown_crm".
          if (!FB.IsLoggedIn)
          {
            string connectionRef = gs.data.Data.Opt<string>(data, "social_ref", "unknown_crm");
            SocialConnectUtils.TrackConnectStart(connectionRef);
            FacebookLoginRequest loginRequest = new FacebookLoginRequest();
            loginRequest.Permissions = Permissions.LoginPermissions;
            loginRequest.TaskCompleted += (Action<IAsyncTask>) (_ => SocialConnectUtils.TrackFBConnect(connectionRef, null));
            loginRequest.TaskError += (Action<IAsyncTask>) (_ => UIUtil.ShowFacebookErrorPopup("facebook-error-connect", true));
            loginRequest.StartTask();
          }
          break;
        case "settings":
          WorldUI.Instance.ShowSettingsMenu();
          break;
        case "fire_trigger":
          string trigger = gs.data.Data.Opt<string>(data, "trigger", (string) null);
          if (!string.IsNullOrEmpty(trigger))
          {
            // Starts a separate chain with no completion callback; the current chain has already
            // completed.
            CustomerRelationshipManager.CheckTrigger(trigger, (Action) null);
            break;
          }
          CustomerRelationshipManager.logger.Error("Missing trigger for fire_trigger deeplink.");
          break;
        case "gift_items":
          // Here the gift is required, so a missing "subtype" logs an error.
          CustomerRelationshipManager.TryGrantPlayerItem(data, "subtype", "Collect", false);
          break;
        case "gift_multiple_items":
          List<object> objectList = (List<object>) null;
          if (!Utilities.TryGetValue<List<object>>(data, "items", out objectList))
          {
            CustomerRelationshipManager.logger.Error("Missing item list for deep link {0}.", new object[1]
            {
              (object) "gift_multiple_items"
            });
            break;
          }
          // Each list entry is cast to a dictionary and granted independently using its own
          // "subtype" and "amount".
          foreach (Dictionary<string, object> item in objectList)
            CustomerRelationshipManager.TryGrantPlayerItem((IDictionary<string, object>) item, "subtype", "Collect", false);
          break;
      }
    }

    /// <summary>
    /// The item id comes from giftKey and the quantity from "amount" (default -1): amount 5 grants
    /// five, while a missing amount or 0 logs an error and grants nothing. optional suppresses the
    /// error for a missing item id.
    /// </summary>
    private static void TryGrantPlayerItem(IDictionary<string, object> data, string giftKey, string trackingAction, bool optional)
    {
      string itemId = gs.data.Data.Opt<string>(data, giftKey, (string) null);
      if (!string.IsNullOrEmpty(itemId))
      {
        int quantity = gs.data.Data.Opt<int>(data, "amount", -1);
        if (quantity > 0)
          CustomerRelationshipManager.GrantPlayerItem(itemId, quantity, trackingAction);
        else
          CustomerRelationshipManager.logger.Error("Missing amount for reward gift type {0}.", new object[1]
          {
            (object) itemId
          });
      }
      else
      {
        if (optional)
          return;
        CustomerRelationshipManager.logger.Error("Missing required gift data for crm deeplink.");
      }
    }

    /// <summary>
    /// Currencies go through CurrencyAdd with an analytics label taken from AnalyticsConsts under
    /// the item id when present, otherwise under "soft"; other items go to inventory. The resulting
    /// delta is applied only when one is returned.
    /// </summary>
    private static void GrantPlayerItem(string itemId, int quantity, string trackingAction)
    {
      IDeltaContext dc = (IDeltaContext) null;
      if (PlayerModel.Instance.IsCurrency(itemId))
      {
        string str = "soft";
        Dictionary<string, string> analyticsConsts = CurrencyType.AnalyticsConsts;
        if (analyticsConsts.ContainsKey(itemId))
          str = itemId;
        dc = PlayerModel.Instance.CurrencyAdd(itemId, quantity, "soft", false, new EarnCurrencyTracking(null, 0, analyticsConsts[str], quantity, "CRM", trackingAction));
      }
      else
        dc = InventoryManager.AddCRMInventoryItem(itemId, quantity, trackingAction);
      if (dc == null)
        return;
      dc.Apply();
    }

    private static void OnFacebookConnectSuccess(IAsyncTask task)
    {
    }

    /// <summary>
    /// Shows the same error popup as the inline TaskError handler in HandleDeepLink.
    /// </summary>
    private static void OnFacebookConnectFailure(IAsyncTask task)
    {
      UIUtil.ShowFacebookErrorPopup("facebook-error-connect", true);
    }

    /// <summary>
    /// "ok" or "click" completes the chain and fires a trigger built from the data's "type", e.g.
    /// "sale" gives "map_badge_click_sale". "dismiss" hides the badge at end of frame; any other id
    /// keeps it. Both of those branches advance the chain.
    /// </summary>
    private static void HandleMapBadgeClickedEvent(Popup popup, CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
    {
      if ("ok".Equals(args.id) || "click".Equals(args.id))
      {
        CustomerRelationshipManager.OnEventChainComplete(crmEvent);
        crmEvent.complete();
        CustomerRelationshipManager.CheckTrigger("map_badge_click_" + ((IDictionary<string, object>) crmEvent.data)["type"], (Action) null);
      }
      else
      {
        if ("dismiss".Equals(args.id))
          CustomerRelationshipManager.HideBadge(popup, (Action) null);
        CustomerRelationshipManager.CheckNextEvent(crmEvent);
      }
    }

    /// <summary>
    /// Shown badges are hidden first; custom CRM popups skip the input blocker. Centering example:
    /// screen width 1080 and popup width 600 give x = 240; for height, Screen.height / 2 is
    /// integer-divided before subtracting half the popup height.
    /// </summary>
    private static void ShowPopup(Popup popup)
    {
      CustomerRelationshipManager.TryHideActiveBadges();
      if (!(popup is CustomCRMPopup))
        InputBlockerPanel.Enable();
      CustomerRelationshipManager.activePopups.Add(popup);
      popup.x = (int) ((float) Screen.width / 2f - (float) popup.width / 2f);
      popup.y = (int) ((float) (Screen.height / 2) - (float) popup.height / 2f);
      popup.show();
      CustomerRelationshipManager.logger.Debug("Popup shown.");
    }

    private static void TryHideActiveBadges()
    {
      foreach (Popup activeBadge in CustomerRelationshipManager.activeBadges)
        activeBadge.hide();
    }

    /// <summary>
    /// Badges come back only once no popup remains tracked.
    /// </summary>
    private static void TryShowActiveBadges()
    {
      if (CustomerRelationshipManager.activePopups.Count > 0)
        return;
      foreach (Popup activeBadge in CustomerRelationshipManager.activeBadges)
        activeBadge.show();
    }

    /// <summary>
    /// The countdown is added to activeBadges without being shown; ShowPopup then hides badges, and
    /// TryShowActiveBadges reveals the countdown once the popup closes.
    /// </summary>
    private static void ShowSalePopup(CustomerRelationshipEvent crmEvent, Popup popup)
    {
      CustomerRelationshipManager.CreateSaleCountdown(crmEvent);
      CustomerRelationshipManager.ShowPopup(popup);
    }

    /// <summary>
    /// Deferred to end of frame; the input blocker is disabled even for custom popups, badges
    /// return if no popup is left, then completeCallback runs.
    /// </summary>
    private static void HidePopup(Popup popup, Action completeCallback)
    {
      DelayedCallController.WaitForEndOfFrame((Action) (() =>
      {
        InputBlockerPanel.Disable();
        if (CustomerRelationshipManager.activePopups.Contains(popup))
          CustomerRelationshipManager.activePopups.Remove(popup);
        popup.hide();
        popup.Dispose();
        CustomerRelationshipManager.logger.Debug("Popup hidden.");
        CustomerRelationshipManager.TryShowActiveBadges();
        if (completeCallback == null)
          return;
        completeCallback();
      }));
    }

    /// <summary>
    /// Placed at the left edge, vertically centered using integer division.
    /// </summary>
    private static void ShowBadge(Popup badge)
    {
      CustomerRelationshipManager.activeBadges.Add(badge);
      badge.x = 0;
      badge.y = Screen.height / 2 - badge.height / 2;
      badge.show();
      CustomerRelationshipManager.logger.Debug("Map badge shown");
    }

    /// <summary>
    /// Skipped when expireAt is unset (zero or less) or already earlier than the server time in
    /// milliseconds. With no saleType the "sale" badge is used; if no custom badge matches, no
    /// countdown is created.
    /// </summary>
    private static void CreateSaleCountdown(CustomerRelationshipEvent crmEvent)
    {
      if (crmEvent.expireAt <= 0L || crmEvent.expireAt < ServerTimestampManager.NowTimestampMS)
        return;
      Popup popup = (Popup) null;
      string str = CustomerRelationshipManager.GetCustomSaleType(crmEvent);
      if (string.IsNullOrEmpty(str))
        str = "sale";
      CustomCRMPopup customPopup = CustomerRelationshipManager.TryGetCustomPopup(str, "map_badge");
      if ((UnityEngine.Object) customPopup == (UnityEngine.Object) null)
        return;
      customPopup.CrmEvent = crmEvent;
      popup = (Popup) customPopup;
      // Removing before adding keeps exactly one subscription when the same badge object is reused
      // for a later sale.
      popup.onButtonClick -= new EventHandler<ButtonClickArgs>(CustomerRelationshipManager.SaleCountdownClickHandler);
      popup.onButtonClick += new EventHandler<ButtonClickArgs>(CustomerRelationshipManager.SaleCountdownClickHandler);
      CustomerRelationshipManager.activeCountdownPopup = customPopup;
      CustomerRelationshipManager.activeBadges.Add((Popup) customPopup);
    }

    /// <summary>
    /// "ok" or "click" fires "map_badge_click_" plus the countdown event's type, e.g.
    /// "map_badge_click_sale"; "dismiss" removes the countdown; other ids do nothing.
    /// </summary>
    private static void SaleCountdownClickHandler(object clickSender, ButtonClickArgs clickEvent)
    {
      if ((UnityEngine.Object) CustomerRelationshipManager.activeCountdownPopup != (UnityEngine.Object) null && ("ok".Equals(clickEvent.id) || "click".Equals(clickEvent.id)))
      {
        CustomerRelationshipManager.CheckTrigger("map_badge_click_" + CustomerRelationshipManager.activeCountdownPopup.CrmEvent.type, (Action) null);
      }
      else
      {
        if (!"dismiss".Equals(clickEvent.id))
          return;
        CustomerRelationshipManager.HideSaleCountdown();
      }
    }

    /// <summary>
    /// No-op without a countdown; otherwise it is untracked, detached from its click handler,
    /// hidden, disposed and the field reset.
    /// </summary>
    private static void HideSaleCountdown()
    {
      if ((UnityEngine.Object) CustomerRelationshipManager.activeCountdownPopup == (UnityEngine.Object) null)
        return;
      if (CustomerRelationshipManager.activeBadges.Contains((Popup) CustomerRelationshipManager.activeCountdownPopup))
        CustomerRelationshipManager.activeBadges.Remove((Popup) CustomerRelationshipManager.activeCountdownPopup);
      CustomerRelationshipManager.activeCountdownPopup.onButtonClick -= new EventHandler<ButtonClickArgs>(CustomerRelationshipManager.SaleCountdownClickHandler);
      CustomerRelationshipManager.activeCountdownPopup.hide();
      CustomerRelationshipManager.activeCountdownPopup.Dispose();
      CustomerRelationshipManager.activeCountdownPopup = (CustomCRMPopup) null;
    }

    /// <summary>
    /// Deferred to end of frame like HidePopup, but it leaves the input blocker and other badges
    /// untouched.
    /// </summary>
    private static void HideBadge(Popup badge, Action completeCallback)
    {
      DelayedCallController.WaitForEndOfFrame((Action) (() =>
      {
        if (CustomerRelationshipManager.activeBadges.Contains(badge))
          CustomerRelationshipManager.activeBadges.Remove(badge);
        badge.hide();
        badge.Dispose();
        CustomerRelationshipManager.logger.Debug("Map badge hidden");
        if (completeCallback == null)
          return;
        completeCallback();
      }));
    }

    /// <summary>
    /// Returns an empty string for a null event or when data lacks "saleType", which callers treat
    /// as no custom sale.
    /// </summary>
    private static string GetCustomSaleType(CustomerRelationshipEvent crmEvent)
    {
      if (crmEvent != null && gs.data.Data.Has<string>(crmEvent.data, "saleType"))
        return gs.data.Data.Get<string>(crmEvent.data, "saleType");
      return string.Empty;
    }

    /// <summary>
    /// Only three pairs match: map_badge with starterPack or sale, and sale with starterPack. Any
    /// other pair, such as a "sale" event with saleType "sale", returns null so the event's own
    /// popup is used.
    /// </summary>
    private static CustomCRMPopup TryGetCustomPopup(string customSaleType, string eventType)
    {
      switch (eventType)
      {
        case "map_badge":
          if (customSaleType == "starterPack")
            return WorldUI.Instance.SalesHudRegion.StarterPackBadge;
          if (customSaleType == "sale")
            return WorldUI.Instance.SalesHudRegion.SaleBadge;
          break;
        case "sale":
          if (customSaleType == "starterPack")
            return WorldUI.Instance.StarterPackPopup;
          break;
      }
      return (CustomCRMPopup) null;
    }
  }
}
