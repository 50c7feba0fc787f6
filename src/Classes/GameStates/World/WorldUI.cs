/*
 * Runs the world game state's HUD and its popup menus, on top of WorldViewerUI. Reset builds the
 * menus and widgets that always exist, seeds them from PlayerModel, and subscribes to player,
 * reward and inventory events. Those event handlers then queue animated deltas into the XP,
 * currency and storage widgets. Dispose undoes Reset and unsubscribes every handler. Most other
 * menus are created on demand by a Show method and destroyed by the matching Hide method or hidden
 * callback, and each asset load is tracked per asset id in assetLoadProxyMap so it can be
 * unloaded. The hudEnabled and buttonsEnabled flags gate the HUD show paths, and user actions
 * leave as string events through DispatchEvent or GlobalEventDispatcher.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.UI;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.UI.Sales;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.GameStates.WorldViewer.Events;
using Kitty.DataModel;
using gs;
using Kitty.Ads;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Tooltips;
using Kitty.ScrollGame;
using Kitty.Timing;
using Core.AssetManager;
using Kitty.Utils;
using Kitty.Social;
using Kitty.GameStates.World.UI.Ads;
using Kitty.GameStates.World.UI.Ads.AdOptions;
using Kitty.GameStates.World.UI.Settings;
using Kitty.Social.Chat;
using Kitty.UI.State;

namespace Kitty
{
    namespace GameStates
    {
        namespace World
        {
            /// <summary>
            /// The lifecycle the code expects is: Reset creates and wires everything, Begin
            /// refreshes the shop badge, OnUpdate runs each frame, and Dispose tears down. Show and
            /// Hide methods that use the menus built in Reset call into those fields with no null
            /// check, so they assume Reset has run and Dispose has not.
            /// </summary>
            public class WorldUI : WorldViewerUI
            {
                /// <summary>
                /// Has the same signature as the private OnVisitPlayer handler, which this class
                /// passes to the social, clan and competition hubs so that picking a player in any
                /// of them routes through one visit path.
                /// </summary>
                public delegate void VisitPlayer(string userId, IDictionary<string, object> data = null);

                /// <summary>
                /// String event types sent through this UI's DispatchEvent. Of these, this file
                /// raises the placeable shop opened and closed events, the fire-and-forget popup,
                /// the visit-world event and the modal show and hide events.
                /// </summary>
                public const string ON_SHOW_QUEST_MENU = "OnShowQuestMenu";
                public const string ON_HIDE_QUEST_MENU = "OnHideQuestMenu";

                public const string ON_PLACEABLE_SHOP_OPENED = "OnPlaceableShopOpened";
                public const string ON_PLACEABLE_SHOP_CLOSED = "OnPlaceableShopClosed";
                
                public const string ON_SHOW_FIRE_AND_FORGET_POPUP = "OnShowFireAndForgetPopup";

                public const string ON_VISIT_WORLD_EVENT = "OnVisitWorld";

                /// <summary>
                /// State names passed to shopButtonUIStateController.ChangeState by
                /// UpdatePlaceableShopBadge. They must match the state names configured on that
                /// controller.
                /// </summary>
                public const string STATE_SHOP_BUTTON_NORMAL = "Normal";
                public const string STATE_SHOP_BUTTON_NEWITEMS = "NewItems";

                public const string ON_SHOW_MODAL_UI = "OnShowModalUI";
                public const string ON_HIDE_MODAL_UI = "OnHideModalUI";

                /// <summary>
                /// Inspector-assigned references. Reset calls Init on most of these without a null
                /// check, so each one must be assigned in the scene or prefab.
                /// </summary>
                [SerializeField, Header("UI Variables")] private LevelProgressWidget levelProgressWidget;
                /// <summary>
                /// The quest log view is parented under this container, not under the root
                /// transform like the other menus.
                /// </summary>
                [SerializeField] private UnityEngine.Transform questLogViewContainer;
                [SerializeField, Tooltip("Panel containing the soft and hard currency game objects")] private UIPanel foregroundPanel;
                [SerializeField] private TMPro.TextMeshPro buildNumberLabel;
                [SerializeField] private TMPro.TextMeshPro softCurrencyCapLabel;
                [SerializeField] private UIStateController shopButtonUIStateController;
                [SerializeField] private TMPro.TextMeshPro shopButtonBadgeLabel;
                /// <summary>
                /// Returned by the InvalidActionManager override so that shared world code can
                /// reach the popup manager through the base type.
                /// </summary>
                [SerializeField, Tooltip("Manager for invalid action popups")] private InvalidActionManager invalidActionManager;

                /// <summary>
                /// HUD regions that HideButtons, ShowButtons, HideHud and ShowHud hide and show as
                /// groups. Dispose disposes each region and sets it to null, so the show and hide
                /// paths cannot be used after Dispose.
                /// </summary>
                [SerializeField, Header("HUD Regions")] private BasicHudRegion levelProgressRegion = null;
                [SerializeField] private BasicHudRegion currencyStorageRegion = null;
                [SerializeField] private BasicHudRegion settingsRegion = null;
                [SerializeField] private BasicHudRegion shopRegion = null;
                [SerializeField] private SocialHudRegion socialRegion = null;
                [SerializeField] private QuestLogRegion questLogRegion = null;
                [SerializeField] private BasicHudRegion addHCRegion = null;
                [SerializeField] private HudRegion adsRegion = null;
                [SerializeField] private SalesHudRegion salesHudRegion = null;

                /// <summary>
                /// CleanupTooltips disposes every entry in this list and empties it during Dispose.
                /// </summary>
                private List<TooltipReceiver> tooltipReceivers = new List<TooltipReceiver>();

                /// <summary>
                /// Live in-world alerts keyed by the alert id from the SHOW_WORLD_ACTION_ALERT
                /// event, with at most one alert per id. When this map becomes empty, the shared
                /// alert asset is unloaded. Its entries are also shown and hidden together with the
                /// HUD buttons.
                /// </summary>
                private Dictionary<string, InWorldAlertUI> inWorldAlerts = new Dictionary<string, InWorldAlertUI>();

                /// <summary>
                /// A single static logger for every WorldUI instance. TryLoadMenu uses it to report
                /// load failures.
                /// </summary>
                private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<WorldUI>();

                // UI
                private PlaceableShop placeableShop = null;
                private GameObject placeableInfoButtonGO = null;
                /// <summary>
                /// From Reset onward these fields are non-null: instantCompleteTimerWidget,
                /// productionBuildingMenu, animalProductionBuildingMenu, debrisBuildingMenu,
                /// harvestableTreeBuildingMenu, editPlaceableMenu, clanChatMenu, questLogView,
                /// loadingPanel and rushHarvestMenu. The rest stay null until a Show method or
                /// property creates them, and most go back to null when their menu is hidden.
                /// </summary>
                private InstantCompleteTimerWidget instantCompleteTimerWidget = null;
                private ProductionBuildingMenu productionBuildingMenu = null;
                private AnimalProductionBuildingMenu animalProductionBuildingMenu = null;
                private DebrisBuildingMenu debrisBuildingMenu = null;
                private BuildingSwipeMenu buildingSwipeMenu = null;
                private TownHallBuildingMenu townHallBuildingMenu = null;
                private DailyQuestBuildingMenu dailyQuestBuildingMenu = null;
                private StorageBuildingMenu storageBuildingMenu = null;
                private TimedOrdersWorldMenu timedOrdersWorldMenu = null;
                private FishingShopMenu fishingShopMenu = null;
                private HarvestableTreeBuildingMenu harvestableTreeBuildingMenu = null;
                private EditPlaceableMenu editPlaceableMenu = null;
                private RegionUnlockMenu regionUnlockMenu = null;
                private KittenDescriptionMenu kittenDescriptionMenu = null;
                private FarmBuildingRushHarvestMenu rushHarvestMenu = null;
                private SocialVH socialVH = null;
                private ClanVH clanVH = null;
                private CompetitionVH competitionHub = null;
                private ClanChatMenu clanChatMenu = null;
                private SettingsMenu settingsMenu = null;
                private AdditionalSettingsMenu additionalSettingsMenu = null;
                private LanguageSelectorMenu languageSelectorMenu = null;
                private LockboxRevealMenu lockboxRevealMenu = null;
                private CityNameUI cityNameMenu = null;
                private QuestLogView questLogView = null;
                private LoadingMenu loadingPanel = null;
                private StarterPackPopup starterPackPopup = null;
                private EditRepeatableBuildingUI editRepeatableBuildingUI = null;

                /// <summary>
                /// These widgets are set in the inspector. They double as doober receivers through
                /// the override properties at the end of the class, and their Init calls happen in
                /// Reset.
                /// </summary>
                [SerializeField] private StorageDeltaWidget goodsStorageDeltaWidget = null;
                [SerializeField] private StorageDeltaWidget buildingMaterialsDeltaWidget = null;
                [SerializeField] private HudShopButtonDooberReceiver hudShopButtonDooberReceiver = null;
                [SerializeField] private SoftCurrencyWidget softCurrencyWidget = null;
                [SerializeField] private HardCurrencyWidget hardCurrencyWidget = null;

                /// <summary>
                /// When false, ShowHud, ShowQuestLog and ShowButtons return without doing anything.
                /// It is normally changed through the HudEnabled property, which also shows or
                /// hides the HUD right away.
                /// </summary>
                private bool hudEnabled = true;
                /// <summary>
                /// A latch: only HideButtons(true) clears it and only ShowButtons(true) sets it
                /// again. While it is false, ShowButtons() and ShowHud leave the button regions
                /// hidden.
                /// </summary>
                private bool buttonsEnabled = true;
                /// <summary>
                /// OnUpdate compares this with ServerIdentityManager.ClientIdentity every frame.
                /// Reset sets it to empty, so the first non-empty identity seen after Reset counts
                /// as a change.
                /// </summary>
                private string lastKnownClientId = string.Empty;

                // Map of asset id -> AssetLoadProxy, tracked so that every load can be unloaded again
                // when a menu is hidden or this UI is disposed.
                private Dictionary<string, AssetLoadProxy> assetLoadProxyMap = new Dictionary<string, AssetLoadProxy>();

                /// <summary>
                /// No setup happens here; the Unity component is prepared in Reset.
                /// </summary>
                public WorldUI()
                {
                }

                public override InvalidActionManager InvalidActionManager
                {
                    get { return invalidActionManager; }
                }

                /// <summary>
                /// Builds the permanent UI. Each call adds event handlers with +=, so a Dispose
                /// must come between two Resets or every handler would run twice per event.
                /// base.Reset runs first so that base-class state such as cachedTransform is ready
                /// before the menus are parented.
                /// </summary>
                public override void Reset()
                {
                    base.Reset();
                    lastKnownClientId = string.Empty;
                    UpdateClientInfoString();

                    // Create game objects for all types of menus
                    instantCompleteTimerWidget = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("InstantCompleteTimerWidget").GetComponent<InstantCompleteTimerWidget>();
                    instantCompleteTimerWidget.transform.SetParent(transform, false);
                    instantCompleteTimerWidget.Init();

                    productionBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("productionbuildingmenu").GetComponent<ProductionBuildingMenu>();
                    productionBuildingMenu.transform.SetParent(transform, false);
                    productionBuildingMenu.Init();
                    
                    animalProductionBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("animalproductionbuildingmenu").GetComponent<AnimalProductionBuildingMenu>();
                    animalProductionBuildingMenu.transform.SetParent(transform, false);
                    animalProductionBuildingMenu.Init();

                    harvestableTreeBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("HarvestableTreeBuildingUI").GetComponent<HarvestableTreeBuildingMenu>();
                    harvestableTreeBuildingMenu.transform.SetParent(transform, false);
                    harvestableTreeBuildingMenu.Init();

                    debrisBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("debrisbuildingmenu").GetComponent<DebrisBuildingMenu>();
                    debrisBuildingMenu.transform.SetParent(transform, false);
                    debrisBuildingMenu.Init();

                    editPlaceableMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("editplaceablemenu").GetComponent<EditPlaceableMenu>();
                    this.editPlaceableMenu.transform.SetParent(transform, false);
                    // Hands the four edit callbacks to the menu. Each one only dispatches a
                    // placeable-edit string event from this UI, so the listeners of this UI, not
                    // the menu, decide what rotating, storing, cancelling or confirming does.
                    this.editPlaceableMenu.Init(this.OnRotatePlaceable, this.OnStorePlaceable, this.OnCancelPlaceableEdit, this.OnConfirmPlaceableEdit);

                    clanChatMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("ClanChatUI").GetComponent<ClanChatMenu>();
                    clanChatMenu.transform.SetParent(transform, false);
                    clanChatMenu.Init();

                    questLogView = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(QuestLogView.ASSET_ID).GetComponent<QuestLogView>();
                    // This is the one permanent menu parented under questLogViewContainer and not
                    // under this transform.
                    questLogView.transform.SetParent(questLogViewContainer, false);
                    questLogView.Init();

                    loadingPanel = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("GlobalLoadingUI").GetComponent<LoadingMenu>();
                    loadingPanel.transform.SetParent(transform, false);
                    loadingPanel.Init(null);

                    rushHarvestMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("FarmPlotStatusTooltip").GetComponent<FarmBuildingRushHarvestMenu>();
                    rushHarvestMenu.transform.SetParent(transform, false);
                    rushHarvestMenu.Init();

                    // EventDelegate.Set from NGUI replaces the button's onClick list with this
                    // single handler, so a repeated Reset does not stack click handlers.
                    if (settingsRegion != null)
                    {
                        var btn = settingsRegion.GetComponent<UIButton>();
                        if (btn != null)
                        {
                            EventDelegate.Set(btn.onClick, OnSettingsButtonClicked);
                        }
                    }

                    // The storage type ids given here are the same ones OnInventoryModified and
                    // UpdateStorageWidgets compare against, so a widget only receives deltas for
                    // its own storage.
                    this.goodsStorageDeltaWidget.Init("goods");
                    this.buildingMaterialsDeltaWidget.Init("build-mat");
                    this.hardCurrencyWidget.Init();
                    this.softCurrencyWidget.Init();
                    this.levelProgressWidget.Init();
                    this.levelProgressRegion.Init();
                    this.currencyStorageRegion.Init();
                    this.settingsRegion.Init();
                    this.socialRegion.Init();
                    this.shopRegion.Init();
                    this.addHCRegion.Init();
                    this.adsRegion.Init();
                    this.salesHudRegion.Init();

                    // Starts with the edit menu disabled. This must come after editPlaceableMenu
                    // is created above, or it would throw.
                    HideEditPlaceablePanel();

                    // Seeds the widgets with absolute values, with no animation, before
                    // subscribing; later changes arrive as queued deltas. The uint casts run in
                    // C#'s default unchecked context, so a negative balance or capacity would wrap
                    // to a very large number.
                    this.SetLevelWidgetProgress(PlayerModel.Instance.Xp);
                    this.SetSoftCurrencyWidgetBalance((uint)PlayerModel.Instance.CurrencyBalance("soft", null), (uint)PlayerModel.Instance.CoinCapacity);
                    this.SetHardCurrencyWidgetBalance((uint)PlayerModel.Instance.CurrencyBalance("premium", null));
                    this.UpdateStorageWidgets();

                    // Each subscription here has a matching unsubscription in Dispose. The
                    // handlers only update widgets and the shop badge, and forward reward popups
                    // as an event.
                    PlayerModel.Instance.XpChangedEvent += this.OnXpChanged;
                    PlayerModel.Instance.CurrencyChangedEvent += this.OnCurrencyChanged;
                    PlayerModel.Instance.SoftCurrencyCapacityChangedEvent += this.OnMaxSoftCurrencyChanged;
                    AccountLevelRewardsManager.LevelUpRewardsClaimed += this.OnLevelUpRewardsClaimed;
                    PlayerModel.Instance.GoodsStorageCapacityChangedEvent += this.OnGoodsStorageCapacityChanged;
                    PlayerModel.Instance.BuildingMaterialsStorageCapacityChangedEvent += this.OnBuildingMaterialsStorageCapacityChanged;

                    InventoryManager.OnInventoryModified += OnInventoryModified;

                    InitTooltips();

                    // Fills the localized soft-currency-max template by replacing the {CURRENCY}
                    // token with the current coin capacity. OnMaxSoftCurrencyChanged repeats the
                    // same step when the capacity changes.
                    this.softCurrencyCapLabel.text = LocalizationUtils.Get("soft-currency-max", new Dictionary<string, string>
                    {
                        {"{CURRENCY}", PlayerModel.Instance.CoinCapacity.ToString()}
                    });
                }

                /// <summary>
                /// Always sets the build label to an empty string. Reset calls it, and so does
                /// OnUpdate each time the client identity changes.
                /// </summary>
                public void UpdateClientInfoString()
                {
                    this.buildNumberLabel.text = string.Empty;
                }

                /// <summary>
                /// Refreshes the shop button badge after the base class has begun, so the button
                /// shows the current badge total from the first frame the state is active.
                /// </summary>
                public override void Begin()
                {
                    base.Begin();

                    this.UpdatePlaceableShopBadge();
                }

                /// <summary>
                /// Each frame, compares the current client identity with the stored value. On any
                /// difference, including an identity that has gone back to empty, it stores the new
                /// value and refreshes the label once, so the label is not rewritten every frame.
                /// </summary>
                public override void OnUpdate(float elapsed)
                {
                    base.OnUpdate(elapsed);

                    // Detect if we receive our client ID
                    if (ServerIdentityManager.ClientIdentity != lastKnownClientId)
                    {
                        lastKnownClientId = ServerIdentityManager.ClientIdentity;
                        UpdateClientInfoString();
                    }
                }

                /// <summary>
                /// Tooltips are cleaned up first. Each owned region, widget and menu is then
                /// disposed and its field set to null, behind a null check so a field left unset or
                /// already torn down is skipped. Some of them also have their GameObject destroyed
                /// here.
                /// </summary>
                public override void Dispose()
                {
                    CleanupTooltips();

                    // NGUI specific dispose
                    if (levelProgressRegion != null) { levelProgressRegion.Dispose(); levelProgressRegion = null; }
                    if (currencyStorageRegion != null) { currencyStorageRegion.Dispose(); currencyStorageRegion = null; }
                    if (settingsMenu != null) { this.settingsMenu.Dispose(); this.settingsMenu = null; }

                    if (socialRegion != null) { socialRegion.Dispose(); socialRegion = null; }
                    if (shopRegion != null) { shopRegion.Dispose(); shopRegion = null; }
                    if (addHCRegion != null) { addHCRegion.Dispose(); addHCRegion = null; }
                    if (adsRegion != null) { adsRegion.Dispose(); adsRegion = null; }
                    if (salesHudRegion != null) { salesHudRegion.Dispose(); salesHudRegion = null; }
                    if (placeableShop != null) { placeableShop.Dispose(); placeableShop = null; }
                    if (instantCompleteTimerWidget != null) { instantCompleteTimerWidget.Dispose(); instantCompleteTimerWidget = null; }
                    if (productionBuildingMenu != null) { productionBuildingMenu.Dispose(); productionBuildingMenu = null; }
                    if (animalProductionBuildingMenu != null) { animalProductionBuildingMenu.Dispose(); animalProductionBuildingMenu = null; }
                    if (harvestableTreeBuildingMenu != null) { harvestableTreeBuildingMenu.Dispose(); Destroy(harvestableTreeBuildingMenu.gameObject); harvestableTreeBuildingMenu = null; }
                    if (debrisBuildingMenu != null) { debrisBuildingMenu.Dispose(); debrisBuildingMenu = null; }
                    if (buildingSwipeMenu != null) { buildingSwipeMenu.Dispose(); buildingSwipeMenu = null; }
                    if (townHallBuildingMenu != null) { townHallBuildingMenu.Dispose(); townHallBuildingMenu = null; }
                    if (editPlaceableMenu != null) { editPlaceableMenu.Dispose(); editPlaceableMenu = null; }
                    if (storageBuildingMenu != null) { storageBuildingMenu.Dispose(); storageBuildingMenu = null; }
                    if (competitionHub != null) { competitionHub.Dispose(); competitionHub = null; }
                    if (clanVH != null) { clanVH.Dispose(); clanVH = null; }
                    if (socialVH != null) { socialVH.Dispose(); socialVH = null; }
                    if (clanChatMenu != null) { clanChatMenu.Dispose(); clanChatMenu = null; }
                    if (rushHarvestMenu != null) { rushHarvestMenu.Dispose(); rushHarvestMenu = null; }
                    if (goodsStorageDeltaWidget != null) { goodsStorageDeltaWidget.Dispose(); goodsStorageDeltaWidget = null; }
                    if (buildingMaterialsDeltaWidget != null) { buildingMaterialsDeltaWidget.Dispose(); buildingMaterialsDeltaWidget = null; }
                    if (hardCurrencyWidget != null) { hardCurrencyWidget.Dispose(); hardCurrencyWidget = null; }
                    if (softCurrencyWidget != null) { softCurrencyWidget.Dispose(); softCurrencyWidget = null; }
                    if (levelProgressWidget != null) { levelProgressWidget.Dispose(); levelProgressWidget = null; }
                    if (regionUnlockMenu != null) { regionUnlockMenu.Dispose(); Destroy(regionUnlockMenu.gameObject); regionUnlockMenu = null; }
                    if (questLogView != null) { questLogView.Dispose(); Destroy(questLogView.gameObject); questLogView = null; }
                    if (loadingPanel != null) { loadingPanel.Dispose(); Destroy(loadingPanel.gameObject); loadingPanel = null; }
                    if (starterPackPopup != null) { starterPackPopup.Dispose(); Destroy(starterPackPopup.gameObject); starterPackPopup = null; }

                    // Removes exactly the handlers Reset added. PlayerModel is a singleton and the
                    // other two events are static, so without this they would keep calling into a
                    // destroyed UI.
                    PlayerModel.Instance.XpChangedEvent -= this.OnXpChanged;
                    PlayerModel.Instance.CurrencyChangedEvent -= this.OnCurrencyChanged;
                    PlayerModel.Instance.SoftCurrencyCapacityChangedEvent -= this.OnMaxSoftCurrencyChanged;
                    AccountLevelRewardsManager.LevelUpRewardsClaimed -= this.OnLevelUpRewardsClaimed;
                    PlayerModel.Instance.GoodsStorageCapacityChangedEvent -= this.OnGoodsStorageCapacityChanged;
                    PlayerModel.Instance.BuildingMaterialsStorageCapacityChangedEvent -= this.OnBuildingMaterialsStorageCapacityChanged;
                    InventoryManager.OnInventoryModified -= OnInventoryModified;

                    // The null check uses Unity's overloaded equality, so alerts whose objects
                    // were already destroyed are skipped and not disposed twice.
                    foreach (var a in inWorldAlerts.Values)
                    {
                        if (a != null)
                        {
                            a.Dispose();
                            Destroy(a.gameObject);
                        }
                    }

                    inWorldAlerts.Clear();

                    // After all instances are gone, unloads every load still tracked, such as the
                    // town hall or daily quest menus, which do not unload their proxies on hide.
                    // The map is then cleared so a later Reset starts empty.
                    foreach (var proxy in this.assetLoadProxyMap.Values)
                    {
                        AssetManager.Instance.UnloadAssets(proxy.LoadId);
                    }

                    this.assetLoadProxyMap.Clear();

                    // Runs last so that the base class tears down after everything this class
                    // owns.
                    base.Dispose();
                }

                /// <summary>
                /// The base class sees every event first. For the three events handled here, the
                /// payload is stored under the key "e" and cast to a specific args type; a payload
                /// of another type makes the cast throw InvalidCastException. Any other event type
                /// is ignored here.
                /// </summary>
                public override void OnStateMachineEvent(string eventType, PropertyContainer data)
                {
                    base.OnStateMachineEvent(eventType, data);

                    switch (eventType)
                    {
                        case "SHOW_WORLD_ACTION_ALERT":
                        {
                            // Forwards the alert id, anchor object and offset.
                            // ShowBuildingActionAlert ignores an id that already has an alert.
                            ShowWorldActionAlertEventArgs showAlertEventArgs = (ShowWorldActionAlertEventArgs)data.Get<object>("e");
                            ShowBuildingActionAlert(showAlertEventArgs.AlertId, showAlertEventArgs.Anchor, showAlertEventArgs.Offset);
                            break;
                        }
                        case "HIDE_WORLD_ACTION_ALERT":
                        {
                            HideWorldActionAlertEventArgs hideAlertEventArgs = (HideWorldActionAlertEventArgs)data.Get<object>("e");
                            DestroyBuildingActionAlert(hideAlertEventArgs.AlertId);
                            break;
                        }
                        case "DISPLAY_AD_OFFERS_UI":
                        {
                            DisplayAdOffersUIEventArgs displayAdOffersUIEventArgs = (DisplayAdOffersUIEventArgs)data.Get<object>("e");
                            DisplayAdOffersUI(displayAdOffersUIEventArgs.Contexts, displayAdOffersUIEventArgs.OnComplete);
                            break;
                        }
                    }
                }

                /// <summary>
                /// Loads an asset synchronously. On failure it logs the id and returns false,
                /// records nothing, and the caller must not instantiate. On success the proxy is
                /// recorded under assetId through AddLoadProxy, so the matching Hide method or
                /// Dispose can unload it later.
                /// </summary>
                private bool TryLoadMenu(string assetId)
                {
                    SyncAssetLoadResult result = AssetManager.Instance.LoadAssetSync(assetId);
                    if (!result.Success)
                    {
                        logger.Error("Unable to load {0} menu.", assetId);
                        return false;
                    }

                    AddLoadProxy(assetId, result.AssetLoadProxy);
                    return true;
                }

                /// <summary>
                /// Unloads and forgets the proxy for assetId. It does nothing when no proxy is
                /// recorded, so Hide methods may call it whether or not a load was ever recorded.
                /// </summary>
                private void TryUnloadProxy(string assetId)
                {
                    AssetLoadProxy proxy;
                    if (this.assetLoadProxyMap.TryGetValue(assetId, out proxy))
                    {
                        AssetManager.Instance.UnloadAssets(proxy.LoadId);
                        this.assetLoadProxyMap.Remove(assetId);
                    }
                }

                /// <summary>
                /// Records the latest proxy for an asset id. If the id already maps to proxy P1 and
                /// a new load returns P2, P1 is unloaded and the id then maps to P2. If the load
                /// hands back P1 itself, nothing is unloaded, so re-registering never drops the
                /// asset just registered.
                /// </summary>
                private void AddLoadProxy(string assetId, AssetLoadProxy assetLoadProxy)
                {
                    AssetLoadProxy prevLoadProxy;
                    if (this.assetLoadProxyMap.TryGetValue(assetId, out prevLoadProxy))
                    {
                        // Assume we're making a new load proxy, unload the previous one.
                        if (prevLoadProxy != assetLoadProxy)
                        {
                            AssetManager.Instance.UnloadAssets(prevLoadProxy.LoadId);
                        }
                    }

                    this.assetLoadProxyMap[assetId] = assetLoadProxy;
                }

                private void InitTooltips()
                {
                }

                /// <summary>
                /// Disposes each receiver in list order, then empties the list so a second call
                /// does nothing.
                /// </summary>
                private void CleanupTooltips()
                {
                    for (int i = 0; i < tooltipReceivers.Count; i++)
                        tooltipReceivers[i].Dispose();
                    tooltipReceivers.Clear();
                }

                /// <summary>
                /// Hides only the button-style regions (social, shop, settings, add-premium, ads
                /// and sales) and every in-world alert. Level progress, currencies and the quest
                /// log stay as they are. Passing true also latches buttonsEnabled to false.
                /// </summary>
                public void HideButtons(bool disableButtons = false)
                {
                    if (disableButtons)
                    {
                        buttonsEnabled = false;
                    }

                    this.socialRegion.Hide(false);
                    this.shopRegion.Hide(false);
                    this.settingsRegion.Hide(false);
                    this.addHCRegion.Hide(false);
                    this.adsRegion.Hide(false);
                    this.salesHudRegion.Hide(false);

                    foreach (InWorldAlertUI ui in inWorldAlerts.Values)
                    {
                        ui.Hide();
                    }
                }

                /// <summary>
                /// For example, after HideButtons(true), a call to ShowButtons() returns early
                /// because the latch is false. ShowButtons(true) sets the latch and then shows the
                /// regions, but only while hudEnabled is true. The regions are shown with false,
                /// the argument ShowHud calls immediate, and every in-world alert is shown as well.
                /// </summary>
                public void ShowButtons(bool enableButtons = false)
                {
                    if (enableButtons)
                    {
                        buttonsEnabled = true;
                    }
                    if (!hudEnabled || !buttonsEnabled)
                        return;

                    this.socialRegion.Show(false);
                    this.shopRegion.Show(false);
                    this.settingsRegion.Show(false);
                    this.addHCRegion.Show(false);
                    this.adsRegion.Show(false);
                    this.salesHudRegion.Show(false);

                    foreach (InWorldAlertUI ui in inWorldAlerts.Values)
                    {
                        ui.Show();
                    }
                }

                /// <summary>
                /// Each flag defaults to true, so HideHud() hides everything. The buttons are
                /// always hidden, but without latching buttonsEnabled, so a later ShowHud can bring
                /// them back.
                /// </summary>
                public void HideHud(bool includeCurrency = true, bool includeQuestLog = true, bool includeLevelProgressBar = true)
                {
                    if (includeLevelProgressBar)
                    {
                        this.levelProgressRegion.Hide(false);
                    }

                    if (includeCurrency)
                    {
                        this.currencyStorageRegion.Hide(false);
                    }

                    if (includeQuestLog)
                    {
                        HideQuestLog();
                    }

                    HideButtons();
                }

                /// <summary>
                /// Unlike HideHud, this has no flag for the level bar or the quest log; both are
                /// always shown. The immediate argument only reaches the level and currency
                /// regions. The buttons go through ShowButtons() and so still respect the
                /// buttonsEnabled latch.
                /// </summary>
                public void ShowHud(bool includeCurrency = true, bool immediate = false)
                {
                    if (!hudEnabled)
                        return;

                    this.levelProgressRegion.Show(immediate);

                    if (includeCurrency)
                    {
                        this.currencyStorageRegion.Show(immediate);
                    }

                    ShowQuestLog();

                    ShowButtons();
                }

                /// <summary>
                /// Leaves the choice of whether the quest log actually appears to the view's
                /// TryShow.
                /// </summary>
                public void ShowQuestLog()
                {
                    if(!hudEnabled)
                        return;

                    questLogView.TryShow();
                }

                public void HideQuestLog()
                {
                    // Hides the quest log even while hudEnabled is false. Only the show paths
                    // check that flag.
                    questLogView.Hide(false);
                }

                /// <summary>
                /// Returns the handle produced by the loading panel's ShowTracked. Callers hold on
                /// to it and dispose it when their loading work ends.
                /// </summary>
                public override IDisposable ShowLoadingPanel()
                {
                    return this.loadingPanel.ShowTracked();
                }

                /// <summary>
                /// Disposes a menu and destroys its GameObject. A null menu is ignored.
                /// </summary>
                private void DestroyBaseMenu(BaseMenu menu)
                {
                    if (menu != null)
                    {
                        menu.Dispose();
                        Destroy(menu.gameObject);
                        menu = null;
                    }
                }

                #region Edit Mode
                /// <summary>
                /// The menu is enabled on the transform first, then given the validity state, and
                /// only after that is the global event sent, so listeners see a menu that is
                /// already set up.
                /// </summary>
                public void ShowEditPlaceablePanel(UnityEngine.Transform placeableTransform, bool validPosition)
                {
                    this.editPlaceableMenu.EnableEditing(placeableTransform);
                    this.editPlaceableMenu.SetEditingState(validPosition);
                    GlobalEventDispatcher.DispatchEvent("EDIT_PLACEABLE_MENU_OPENED", null);
                }

                public void HideEditPlaceablePanel()
                {
                    this.editPlaceableMenu.DisableEditing();
                }
                #endregion

                #region Production Widget
                /// <summary>
                /// Passes every argument straight to the permanent widget created in Reset. The two
                /// callbacks belong to that widget for as long as the menu is enabled.
                /// </summary>
                public void ShowInstantCompleteTimerWidget(int totalTimeToCompletion, ITimer timer, string itemLabelText, string costIconAssetId, string rushCategory, Action instantCompleteCallback, Action abortCallback)
                {
                    this.instantCompleteTimerWidget.EnableMenu(totalTimeToCompletion, timer, itemLabelText, costIconAssetId, rushCategory, instantCompleteCallback, abortCallback);
                }

                public void HideInstantCompleteTimerWidget()
                {
                    this.instantCompleteTimerWidget.DisableMenu();
                }
                #endregion

                #region Production Building Menu
                /// <summary>
                /// Returns false and does not enable the menu while the menu reports MenuDisabling,
                /// so callers know the request was refused. Otherwise it enables the menu for this
                /// building and returns true.
                /// </summary>
                public bool ShowProductionBuildingMenu(ProductionBuilding building, UnityEngine.Transform placeableTransform)
                {
                    if (this.productionBuildingMenu.MenuDisabling)
                    {
                        return false;
                    }

                    this.productionBuildingMenu.EnableMenu(building, placeableTransform);
                    return true;
                }

                public void HideProductionBuildingMenu()
                {
                    this.productionBuildingMenu.DisableMenu(false);
                }
                #endregion

                #region Animal Building Menu
                public bool ShowAnimalProductionBuildingMenu(ProductionBuilding building, UnityEngine.Transform placeableTransform)
                {
                    if (this.animalProductionBuildingMenu.MenuDisabling)
                    {
                        return false;
                    }

                    this.animalProductionBuildingMenu.EnableMenu(building, placeableTransform);
                    return true;
                }

                public void HideAnimalProductionBuildingMenu()
                {
                    this.animalProductionBuildingMenu.DisableMenu(false);
                }
                #endregion

                #region Harvestable Building Menu
                /// <summary>
                /// Unlike the production menus, this has no MenuDisabling check and returns
                /// nothing.
                /// </summary>
                public void ShowHarvestableTreeBuildingMenu(HarvestableTreeBuilding building, UnityEngine.Transform placeableTransform)
                {
                    this.harvestableTreeBuildingMenu.EnableMenu(building, placeableTransform);
                }

                public void HideHarvestableTreeBuildingMenu()
                {
                    this.harvestableTreeBuildingMenu.DisableMenu(false);
                }
                #endregion

                #region Kitten Description Menu
                /// <summary>
                /// Keeps at most one kitten tooltip. Any existing tooltip is disposed and unloaded
                /// before a fresh one is loaded and instantiated. If the load fails, no tooltip is
                /// shown and the field stays null.
                /// </summary>
                public void ShowKittenDescriptionMenu(Kitten kitten)
                {
                    if (this.kittenDescriptionMenu != null)
                    {
                        HideKittenDescriptionMenu();
                    }

                    if (TryLoadMenu("KittenDescriptionToolTip"))
                    {
                        this.kittenDescriptionMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("KittenDescriptionToolTip").GetComponent<KittenDescriptionMenu>();
                        this.kittenDescriptionMenu.transform.SetParent(transform, false);
                        this.kittenDescriptionMenu.Init(kitten, null);
                    }
                }

                /// <summary>
                /// Disposes and destroys the tooltip, then unloads its asset, so the next
                /// ShowKittenDescriptionMenu performs a new synchronous load.
                /// </summary>
                public void HideKittenDescriptionMenu()
                {
                    if (this.kittenDescriptionMenu != null)
                    {
                        this.kittenDescriptionMenu.Dispose();
                        Destroy(this.kittenDescriptionMenu.gameObject);
                        this.kittenDescriptionMenu = null;
                        TryUnloadProxy("KittenDescriptionToolTip");
                    }
                }
                #endregion

                #region Debris Building Menu
                /// <summary>
                /// The destroy callback is handed to the permanent debris menu. The immediate flag
                /// of the hide method is passed unchanged to DisableMenu.
                /// </summary>
                public void ShowDebrisBuildingMenu(DebrisBuilding building, UnityEngine.Transform placeableTransform, Action destroyDebrisCallback)
                {
                    this.debrisBuildingMenu.EnableMenu(building, placeableTransform, destroyDebrisCallback);
                }

                public void HideDebrisBuildingMenu(bool immediate)
                {
                    this.debrisBuildingMenu.DisableMenu(immediate);
                }
                #endregion

                #region Building Swipe Menu
                /// <summary>
                /// Created on first use without load tracking, then kept and reused. It is
                /// destroyed only by Dispose. HideBuildingSwipeMenu dereferences the field, so it
                /// needs at least one earlier show.
                /// </summary>
                public void ShowBuildingSwipeMenu(BaseBuilding building, UnityEngine.Transform placeableTransform, Action buildingMuckClearedCallback)
                {
                    if (this.buildingSwipeMenu == null)
                    {
                        this.buildingSwipeMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("BuildingSwipeMenu").GetComponent<BuildingSwipeMenu>();
                        this.buildingSwipeMenu.transform.SetParent(transform, false);
                        this.buildingSwipeMenu.Init();
                    }

                    this.buildingSwipeMenu.EnableMenu(building, placeableTransform, buildingMuckClearedCallback);
                }

                public void HideBuildingSwipeMenu()
                {
                    this.buildingSwipeMenu.DisableMenu(true);
                }
                #endregion

                #region Storage Building Menu
                /// <summary>
                /// Created and loaded lazily, then reused while it exists. It is destroyed only
                /// when its hidden callback, OnStorageBuildingMenuHidden, fires. If the load fails,
                /// the method returns and the menu is not shown.
                /// </summary>
                public void ShowStorageBuildingMenu(StorageBuildingMenu.ShowArguments showArgs)
                {
                    if (this.storageBuildingMenu == null)
                    {
                        if (TryLoadMenu(StorageBuildingMenu.ASSET_ID))
                        {
                            this.storageBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(StorageBuildingMenu.ASSET_ID).GetComponent<StorageBuildingMenu>();
                            this.storageBuildingMenu.transform.SetParent(transform, false);
                            this.storageBuildingMenu.Init(this.OnStorageBuildingMenuHidden);
                        }
                        else
                        {
                            return;
                        }
                    }

                    this.storageBuildingMenu.EnableMenu(showArgs);
                }

                /// <summary>
                /// Passed to the menu's Init as its on-hidden callback. It disposes and destroys
                /// the instance, clears the field and unloads the asset, so the next show starts
                /// from a fresh load.
                /// </summary>
                private void OnStorageBuildingMenuHidden()
                {
                    if (this.storageBuildingMenu != null)
                    {
                        this.storageBuildingMenu.Dispose();
                        Destroy(this.storageBuildingMenu.gameObject);
                        this.storageBuildingMenu = null;
                        TryUnloadProxy(StorageBuildingMenu.ASSET_ID);
                    }
                }
                #endregion

                #region Timed Order Board Menu
                /// <summary>
                /// Asks any existing instance to hide immediately, then instantiates a new one
                /// without load tracking. The hidden callback registered below is the code that
                /// disposes the instance, destroys it and clears the field.
                /// </summary>
                public void ShowTimedOrdersWorldMenu(Action onClosedCallback)
                {
                    HideTimedOrdersWorldMenu(true);

                    this.timedOrdersWorldMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("TimedOrdersWorldUI").GetComponent<TimedOrdersWorldMenu>();
                    this.timedOrdersWorldMenu.transform.SetParent(transform, false);
                    this.timedOrdersWorldMenu.Init();
                    this.timedOrdersWorldMenu.callbacksToCallOnHidden += this.OnTimedOrdersWorldMenuHidden;
                }

                public void HideTimedOrdersWorldMenu(bool immediate)
                {
                    if (this.timedOrdersWorldMenu != null)
                    {
                        this.timedOrdersWorldMenu.Hide(immediate);
                    }
                }

                private void OnTimedOrdersWorldMenuHidden()
                {
                    if (this.timedOrdersWorldMenu != null)
                    {
                        this.timedOrdersWorldMenu.Dispose();
                        Destroy(this.timedOrdersWorldMenu.gameObject);
                        this.timedOrdersWorldMenu = null;
                    }
                }
                #endregion

                #region Fishing Shop Menu
                /// <summary>
                /// Works like the timed orders menu, but also shows the new menu. The caller's
                /// onCompleteCallback is added to the menu's hidden callbacks, next to the cleanup
                /// handler passed to Init.
                /// </summary>
                public void ShowFishingShopMenu(string fishingToolId, System.Action onCompleteCallback)
                {
                    HideFishingShopMenu(true);

                    this.fishingShopMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("FishingShopUI").GetComponent<FishingShopMenu>();
                    this.fishingShopMenu.transform.SetParent(transform, false);
                    this.fishingShopMenu.Init(fishingToolId, this.OnFishingShopHidden);
                    this.fishingShopMenu.callbacksToCallOnHidden += onCompleteCallback;
                    this.fishingShopMenu.Show();
                }

                public void HideFishingShopMenu(bool immediate)
                {
                    if (this.fishingShopMenu != null)
                    {
                        this.fishingShopMenu.Hide(immediate);
                    }
                }

                private void OnFishingShopHidden()
                {
                    if (this.fishingShopMenu != null)
                    {
                        this.fishingShopMenu.Dispose();
                        Destroy(this.fishingShopMenu.gameObject);
                        this.fishingShopMenu = null;
                    }
                }
                #endregion

                #region Building Action Alert UI
                /// <summary>
                /// Ignores a duplicate id. The alert asset is loaded only when the map has no entry
                /// for it yet, so every later alert reuses that one load and its proxy.
                /// </summary>
                private void ShowBuildingActionAlert(string alertId, GameObject anchor, Vector3 offset)
                {
                    if (this.inWorldAlerts.ContainsKey(alertId))
                    {
                        return;
                    }

                    if (this.assetLoadProxyMap.ContainsKey("InWorldAlert") || TryLoadMenu("InWorldAlert"))
                    {
                        InWorldAlertUI alertUi = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("InWorldAlert").GetComponent<InWorldAlertUI>();
                        alertUi.transform.SetParent(transform, false);
                        alertUi.Init(anchor, offset);
                        this.inWorldAlerts[alertId] = alertUi;
                    }
                }

                /// <summary>
                /// For example, with alerts A and B live, destroying A leaves the shared asset
                /// loaded. Destroying B empties the map, and the "InWorldAlert" proxy is then
                /// unloaded. An unknown id does nothing.
                /// </summary>
                public void DestroyBuildingActionAlert(string alertId)
                {
                    if (!this.inWorldAlerts.ContainsKey(alertId))
                    {
                        return;
                    }

                    InWorldAlertUI activeAlert = this.inWorldAlerts[alertId];
                    activeAlert.Dispose();
                    Destroy(activeAlert.gameObject);
                    this.inWorldAlerts.Remove(alertId);

                    if (this.inWorldAlerts.Keys.Count == 0)
                    {
                        TryUnloadProxy("InWorldAlert");
                    }
                }
                #endregion

                /// <summary>
                /// Returns null when the load fails. No field keeps the view, so the caller owns
                /// the instance. The asset's proxy stays recorded under assetId until it is
                /// reloaded or Dispose runs.
                /// </summary>
                public SGView2D CreateScrollGameView2D(string assetId)
                {
                    if (TryLoadMenu(assetId))
                    {
                        SGView2D sgView = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(assetId).GetComponent<SGView2D>();
                        sgView.transform.SetParent(transform, false);
                        return sgView;
                    }

                    return null;
                }

                #region Region Unlock Menu
                /// <summary>
                /// Replaces any current unlock menu. This menu is instantiated without load
                /// tracking and is parented to cachedTransform, not to transform.
                /// </summary>
                public void ShowRegionUnlockMenu(string regionId, Action onComplete)
                {
                    this.HideRegionUnlockMenu();

                    this.regionUnlockMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("RegionUnlockUI").GetComponent<RegionUnlockMenu>();
                    this.regionUnlockMenu.transform.SetParent(cachedTransform, false);
                    this.regionUnlockMenu.Init(onComplete, regionId);
                }

                public void HideRegionUnlockMenu()
                {
                    if (this.regionUnlockMenu != null)
                    {
                        this.regionUnlockMenu.Dispose();
                        Destroy(this.regionUnlockMenu.gameObject);
                        this.regionUnlockMenu = null;
                    }
                }
                #endregion

                #region Placeable Shop
                /// <summary>
                /// The first call instantiates the shop, finds its PlaceableShop child component,
                /// initializes it with data and raises ON_PLACEABLE_SHOP_OPENED. Later calls, while
                /// the field is set, only unhide the existing shop with the new data and raise no
                /// event.
                /// </summary>
                public void ShowPlaceableShop(PropertyContainer data = null)
                {
                    if (this.placeableShop == null)
                    {
                        UnityEngine.GameObject shopGameObject = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("PlaceableShop");
                        shopGameObject.transform.SetParent(cachedTransform, false);
                        placeableShop = shopGameObject.transform.FindChildComponent<PlaceableShop>("PlaceableShop");
                        placeableShop.Init(data);

                        DispatchEvent(WorldUI.ON_PLACEABLE_SHOP_OPENED, null);
                    }
                    else
                    {
                        this.placeableShop.Unhide(data);
                    }
                }

                /// <summary>
                /// Raises ON_PLACEABLE_SHOP_CLOSED right after asking the shop to close, without
                /// waiting for onCloseCompleteCallback. The field is not cleared here, so a later
                /// ShowPlaceableShop goes down the Unhide path.
                /// </summary>
                public void ClosePlaceableShop(bool shopItemSelected = false, System.Action onCloseCompleteCallback = null)
                {
                    if (this.placeableShop != null)
                    {
                        this.placeableShop.Close(shopItemSelected, onCloseCompleteCallback);
                        DispatchEvent(WorldUI.ON_PLACEABLE_SHOP_CLOSED, null);
                    }
                }

                /// <summary>
                /// Only hides the shop. Unlike ClosePlaceableShop, it raises no closed event.
                /// </summary>
                public void HidePlaceableShop()
                {
                    if (this.placeableShop != null)
                    {
                        this.placeableShop.Hide();
                    }
                }
                #endregion

                /// <summary>
                /// All arguments, including overrideCost, are passed to the permanent rush-harvest
                /// menu. The value -1 is used when callers give no override.
                /// </summary>
                public void ShowRushHarvestMenu(FarmPlot farmPlot, System.Action onRushHarvestCallback, System.Action onCancelHarvestCallback, int overrideCost = -1)
                {
                    this.rushHarvestMenu.EnableMenu(farmPlot, onRushHarvestCallback, onCancelHarvestCallback, overrideCost);
                }

                public void HideRushHarvestMenu()
                {
                    // Let everyone know we're closed
                    GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSING", null);
                    // FARM_MENU_CLOSING goes out before DisableMenu and FARM_MENU_CLOSED after it,
                    // so listeners can act on either side of the menu's own disable.
                    this.rushHarvestMenu.DisableMenu();
                    GlobalEventDispatcher.DispatchEvent("FARM_MENU_CLOSED", null);
                }

                #region Settings
                /// <summary>
                /// Hides any open instance first, so repeated clicks replace the menu and do not
                /// stack copies. Init receives HideSettingsMenu, so the menu closes itself through
                /// the same path that disposes, destroys and unloads it.
                /// </summary>
                public void ShowSettingsMenu()
                {
                    this.HideSettingsMenu();

                    if (TryLoadMenu(SettingsMenu.ASSET_ID))
                    {
                        this.settingsMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(SettingsMenu.ASSET_ID).GetComponent<SettingsMenu>();
                        this.settingsMenu.transform.SetParent(transform, false);
                        this.settingsMenu.Init(this.HideSettingsMenu);
                        this.settingsMenu.Show();
                    }
                }

                public void HideSettingsMenu()
                {
                    if (this.settingsMenu != null)
                    {
                        this.settingsMenu.Dispose();
                        Destroy(this.settingsMenu.gameObject);
                        this.settingsMenu = null;
                        TryUnloadProxy(SettingsMenu.ASSET_ID);
                    }
                }

                /// <summary>
                /// Follows the same replace-then-load pattern as ShowSettingsMenu, and closes
                /// itself through HideAdditionalSettingsMenu.
                /// </summary>
                public void ShowAdditionalSettingsMenu()
                {
                    this.HideAdditionalSettingsMenu();

                    if (TryLoadMenu(AdditionalSettingsMenu.ASSET_ID))
                    {
                        this.additionalSettingsMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(AdditionalSettingsMenu.ASSET_ID).GetComponent<AdditionalSettingsMenu>();
                        this.additionalSettingsMenu.transform.SetParent(transform, false);
                        this.additionalSettingsMenu.Init(this.HideAdditionalSettingsMenu);
                        this.additionalSettingsMenu.Show();
                    }
                }

                public void HideAdditionalSettingsMenu()
                {
                    if (this.additionalSettingsMenu != null)
                    {
                        this.additionalSettingsMenu.Dispose();
                        Destroy(this.additionalSettingsMenu.gameObject);
                        this.additionalSettingsMenu = null;
                        TryUnloadProxy(AdditionalSettingsMenu.ASSET_ID);
                    }
                }

                /// <summary>
                /// Uses the same pattern. The caller's callback is subscribed to the new instance's
                /// LanguageChangedEvent, so each open adds it to a fresh instance only.
                /// </summary>
                public void ShowLanguageSelectorMenu(Action languageChangedCallback)
                {
                    this.HideLanguageSelectorMenu();

                    if (TryLoadMenu(LanguageSelectorMenu.ASSET_ID))
                    {
                        this.languageSelectorMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(LanguageSelectorMenu.ASSET_ID).GetComponent<LanguageSelectorMenu>();
                        this.languageSelectorMenu.transform.SetParent(transform, false);
                        this.languageSelectorMenu.Init(this.HideLanguageSelectorMenu);
                        this.languageSelectorMenu.LanguageChangedEvent += languageChangedCallback;
                        this.languageSelectorMenu.Show();
                    }
                }

                public void HideLanguageSelectorMenu()
                {
                    if (this.languageSelectorMenu != null)
                    {
                        this.languageSelectorMenu.Dispose();
                        Destroy(this.languageSelectorMenu.gameObject);
                        this.languageSelectorMenu = null;
                        TryUnloadProxy(LanguageSelectorMenu.ASSET_ID);
                    }
                }
                #endregion
                #region Lockbox
                /// <summary>
                /// The tracking category, action and source are passed through to the reveal menu
                /// together with the lockbox id and completion callback.
                /// </summary>
                public void ShowLockboxRevealMenu(string lockboxId, Action onComplete, string trackingCategory, string trackingAction, string trackingSrc)
                {
                    this.HideLockboxRevealMenu();

                    if (TryLoadMenu(LockboxRevealMenu.ASSET_ID))
                    {
                        this.lockboxRevealMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(LockboxRevealMenu.ASSET_ID).GetComponent<LockboxRevealMenu>();
                        this.lockboxRevealMenu.transform.SetParent(transform, false);
                        this.lockboxRevealMenu.Init(lockboxId, onComplete, trackingCategory, trackingAction, trackingSrc);
                        this.lockboxRevealMenu.Show();
                    }
                }

                public void HideLockboxRevealMenu()
                {
                    if (this.lockboxRevealMenu != null)
                    {
                        this.lockboxRevealMenu.Dispose();
                        Destroy(this.lockboxRevealMenu.gameObject);
                        this.lockboxRevealMenu = null;
                        TryUnloadProxy(LockboxRevealMenu.ASSET_ID);
                    }
                }
                #endregion
                #region CityName
                /// <summary>
                /// ON_SHOW_MODAL_UI is sent only after the load succeeds, and HideCityNameMenu
                /// sends the matching hide event, so a failed load sends neither event and never
                /// calls onComplete.
                /// </summary>
                public void ShowCityNameMenu(Action onComplete)
                {
                    this.HideCityNameMenu();

                    if (TryLoadMenu("CityNameUI"))
                    {
                        this.DispatchEvent(WorldUI.ON_SHOW_MODAL_UI);

                        this.cityNameMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("CityNameUI").GetComponent<CityNameUI>();
                        this.cityNameMenu.transform.SetParent(transform, false);

                        var cityNameParams = new CityNameParams
                        {
                            CityName = CityPropertiesManager.CityName,
                            MinCityNameLength = CityPropertiesManager.MinCityNameLength,
                            MaxCityNameLength = CityPropertiesManager.MaxCityNameLength
                        };

                        // The completion handler tears the menu down, which also sends the
                        // modal-hide event, before it runs the caller's onComplete.
                        this.cityNameMenu.Show(cityNameParams, () =>
                        {
                            this.HideCityNameMenu();
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                        });
                    }
                }

                /// <summary>
                /// The clan chat menu is permanent from Reset onward, so showing and hiding only
                /// toggle it and never load or destroy it.
                /// </summary>
                public void ShowClanChatWindow(Action closeCallback)
                {
                    this.clanChatMenu.Show(closeCallback);
                }

                public void HideClanChatWindow()
                {
                    this.clanChatMenu.Hide();
                }

                /// <summary>
                /// Sends ON_HIDE_MODAL_UI only when a menu existed, so the show and hide modal
                /// events stay paired one to one.
                /// </summary>
                public void HideCityNameMenu()
                {
                    if (this.cityNameMenu != null)
                    {
                        this.cityNameMenu.Dispose();
                        Destroy(this.cityNameMenu.gameObject);
                        this.cityNameMenu = null;

                        this.DispatchEvent(WorldUI.ON_HIDE_MODAL_UI);
                        TryUnloadProxy("CityNameUI");
                    }
                }
                #endregion

                #region Town Hall
                /// <summary>
                /// Loads and instantiates a new town hall menu under cachedTransform.
                /// HideTownHallMenu does not unload the asset, so its proxy stays in
                /// assetLoadProxyMap until the next show replaces it or Dispose unloads it.
                /// </summary>
                public void ShowTownHallMenu(Action onComplete)
                {
                    this.HideTownHallMenu();

                    if (TryLoadMenu("townhallbuildingmenu"))
                    {
                        this.townHallBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("townhallbuildingmenu").GetComponent<TownHallBuildingMenu>();
                        this.townHallBuildingMenu.transform.SetParent(cachedTransform, false);
                        this.townHallBuildingMenu.Init(onComplete);
                    }
                }

                public void HideTownHallMenu()
                {
                    if (this.townHallBuildingMenu != null)
                    {
                        this.townHallBuildingMenu.Dispose();
                        Destroy(this.townHallBuildingMenu.gameObject);
                        this.townHallBuildingMenu = null;
                    }
                }
                #endregion

                #region Daily Quest
                /// <summary>
                /// Returns the new menu so the caller can drive it, or null if the load failed. As
                /// with the town hall, DestroyDailyQuestMenu leaves the proxy recorded until it is
                /// reloaded or Dispose runs.
                /// </summary>
                public DailyQuestBuildingMenu ShowDailyQuestMenu(Action onComplete)
                {
                    DestroyDailyQuestMenu();

                    if (TryLoadMenu("dailyquestbuildingmenu"))
                    {
                        this.dailyQuestBuildingMenu = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("dailyquestbuildingmenu").GetComponent<DailyQuestBuildingMenu>();
                        this.dailyQuestBuildingMenu.transform.SetParent(cachedTransform, false);
                        this.dailyQuestBuildingMenu.Init(onComplete);
                        this.dailyQuestBuildingMenu.Show();

                        return this.dailyQuestBuildingMenu;
                    }

                    return null;
                }

                public void DestroyDailyQuestMenu()
                {
                    if (this.dailyQuestBuildingMenu != null)
                    {
                        this.dailyQuestBuildingMenu.Dispose();
                        Destroy(this.dailyQuestBuildingMenu.gameObject);
                        this.dailyQuestBuildingMenu = null;
                    }
                }
                #endregion

                /// <summary>
                /// Passes the progress value to the permanent edit menu for the given placeable.
                /// </summary>
                public void UpdateEditPlaceableProgressBar(UnityEngine.Transform placeableTransform, float value)
                {
                    this.editPlaceableMenu.UpdateSelectProgressBar(placeableTransform, value);
                }

                #region Social
                /// <summary>
                /// Does nothing outside WorldState. It also does nothing when the action state
                /// machine is already in ClanChatAction, so a second tap does not restart the chat
                /// action.
                /// </summary>
                public void OnChatButtonClicked()
                {
                    WorldState worldState = KittyGameStateController.Instance.CurrentState as WorldState;
                    if (worldState == null)
                    {
                        return; 
                    }

                    if (worldState.ActionStateMachine.CurrentState is ClanChatAction)
                    {
                        return;
                    }

                    worldState.ActionStateMachine.HandleChangeAction(new ClanChatAction());
                }

                /// <summary>
                /// This method and the handlers below turn button presses into string events on
                /// this UI's dispatcher. The four placeable-edit handlers are the callbacks given
                /// to editPlaceableMenu in Reset.
                /// </summary>
                public void OnExitClicked()
                {
                    this.DispatchEvent("exit_world_event");
                }

                public void OnOpenShopClicked()
                {
                    this.DispatchEvent("add_placeable_event");
                }

                public void OnRotatePlaceable()
                {
                    this.DispatchEvent("rotate_placeable_event");
                }

                public void OnStorePlaceable()
                {
                    this.DispatchEvent("store_placeable_event");
                }

                public void OnCancelPlaceableEdit()
                {
                    this.DispatchEvent("cancel_placeable_edit_event");
                }

                public void OnConfirmPlaceableEdit()
                {
                    this.DispatchEvent("confirm_placeable_edit_event");
                }

                /// <summary>
                /// Adds 100 soft currency through the player model and applies it at once. The
                /// widget updates through the CurrencyChangedEvent handler subscribed in Reset.
                /// </summary>
                public void OnAddSoftCurrencyClicked()
                {
                    PlayerModel.Instance.CurrencyAdd("soft", 100, "soft").Apply();
                }

                public void OnAddHardCurrencyClicked()
                {
                    // Casting null to Action selects the IAPShopMenu.Show overload that takes an
                    // Action, so the call compiles without a completion callback.
                    IAPShopMenu.Show((Action)null);
                }

                public void OnSocialButtonClicked()
                {
                    // The global event goes out before the hub is shown.
                    GlobalEventDispatcher.DispatchEvent("SOCIAL_HUB_BTN_PRESSED", null);
                    this.ShowSocialVH();
                }

                /// <summary>
                /// Loaded and created on first use, then kept. No hidden callback destroys it, so
                /// it lives until its asset is unloaded in Dispose. targetTab, with -1 as the
                /// default, goes straight to the hub's Show together with the visit handler.
                /// </summary>
                public void ShowSocialVH(int targetTab = -1)
                {
                    if (this.socialVH == null)
                    {
                        if (TryLoadMenu("SocialHubContainerSmall"))
                        {
                            this.socialVH = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("SocialHubContainerSmall").GetComponent<SocialVH>();
                            this.socialVH.transform.SetParent(transform, false);
                            this.socialVH.Init(null);
                        }
                        else
                        {
                            return;
                        }
                    }

                    this.socialVH.Show(this.OnVisitPlayer, targetTab);
                }

                /// <summary>
                /// Null until ShowSocialVH first loads the hub successfully.
                /// </summary>
                public SocialVH SocialVH
                {
                    get { return this.socialVH; }
                }

                public void OnGuildButtonClicked()
                {
                    this.ShowClanVH(ClanVH.ClanVHStates.Clan);
                }

                /// <summary>
                /// Loads lazily through TryLoadClanVH and returns without showing if that fails.
                /// OnClanVHHidden, passed to Show, destroys and unloads the hub, so a later call
                /// loads it again.
                /// </summary>
                public void ShowClanVH(ClanVH.ClanVHStates initialState, int initialTab = 0, PropertyContainer data = null)
                {   
                    if (this.clanVH == null)
                    {
                        this.clanVH = TryLoadClanVH(transform);
                        if (this.clanVH == null)
                        {
                            return;
                        }
                    }

                    this.clanVH.Show(initialState, initialTab, data, this.OnClanVHHidden, this.OnVisitPlayer);
                }

                /// <summary>
                /// Public so that other code can place a clan hub under another parent. Every call
                /// records its load under the single "ClanVH" key, so a second load while one is
                /// tracked unloads the earlier proxy through AddLoadProxy. Returns null on failure.
                /// </summary>
                public ClanVH TryLoadClanVH(UnityEngine.Transform targetParent)
                {
                    ClanVH clanVH = null;

                    if (TryLoadMenu("ClanVH"))
                    {
                        clanVH = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("ClanVH")
                            .GetComponent<ClanVH>();
                        
                        clanVH.transform.SetParent(targetParent, false);
                        clanVH.Init();
                    }

                    return clanVH;
                }                

                private void OnClanVHHidden()
                {
                    if (this.clanVH != null)
                    {
                        this.clanVH.Dispose();
                        Destroy(this.clanVH.gameObject);
                        this.clanVH = null;
                        TryUnloadProxy("ClanVH");
                    }
                }

                /// <summary>
                /// Only asks the hub to hide. Destruction happens in OnClanVHHidden when the hub
                /// reports that it is hidden.
                /// </summary>
                public void HideclanVH()
                {
                    if (this.clanVH != null)
                    {
                        this.clanVH.Hide();
                    }
                }

                /// <summary>
                /// Uses the same lazy-load and reuse pattern as the clan hub. Init receives
                /// OnCompetitionHubHidden, which disposes, destroys and unloads the hub when it
                /// reports that it is hidden.
                /// </summary>
                public void OnCompetitionButtonClicked()
                {
                    if (this.competitionHub == null)
                    {
                        if (TryLoadMenu("SocialCompetitionContainer"))
                        {
                            this.competitionHub = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("SocialCompetitionContainer").GetComponent<CompetitionVH>();
                            this.competitionHub.transform.SetParent(transform, false);
                            this.competitionHub.Init(this.OnCompetitionHubHidden);
                        }
                        else
                        {
                            return;
                        }
                    }

                    this.competitionHub.Show(this.OnVisitPlayer);
                }

                private void OnCompetitionHubHidden()
                {
                    if (this.competitionHub != null)
                    {
                        this.competitionHub.Dispose();
                        Destroy(this.competitionHub.gameObject);
                        this.competitionHub = null;
                        TryUnloadProxy("SocialCompetitionContainer");
                    }
                }

                public void HideCompetitionHub()
                {
                    if (this.competitionHub != null)
                    {
                        this.competitionHub.Hide(false);
                    }
                }
                #endregion

                #region Campaign Info
                /// <summary>
                /// Replaces any existing instance, loads and initializes a new one, then positions
                /// it vertically from this panel's corners before it is shown.
                /// </summary>
                public void ShowEditRepeatableBuildingUI(Action onComplete, Kitty.DataModel.Buildings.BuildingDef buildingDef)
                {
                    if(this.editRepeatableBuildingUI != null)
                    {
                        this.HideEditRepeatableBuildingUI();
                    }

                    if (TryLoadMenu("EditRepeatableBuildingUI"))
                    {
                        this.editRepeatableBuildingUI = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("EditRepeatableBuildingUI").GetComponent<EditRepeatableBuildingUI>();
                        this.editRepeatableBuildingUI.transform.SetParent(transform, false);
                        this.editRepeatableBuildingUI.Init(onComplete, buildingDef);

                        // Move the repeatable building draft widget towards the top 
                        // as much as possible without overlapping with the map navigator
                        Bounds localWidgetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.editRepeatableBuildingUI.transform);
                        Vector3[] corners = GetComponent<UIPanel>().worldCorners;
                        Vector3 corner = corners[0];
                        // Places the widget's center half its height above the y of the panel's
                        // first world corner, so its edge sits on that line; x and z are set to 0.
                        // For example, a corner y of -1.0 and extents.y of 0.2 give a position y
                        // of -0.8.
                        this.editRepeatableBuildingUI.transform.position = new Vector3(0, corner.y + localWidgetBounds.extents.y, 0);

                        this.editRepeatableBuildingUI.Show();
                    }
                }

                public void HideEditRepeatableBuildingUI()
                {
                    if (this.editRepeatableBuildingUI != null)
                    {
                        this.editRepeatableBuildingUI.Dispose();
                        Destroy(this.editRepeatableBuildingUI.gameObject);
                        this.editRepeatableBuildingUI = null;
                        TryUnloadProxy("EditRepeatableBuildingUI");
                    }
                }
                #endregion

                /// <summary>
                /// Wired to the settings region button by Reset through EventDelegate.Set.
                /// </summary>
                public void OnSettingsButtonClicked()
                {
                    this.ShowSettingsMenu();
                }

                /// <summary>
                /// Every XP change is queued for the level widget to animate. The shop badge is
                /// recomputed only when the change raised the level, that is when DeltaLevel is
                /// greater than 0.
                /// </summary>
                private void OnXpChanged(XpDeltaContext context)
                {
                    this.EnqueueLevelWidgetProgress(context);

                    // Change the shop button state based on the new level
                    if(context.DeltaLevel > 0)
                    {
                        this.UpdatePlaceableShopBadge();
                    }
                }

                private void OnLevelUpRewardsClaimed(PropertyContainer popupProperties)
                {
                    // Passes the popup properties on unchanged as a fire-and-forget popup event
                    // for listeners of this UI.
                    DispatchEvent(ON_SHOW_FIRE_AND_FORGET_POPUP, popupProperties);
                }

                private void EnqueueLevelWidgetProgress(XpDeltaContext context)
                {
                    this.levelProgressWidget.EnqueueDelta(context);
                }

                /// <summary>
                /// Sets both the current and the target XP to the same value, so the bar jumps to
                /// it with no animation. Reset uses this for the initial state.
                /// </summary>
                private void SetLevelWidgetProgress(long xp)
                {
                    this.levelProgressWidget.SetXp(xp);
                    this.levelProgressWidget.SetTargetXp(xp);
                }

                /// <summary>
                /// Only the "soft" and "premium" currency types reach a widget. Any other type is
                /// ignored here.
                /// </summary>
                private void OnCurrencyChanged(CurrencyDeltaContext context)
                {
                    if (context.CurrencyType == "soft")
                    {
                        this.EnqueueSoftCurrencyWidgetBalance(context);
                    }
                    else if (context.CurrencyType == "premium")
                    {
                        this.EnqueueHardCurrencyWidgetBalance(context);
                    }
                }

                private void EnqueueHardCurrencyWidgetBalance(CurrencyDeltaContext context)
                {
                    this.hardCurrencyWidget.EnqueueDelta(context);
                }

                private void SetHardCurrencyWidgetBalance(uint balance)
                {
                    this.hardCurrencyWidget.SetValue(balance);
                }

                private void EnqueueSoftCurrencyWidgetBalance(CurrencyDeltaContext context)
                {
                    this.softCurrencyWidget.EnqueueDelta(context);
                }

                private void SetSoftCurrencyWidgetBalance(uint balance, uint capacity)
                {
                    this.softCurrencyWidget.SetValues(balance, capacity);
                }

                /// <summary>
                /// Re-reads the current soft balance and sets both values absolutely, since a
                /// change in capacity arrives with no delta to queue. The cap label is then rebuilt
                /// from PlayerModel.CoinCapacity.
                /// </summary>
                private void OnMaxSoftCurrencyChanged(int capacity)
                {
                    this.softCurrencyWidget.SetValues(
                        (uint)PlayerModel.Instance.CurrencyBalance("soft", null),
                        (uint)capacity
                    );
                    this.softCurrencyCapLabel.text = LocalizationUtils.Get("soft-currency-max", new Dictionary<string, string>
                    {
                        {"{CURRENCY}", PlayerModel.Instance.CoinCapacity.ToString()}
                    });
                }

                /// <summary>
                /// Hides and shows only the currency and storage region, without touching
                /// hudEnabled.
                /// </summary>
                public void HideCurrencies()
                {
                    this.currencyStorageRegion.Hide(false);
                }

                public void ShowCurrencies()
                {
                    this.currencyStorageRegion.Show(false);
                }

                /// <summary>
                /// The capacity argument is not used. Both storage widgets are refreshed from the
                /// current counts and capacities.
                /// </summary>
                private void OnGoodsStorageCapacityChanged(int capacity)
                {
                    this.UpdateStorageWidgets();
                }

                private void OnBuildingMaterialsStorageCapacityChanged(int capacity)
                {
                    this.UpdateStorageWidgets();
                }

                /// <summary>
                /// The item's storage type picks which widget queues the delta: "goods" or
                /// "build-mat". Items of other storage types only affect the badge check. Placeable
                /// items recompute the shop badge, since the badge total can depend on them.
                /// </summary>
                public void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
                {
                    string storageDefId = ItemManager.GetItemDef(itemId).StorageType;
                    if (storageDefId =="goods") {
                        goodsStorageDeltaWidget.EnqueueDelta(context);
                    }
                    else if (storageDefId == "build-mat") {
                        buildingMaterialsDeltaWidget.EnqueueDelta(context);
                    }

                    // if shop item
                    if (itemType == ItemDef.ItemType.PlaceableType)
                    {
                        this.UpdatePlaceableShopBadge();
                    }
                }

                /// <summary>
                /// Sets each storage widget to its storage's current inventory count and the
                /// player's capacity for it.
                /// </summary>
                public void UpdateStorageWidgets()
                {
                    this.goodsStorageDeltaWidget.UpdateState(
                        InventoryManager.GetStorageInventoryCount("goods"),
                        PlayerModel.Instance.GoodsStorageCapacity
                    );

                    this.buildingMaterialsDeltaWidget.UpdateState(
                        InventoryManager.GetStorageInventoryCount("build-mat"),
                        PlayerModel.Instance.BuildingMaterialsStorageCapacity
                    );
                }

                /// <summary>
                /// Shows the goods widget, optionally with its full-storage warning animation, on
                /// behalf of callers that only know the base type.
                /// </summary>
                public override void ShowGoodsStorageIcon(bool showWarningFullAnim = false)
                {
                    this.goodsStorageDeltaWidget.Show(showWarningFullAnim);
                }

                public override void ShowBuildingMaterialsStorageIcon(bool showWarningFullAnim = false)
                {
                    this.buildingMaterialsDeltaWidget.Show(showWarningFullAnim);
                }

                /// <summary>
                /// Any total of zero or less selects the Normal state. For example, a total of 3
                /// selects NewItems and sets the label to "3". The label is written even in the
                /// Normal state.
                /// </summary>
                public override void UpdatePlaceableShopBadge()
                {
                    int result = ShopManager.GetBadgingContributionTotal();

                    this.shopButtonUIStateController.ChangeState(result <= 0 ? WorldUI.STATE_SHOP_BUTTON_NORMAL : WorldUI.STATE_SHOP_BUTTON_NEWITEMS);
                    this.shopButtonBadgeLabel.text = result.ToString();
                }

                /// <summary>
                /// Hides the clan and competition hubs before sending the visit event. The event
                /// carries the world name "default", the user id and the optional extra data, which
                /// may be null.
                /// </summary>
                private void OnVisitPlayer(string userId, IDictionary<string, object> extraData = null)
                {
                    this.HideclanVH();
                    this.HideCompetitionHub();

                    this.DispatchEvent(
                        ON_VISIT_WORLD_EVENT,
                        new PropertyContainer(
                            "worldName", "default",
                            "userId", userId,
                            "extraData", extraData
                        )
                    );
                }

                /// <summary>
                /// The rewarded-video screen is used only when no context is an offerwall and at
                /// least one is a rewarded video. For example, {RewardedVideo} picks that screen,
                /// while {RewardedVideo, Offerwall} or an empty collection picks the ad options
                /// menu with every context. A null collection makes the LINQ calls throw.
                /// </summary>
                private void DisplayAdOffersUI(ICollection<AdContext> availableContexts, Action onComplete)
                {
                    ICollection<AdContext> availableOffers = availableContexts;
                    if (availableOffers.All(context => context.Type != AdType.Offerwall) &&
                        availableOffers.Any(context => context.Type == AdType.RewardedVideo))
                    {
                        this.LoadAndShow<RewardedVideoUI>(
                            "RewardedVideo", 
                            (RewardedVideoUI menu, Action unloadAndDestroy) =>
                            {
                                // Uses the placement id of the first rewarded-video context.
                                // Closing the menu first unloads and destroys it, then calls the
                                // caller's onComplete.
                                menu.Init(
                                    () =>
                                    {
                                        unloadAndDestroy();
                                        if (onComplete != null) onComplete();
                                    },
                                    availableContexts.First(context => context.Type == AdType.RewardedVideo).PlacementId);
                            },
                            success =>
                            {
                                // When the load fails, onComplete is still called, so a caller
                                // waiting on it is not left hanging. On success it runs only when
                                // the menu closes.
                                if (!success && onComplete != null) onComplete();
                            });
                    }
                    else
                    {
                        this.LoadAndShow<AdOptionsMenu>(
                            "AdOptions", 
                            (AdOptionsMenu menu, Action unloadAndDestroy) =>
                            {
                                menu.Init(
                                    () =>
                                    {
                                        unloadAndDestroy();
                                        if (onComplete != null) onComplete();
                                    }, 
                                    availableContexts);
                            },
                            success =>
                            {
                                if (!success && onComplete != null) onComplete();
                            });
                    }
                }

                public PlaceableShop PlaceableShop
                {
                    get { return this.placeableShop; }
                }

                public EditPlaceableMenu EditPlaceableMenu
                {
                    get { return this.editPlaceableMenu; }
                }

                public InstantCompleteTimerWidget InstantCompleteTimerWidget
                {
                    get { return this.instantCompleteTimerWidget; }
                }

                public TimedOrdersWorldMenu TimedOrdersBuildingmenu
                {
                    get { return this.timedOrdersWorldMenu; }
                }

                /// <summary>
                /// Returns the shared WorldViewerUI instance cast to this type. The result is null
                /// when that instance is not a WorldUI.
                /// </summary>
                public static WorldUI Instance
                {
                    get { return WorldViewerUI.instance as WorldUI; }
                }

                public StorageBuildingMenu StorageBuildingMenu
                {
                    get { return this.storageBuildingMenu; }
                }

                public BuildingSwipeMenu BuildingSwipeMenu
                {
                    get { return this.buildingSwipeMenu; }
                }

                public StorageDeltaWidget GoodsStorageDeltaWidget
                {
                    get { return this.goodsStorageDeltaWidget; }
                }

                public StorageDeltaWidget BuildingMaterialsStorageWidget
                {
                    get { return this.buildingMaterialsDeltaWidget; }
                }

                public QuestLogView QuestLogView
                {
                    get { return this.questLogView; }
                }

                public ProductionBuildingMenu ProductionBuildingMenu
                {
                    get { return this.productionBuildingMenu; }
                }

                public AnimalProductionBuildingMenu AnimalProductionBuildingMenu
                {
                    get { return this.animalProductionBuildingMenu; }
                }

                public KittenDescriptionMenu KittenDescriptionMenu
                {
                    get { return this.kittenDescriptionMenu; }
                }

                public FarmBuildingRushHarvestMenu RushHarvestMenu
                {
                    get { return this.rushHarvestMenu; }
                }

                public HarvestableTreeBuildingMenu HarvestableTreeBuildingMenu
                {
                    get { return this.harvestableTreeBuildingMenu; }
                }

                /// <summary>
                /// Setting the value stores it, then runs ShowHud or HideHud with default
                /// arguments. Turning it on therefore shows the level bar, currencies, quest log
                /// and, unless latched off, the buttons.
                /// </summary>
                public bool HudEnabled
                {
                    get { return this.hudEnabled; }
                    set
                    {
                        this.hudEnabled = value;
                        if (this.hudEnabled)
                        {
                            this.ShowHud();
                        }
                        else
                        {
                            this.HideHud();
                        }
                    }
                }

                /// <summary>
                /// The getter reports the shop region's IsActive. The setter shows or hides only
                /// that region, passing false as the others do. It ignores hudEnabled and the
                /// buttonsEnabled latch.
                /// </summary>
                public bool PlaceableShopButtonEnabled 
                { 
                    get { return shopRegion.IsActive; } 
                    set 
                    {
                        if (value)
                        {
                            shopRegion.Show(false);
                        }
                        else
                        {
                            shopRegion.Hide(false);
                        }
                    }
                }

                public BasicHudRegion LevelProgressRegion
                {
                    get { return levelProgressRegion; }
                }

                public BasicHudRegion CurrencyStorageRegion
                {
                    get { return currencyStorageRegion; }
                }

                public BasicHudRegion SettingsRegion
                {
                    get { return settingsRegion; }
                }

                public BasicHudRegion ShopRegion
                {
                    get { return shopRegion; }
                }

                public SocialHudRegion SocialRegion
                {
                    get { return socialRegion; }
                }

                public BasicHudRegion AddHCRegion
                {
                    get { return addHCRegion; }
                }

                public HudRegion AdsRegion
                {
                    get { return adsRegion; }
                }

                public SalesHudRegion SalesHudRegion
                {
                    get { return salesHudRegion; }
                }

                /// <summary>
                /// These overrides expose the HUD widgets as doober targets for shared world code:
                /// XP, premium and soft currency, both storages and the shop button.
                /// </summary>
                public override IDooberReceiver XpDooberReceiver
                {
                    get { return this.levelProgressWidget; }
                }

                public override IDooberReceiver PremiumCurrencyDooberReceiver
                {
                    get { return this.hardCurrencyWidget; }
                }

                public override IDooberReceiver SoftCurrencyDooberReceiver
                {
                    get { return this.softCurrencyWidget; }
                }

                public override IDooberReceiver GoodsStorageDooberReceiver
                {
                    get { return this.goodsStorageDeltaWidget; }
                }

                public override IDooberReceiver BuildingMaterialsStorageDooberReceiver
                {
                    get { return this.buildingMaterialsDeltaWidget; }
                }

                public override IDooberReceiver HudShopButtonDooberReceiver
                {
                    get { return this.hudShopButtonDooberReceiver; }
                }

                /// <summary>
                /// Returns the UIPanel on this GameObject itself. The foreground panel that holds
                /// the currencies is a separate inspector reference.
                /// </summary>
                public override UIPanel BackgroundPanel
                {
                    get { return this.GetComponent<UIPanel>(); }
                }

                public override UIPanel ForegroundPanel
                {
                    get { return this.foregroundPanel; }
                }

                public override UIPanel VeilPanel
                {
                    // Searches the children for "Veil" on every access. The result is not cached.
                    get { return this.transform.FindChildComponent<UIPanel>("Veil"); }
                }

                /// <summary>
                /// Loads and instantiates the popup on first access and keeps it until Dispose. No
                /// Init is called here. Returns null if the load fails, and the next access tries
                /// the load again.
                /// </summary>
                public StarterPackPopup StarterPackPopup
                {
                    get 
                    {
                        if (this.starterPackPopup == null && TryLoadMenu("StarterPack"))
                        {
                            this.starterPackPopup = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("StarterPack").GetComponent<StarterPackPopup>();
                            this.starterPackPopup.transform.SetParent(transform, false);
                        }

                        return this.starterPackPopup; 
                    }
                }
            }
        }
    }
}
