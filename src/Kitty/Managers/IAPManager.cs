/*
 * Each bundle is granted only after the store reports it paid. The manager needs
 * InitializePlatformStore to have succeeded before TryPurchase can go ahead, since the store
 * controller only arrives in OnInitialized. Only one purchase can be in flight: TryPurchase
 * records the bundle and its two callbacks, and whichever store callback comes back
 * (ProcessPurchase or OnPurchaseFailed) takes them and clears them. The bundle definitions are
 * read from config the first time they are used and kept until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs;
using gs.data;
using gs.log;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Tracking;
using UnityEngine.Purchasing;

namespace Kitty.Managers
{
    /// <summary>
    /// In-app purchases: the bundles of config "iap" (IAPDef) sold through the platform store (Unity IAP).
    /// InitializePlatformStore opens the store with the active bundles as products (by bundle id) and answers the
    /// listeners of InitializationSuccessEvent / InitializationFailureEvent waiting at that time, once; an open store
    /// answers at once. TryPurchase asks the store to buy a bundle; only when the store reports it paid
    /// (ProcessPurchase) is the bundle granted: its premium currency and bonus items, counted in the ActionTracker
    /// ("bundlespurchased.&lt;id&gt;") and announced as IAP_SUCCEEDED; otherwise the failure callback gets the store's reason.
    /// </summary>
    public class IAPManager : IStoreListener
    {
        public const string IAP_SUCCEEDED_EVENT = "IAP_SUCCEEDED";

        private const string CATEGORY_ALL = IAPDef.CATEGORY_ALL;
        private const string CATEGORY_POPULAR = IAPDef.CATEGORY_POPULAR;

        private static readonly Logger logger = LoggerFactory.GetLogger<IAPManager>();

        private static IAPManager instance;

        /// <summary>
        /// Null until the Defs property first runs.
        /// </summary>
        private List<IAPDef> defs;
        /// <summary>
        /// Null until OnInitialized; TryPurchase refuses every purchase while it is null.
        /// </summary>
        private IStoreController controller;
        /// <summary>
        /// True between UnityPurchasing.Initialize and its answer, so a second
        /// InitializePlatformStore call does not open the store twice.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// These three are set together in TryPurchase and cleared together by ClearPending.
        /// </summary>
        private IAPDef pendingDef;
        private Action<IAPDef, Dictionary<string, IDeltaContext>> pendingSuccess;
        private Action<string, PurchaseFailureReason> pendingFailure;

        public event Action InitializationSuccessEvent;

        public event Action<InitializationFailureReason> InitializationFailureEvent;

        public static IAPManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IAPManager();
                }
                return instance;
            }
        }

        /// <summary>Forgets the store and the definitions (a new game state).</summary>
        public static void Dispose()
        {
            // The next Instance is a new manager with no controller and no definitions, so the
            // store must be initialized again before purchases work.
            instance = null;
        }

        private List<IAPDef> Defs
        {
            get
            {
                if (defs == null)
                {
                    defs = new List<IAPDef>();
                    IDictionary<string, object> config = Data.Opt<IDictionary<string, object>>(GS.Api.Config, IAPDef.CONFIG_PATH, null);
                    // A missing "iap" section yields an empty list rather than an error.
                    foreach (string id in config == null ? Enumerable.Empty<string>() : config.Keys)
                    {
                        try
                        {
                            // A definition whose constructor throws ArgumentException is logged
                            // and left out; other exceptions propagate.
                            defs.Add(new IAPDef(id));
                        }
                        catch (ArgumentException e)
                        {
                            logger.Error("Invalid iap {0}: {1}", id, e.Message);
                        }
                    }
                }
                return defs;
            }
        }

        public void InitializePlatformStore()
        {
            if (controller != null)
            {
                // The store is already open, so waiting listeners are answered at once; the reason
                // argument only matters on failure.
                AnswerInitialization(true, InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            if (initializing)
            {
                // Listeners that subscribe now are answered by the initialization already in
                // flight.
                return;
            }
            initializing = true;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Only active bundles are registered with the store as products.
            foreach (IAPDef def in Defs.Where(def => def.Active))
            {
                builder.AddProduct(def.BundleId, def.ProductType);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public IAPDef GetIAPDefByBundleId(string bundleId)
        {
            return Defs.FirstOrDefault(def => def.BundleId == bundleId);
        }

        /// <summary>The bundles on sale in the shop, by tab ("all", "popular"), in each tab's display order.</summary>
        public Dictionary<string, List<IAPDef>> GetActiveShopDefinitions()
        {
            // A bundle can appear in both tabs when both of its flags are set.
            List<IAPDef> onSale = Defs.Where(def => def.Valid && def.ActiveInShop).ToList();
            List<IAPDef> all = onSale.Where(def => def.ShowInAllTab).ToList();
            List<IAPDef> popular = onSale.Where(def => def.ShowInPopularTab).ToList();
            all.Sort(IAPDef.SortOnAll);
            popular.Sort(IAPDef.SortOnPopular);
            return new Dictionary<string, List<IAPDef>> { { CATEGORY_ALL, all }, { CATEGORY_POPULAR, popular } };
        }

        public void TryPurchase(IAPDef def, Action<IAPDef, Dictionary<string, IDeltaContext>> onSuccess, Action<string, PurchaseFailureReason> onFailure)
        {
            PurchaseFailureReason reason;
            // Checks run in order. For example, with the store open but a purchase pending, the
            // result is ExistingPurchasePending even if this product is missing.
            if (controller == null)
            {
                reason = PurchaseFailureReason.PurchasingUnavailable;
            }
            else if (pendingDef != null)
            {
                reason = PurchaseFailureReason.ExistingPurchasePending;
            }
            else if (def.Product == null || !def.Valid)
            {
                reason = PurchaseFailureReason.ProductUnavailable;
            }
            else
            {
                // The callbacks are stored before InitiatePurchase because the store answers
                // through ProcessPurchase or OnPurchaseFailed, not through a return value.
                pendingDef = def;
                pendingSuccess = onSuccess;
                pendingFailure = onFailure;
                controller.InitiatePurchase(def.Product);
                return;
            }
            // Refusals are reported synchronously. def.Id is read here, so def must not be null.
            logger.Info("Purchase of {0} refused: {1}", def.Id, reason);
            if (onFailure != null)
            {
                onFailure(def.Id, reason);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            initializing = false;
            foreach (IAPDef def in Defs)
            {
                // Products are looked up for every definition, not only the active ones that were
                // registered.
                def.Product = controller.products.WithID(def.BundleId);
            }
            AnswerInitialization(true, InitializationFailureReason.PurchasingUnavailable);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            initializing = false;
            logger.Warn("The platform store did not open: {0}", error);
            AnswerInitialization(false, error);
        }

        /// <summary>The store reports a bundle paid: it is granted.</summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string bundleId = e.purchasedProduct.definition.id;
            // A paid product that is not the pending one is still granted by looking up its bundle
            // id, but no success callback runs for it.
            IAPDef def = pendingDef != null && pendingDef.BundleId == bundleId ? pendingDef : GetIAPDefByBundleId(bundleId);
            Action<IAPDef, Dictionary<string, IDeltaContext>> onSuccess = def == pendingDef ? pendingSuccess : null;
            // Pending state is cleared before granting, so the success callback can start another
            // purchase.
            if (def == pendingDef)
            {
                ClearPending();
            }
            if (def == null)
            {
                logger.Error("Paid product {0} matches no iap", bundleId);
                // Complete is returned even for an unknown product, so the store treats it as
                // finished.
                return PurchaseProcessingResult.Complete;
            }

            Dictionary<string, IDeltaContext> deltaContexts = Grant(def);
            ActionTracker.Track(def.ActionTrackerKey);
            GS.Api.Update();
            GlobalEventDispatcher.DispatchEvent(IAP_SUCCEEDED_EVENT, def);
            if (onSuccess != null)
            {
                onSuccess(def, deltaContexts);
            }
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            // Both values are taken before ClearPending nulls them.
            IAPDef def = pendingDef;
            Action<string, PurchaseFailureReason> onFailure = pendingFailure;
            ClearPending();
            logger.Info("Purchase of {0} failed: {1}", product == null ? "(none)" : product.definition.id, reason);
            if (onFailure != null)
            {
                // With no pending purchase, def is null and the failure callback receives a null
                // id.
                onFailure(def == null ? null : def.Id, reason);
            }
        }

        private Dictionary<string, IDeltaContext> Grant(IAPDef def)
        {
            Dictionary<string, IDeltaContext> deltaContexts = new Dictionary<string, IDeltaContext>();
            // The premium delta is keyed by CurrencyType.PREMIUM and bonus items by their item id.
            // Items whose add returns null get no entry.
            if (def.PremiumCurrencyValue > 0)
            {
                deltaContexts[CurrencyType.PREMIUM] = PlayerModel.Instance.CurrencyAdd(CurrencyType.PREMIUM, def.PremiumCurrencyValue, CurrencyType.SOFT, false,
                    new EarnCurrencyTracking(def.Id, 1, CurrencyType.AnalyticsConsts[CurrencyType.PREMIUM], def.PremiumCurrencyValue,
                        AnalyticsConsts.Categories.IAP, AnalyticsConsts.Actions.PURCHASE));
            }
            if (def.HasBonusItems)
            {
                foreach (KeyValuePair<string, int> item in def.BonusItems)
                {
                    IDeltaContext context = InventoryManager.AddLootInventoryItem(item.Key, item.Value, AnalyticsConsts.Categories.IAP, AnalyticsConsts.Actions.PURCHASE, def.Id);
                    if (context != null)
                    {
                        deltaContexts[item.Key] = context;
                    }
                }
            }
            return deltaContexts;
        }

        private void AnswerInitialization(bool success, InitializationFailureReason reason)
        {
            // Both events are copied and emptied before any handler runs, so each listener is
            // answered once. A handler that subscribes again waits for the next answer.
            Action onSuccess = InitializationSuccessEvent;
            Action<InitializationFailureReason> onFailure = InitializationFailureEvent;
            InitializationSuccessEvent = null;
            InitializationFailureEvent = null;
            // Only one side is called; the listeners of the other side are dropped without being
            // answered.
            if (success && onSuccess != null)
            {
                onSuccess();
            }
            else if (!success && onFailure != null)
            {
                onFailure(reason);
            }
        }

        private void ClearPending()
        {
            pendingDef = null;
            pendingSuccess = null;
            pendingFailure = null;
        }
    }
}
