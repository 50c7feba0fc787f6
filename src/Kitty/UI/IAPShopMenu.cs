/*
 * Runs the in-app purchase shop, which has a popular tab and an all tab. The static Show replaces
 * any open shop, loads and parents a new one, calls Init and shows a loading indicator; once
 * shown, the shop subscribes to the IAPManager initialization events and starts store
 * initialization. On success it builds both grids from the active shop definitions and picks the
 * tab state; on failure it opens a confirmation dialog whose close hides the shop. Clicking an
 * entry starts a purchase behind a loading panel, then shows the outcome dialog and, on success,
 * rebuilds the grids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.AssetManager;
using Core;
using Kitty.GameStates;
using Kitty.UI.State;
using Kitty.Managers;
using Kitty.DataModel;
using UnityEngine.Purchasing;

namespace Kitty.UI
{
    public class IAPShopMenu : BaseMenu
    {
        public const string ASSET_ID = "IAPShopMenu";
        /// <summary>
        /// State names for the state controller; only TABBED_POPULAR maps to the popular category,
        /// and both other states map to all.
        /// </summary>
        private const string TABBED_ALL = "tabbed_all";
        private const string TABBED_POPULAR = "tabbed_popular";
        private const string UNTABBED_ALL = "untabbed_all";
        private static IAPShopMenu currentInstance;
        private static AssetLoadProxy assetLoadProxy;

        /// <summary>
        /// Caps the number of popular entries; the all grid has no cap.
        /// </summary>
        [SerializeField]
        private int maximumPopularEntries = 3;
        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private IAPShopEntry shopEntryTemplate;
        [SerializeField]
        private UIGrid allGrid;
        [SerializeField]
        private UIScrollView allScrollView;
        [SerializeField]
        private UIGrid popularGrid;
        [SerializeField]
        private GameObject loadingUI;
        [SerializeField]
        private float staggeredEntryDelay = 0.13f;

        private float initialScrollX;
        /// <summary>
        /// Both maps are keyed by category, "all" or "popular": gridMap gives the parent grid, and
        /// entryMap gives the live entries built into it.
        /// </summary>
        private Dictionary<string, UIGrid> gridMap = new Dictionary<string, UIGrid>();
        private Dictionary<string, List<IAPShopEntry>> entryMap = new Dictionary<string, List<IAPShopEntry>>();
        private string currentState;
        private IDisposable loadingPanelHandle;

        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            loadingUI.SetActive(false);
            // The template stays inactive under the menu and serves only as the source that
            // CreateEntry clones.
            shopEntryTemplate.transform.SetParent(transform, false);
            shopEntryTemplate.gameObject.SetActive(false);

            // The guarded adds keep Init from throwing on a duplicate key if it runs twice on the
            // same instance.
            if (!gridMap.ContainsKey("all"))
            {
                gridMap.Add("all", allGrid);
            }
            if (!gridMap.ContainsKey("popular"))
            {
                gridMap.Add("popular", popularGrid);
            }
            // Starts untabbed with no entries; the real tab state is chosen once the store reports
            // initialization.
            ChangeState(UNTABBED_ALL, false);
        }

        public override void Show()
        {
            base.Show();
            loadingUI.SetActive(true);
        }

        public override void OnMenuShown()
        {
            base.OnMenuShown();
            AddIAPInitializationListeners();
            IAPManager.Instance.InitializePlatformStore();
        }



        /// <summary>
        /// Called by IAPManager.InitializationSuccessEvent
        /// </summary>
        private void OnIAPInitializationSuccessful()
        {
            RemoveIAPInitializationListeners();
            UpdateView(true, TABBED_POPULAR);
            loadingUI.SetActive(false);
        }

        private void UpdateView(bool animate, string defaultState = "tabbed_popular")
        {
            // Unity's overloaded null check catches a menu that was already destroyed when a store
            // callback arrives late.
            if (this == null || gameObject == null)
            {
                return;
            }

            Dictionary<string, List<IAPDef>> iapDefs = IAPManager.Instance.GetActiveShopDefinitions();
            // The definitions must hold "popular" and "all" keys. With an empty popular list the
            // tabs are dropped for the untabbed all view; otherwise the requested tab is shown.
            if (iapDefs["popular"] == null || iapDefs["popular"].Count == 0)
            {
                ChangeState(UNTABBED_ALL, false);
            }
            else
            {
                ChangeState(defaultState, false);
            }
            // The scroll view's x is stored before the grids are rebuilt so
            // UpdateAllOffersScrollView can restore it after its reset.
            initialScrollX = allScrollView.transform.position.x;
            InitGrid(iapDefs, "popular", maximumPopularEntries);
            InitGrid(iapDefs, "all");
            UpdateAllOffersScrollView();
            if (animate)
            {
                // Reapplying the current state with animation fades in the freshly created entries
                // of the active tab.
                ChangeState(currentState, true);
            }
        }

        /// <summary>
        /// Hides every entry of the other category and, when animating, shows the current ones
        /// staggered by staggeredEntryDelay times their index, so at 0.13 the third entry starts at
        /// 0.26 seconds. Without animation the current entries are left as they are.
        /// </summary>
        private void ChangeState(string state, bool animate)
        {
            stateController.ChangeState(state);
            this.currentState = state;
            string category = GetCategoryFromState(state);
            string oppositeCategory = GetOppositeCategory(category);
            List<IAPShopEntry> otherEntries;
            // Hide the entries in the opposite category
            if (entryMap.TryGetValue(oppositeCategory, out otherEntries))
            {
                foreach (IAPShopEntry entry in entryMap[oppositeCategory])
                {
                    entry.Hide();
                }
            }
            List<IAPShopEntry> currentEntries;
            // Animate in the entries of the current category
            if (animate && entryMap.TryGetValue(category, out currentEntries))
            {
                for (int i = 0; i < currentEntries.Count; i++)
                {
                    currentEntries[i].Show(animate, staggeredEntryDelay * i);
                }
            }
        }

        private string GetCategoryFromState(string state)
        {
            if (state == TABBED_POPULAR)
            {
                return "popular";
            }
            return "all";
        }

        private string GetOppositeCategory(string category)
        {
            return category == "all" ? "popular" : "all";
        }

        /// <summary>
        /// Called by IAPManager.InitializationFailureEvent
        /// </summary>
        private void OnIAPInitializationFailed(InitializationFailureReason failureReason)
        {
            // Listeners are removed first so a later store event cannot reach this menu again.
            RemoveIAPInitializationListeners();
            IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(failureReason), () =>
            {
                // The shop may already be destroyed when the dialog closes; the Unity null check
                // skips hiding in that case.
                if (this != null)
                {
                    Hide(false);
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing here as well covers a shop that is destroyed while it is still waiting
            // for the store.
            RemoveIAPInitializationListeners();
            DestroyEntries("all");
            DestroyEntries("popular");
            if (loadingPanelHandle != null)
            {
                loadingPanelHandle.Dispose();
                loadingPanelHandle = null;
            }
        }

        /// <summary>
        /// Rebuilds one category's grid. A negative maximum means all definitions; otherwise the
        /// count is clamped, so 5 popular definitions with a maximum of 3 give 3 entries.
        /// </summary>
        private void InitGrid(Dictionary<string, List<IAPDef>> iapDefs, string category, int maximumEntries = -1)
        {
            DestroyEntries(category);
            if (maximumEntries < 0)
            {
                maximumEntries = iapDefs[category].Count;
            }
            else
            {
                maximumEntries = Mathf.Min(iapDefs[category].Count, maximumEntries);
            }
            for (int i = 0; i < maximumEntries; i++)
            {
                CreateEntry(iapDefs[category][i], category);
            }
            // Flags the grid to lay out its new children.
            gridMap[category].repositionNow = true;
        }

        private void CreateEntry(IAPDef def, string category)
        {
            IAPShopEntry entry = ObjectManager.Instantiate(shopEntryTemplate.gameObject).GetComponent<IAPShopEntry>();
            // Each entry reports clicks back to OnPuchaseEntryClicked with its own IAPDef.
            entry.Init(def, category, OnPuchaseEntryClicked);
            entry.transform.SetParent(gridMap[category].transform, false);
            entry.gameObject.SetActive(true);
            if (!entryMap.ContainsKey(category))
            {
                entryMap.Add(category, new List<IAPShopEntry>());
            }
            entryMap[category].Add(entry);
        }

        private void OnPuchaseEntryClicked(IAPDef def)
        {
			// The loading panel handle is kept so the success or failure handler can dispose it
			// when the purchase settles.
			loadingPanelHandle = WorldViewerUI.Instance.ShowLoadingPanel();
            IAPManager.Instance.TryPurchase(def, OnTryPurchaseSuccess, OnTryPurchaseFailed);
        }

        private void OnTryPurchaseSuccess(IAPDef iapDef, Dictionary<string, IDeltaContext> deltaContexts)
        {
	        loadingPanelHandle.Dispose();

			// The success dialog gets no close callback, so the shop stays open and is rebuilt in
			// place with the tab that was showing.
			IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(iapDef, deltaContexts), null);

            UpdateView(true, currentState);
        }

        private void OnTryPurchaseFailed(string iapDefId, PurchaseFailureReason failureReason)
        {
            loadingPanelHandle.Dispose();
            // Closing the failure dialog also hides the shop.
            IAPConfirmationMenu.Show(new IAPConfirmationMenu.InitializationVO(iapDefId, failureReason), () =>
            {
                if (this != null)
                {
                    Hide(false);
                }
            });
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            // Removing handlers that are not subscribed is a no-op for C# events, so hiding before
            // or after initialization works the same way.
            RemoveIAPInitializationListeners();
        }

        private void DestroyEntries(string category)
        {
            if (!entryMap.ContainsKey(category) || entryMap[category] == null)
            {
                return;
            }
            foreach (IAPShopEntry entry in entryMap[category])
            {
                entry.Dispose();
                // Detaching first takes the entry out of the grid at once, because Destroy only
                // completes at the end of the frame.
                entry.transform.SetParent(null);
                Destroy(entry.gameObject);
            }
            entryMap[category].Clear();
        }

        public void OnClickedAllTab()
        {
            if (currentState != TABBED_ALL)
            {
                // Switching to the all tab also snaps its scroll view back to the start; switching
                // to the popular tab does not reset any scrolling.
                ChangeState(TABBED_ALL, true);
                UpdateAllOffersScrollView();
            }
        }

        private void UpdateAllOffersScrollView()
        {
            allScrollView.ResetPosition();

            // ResetPosition() teleports the scroll view to the starting position,
            // so we store the starting point and move it back afterwards.
            Vector3 pos = allScrollView.transform.position;
            pos.x = initialScrollX;
            allScrollView.transform.position = pos;
        }

        public void OnClickedPopularTab()
        {
            if (currentState != TABBED_POPULAR)
            {
                ChangeState(TABBED_POPULAR, true);
            }
        }

        private void AddIAPInitializationListeners()
        {
            IAPManager.Instance.InitializationSuccessEvent += OnIAPInitializationSuccessful;
            IAPManager.Instance.InitializationFailureEvent += OnIAPInitializationFailed;
        }

        private void RemoveIAPInitializationListeners()
        {
            IAPManager.Instance.InitializationSuccessEvent -= OnIAPInitializationSuccessful;
            IAPManager.Instance.InitializationFailureEvent -= OnIAPInitializationFailed;
        }

        public static void Show(Action onClosedCallback)
        {
            // Any open shop is torn down first, so only one shop instance exists at a time.
            DestroyCurrentInstance();

            assetLoadProxy = AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;
            currentInstance = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<IAPShopMenu>();
            currentInstance.transform.SetParent(WorldViewerUI.Instance.transform, false);
            // Closing destroys this shop and unloads its asset before the caller's callback runs.
            currentInstance.Init(() =>
            {
                DestroyCurrentInstance();
               if (onClosedCallback!=null)
               {
                    onClosedCallback();
               }
                
            });
            currentInstance.Show();
        }

        private static void DestroyCurrentInstance()
        {
            if (currentInstance != null)
            {
                currentInstance.Dispose();
                Destroy(currentInstance.gameObject);
                currentInstance = null;
            }

            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }
    }
}
