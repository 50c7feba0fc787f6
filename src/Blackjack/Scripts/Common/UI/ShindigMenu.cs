/*
 * Base menu for shindig screens that pairs a tab container with one UI controller per tab and
 * lazily creates content views. Subclasses fill contentTypeToAssetIdMap and uiControllers in the
 * two abstract methods that Init calls before initializing each controller. Show subscribes to the
 * global tab-clicked event and opens the tabs at the saved or default tab. Each click either lets
 * the current controller handle it or switches controllers, and the selected tab is saved in
 * Properties for the next Show. Content views are instantiated from assets on first request,
 * cached by type and toggled by SetActiveContent, and UnloadAssets releases what LoadAsset loaded.
 */
using Core;
using Core.AssetManager;
using Kitty.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Shindigs.Common.UI
{
    public abstract class ShindigMenu : BaseMenu, IEventHandler
    {
        [SerializeField]
        protected Transform contentTarget;

        [SerializeField]
        protected ShindigMenuTabContainer tabContainer;

        public const string DEFAULT_TAB_ID = "default-tab";

        public const string DEF_ID = "def";

        public const string MODEL_ID = "model";

        public const string DATE_RANGE_ID = "date-range";

        /// <summary>
        /// Filled by subclasses and maps a content view type to the asset id used to instantiate
        /// it.
        /// </summary>
        protected Dictionary<Type, string> contentTypeToAssetIdMap;

        /// <summary>
        /// Holds at most one instantiated view per type and is filled by GetContentVH.
        /// </summary>
        private Dictionary<Type, ShindigMenuContentVH> contentTypeToVHMap = new Dictionary<Type, ShindigMenuContentVH>();

        /// <summary>
        /// The controller of the shown tab and the only one that receives Update and tab-click
        /// handling.
        /// </summary>
        protected IShindigMenuUC currentUIController;

        protected IShindigMenuUC[] uiControllers;

        /// <summary>
        /// Load ids recorded by LoadAsset, kept so UnloadAssets can release each one.
        /// </summary>
        private List<int> assetLoadIds = new List<int>();

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShindigMenu>();

        /// <summary>
        /// Used when Properties holds no saved "default-tab" value.
        /// </summary>
        public virtual int DefaultTab
        {
            get
            {
                return 0;
            }
        }

        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);
            // The maps and controller array must exist before the loop below. uiControllers must
            // be non-null after InitShindigMenuUCList, while null entries are skipped.
            this.InitContentVHTypeToAssetIdMap();
            this.InitShindigMenuUCList();
            IShindigMenuUC[] array = this.uiControllers;
            for (int i = 0; i < array.Length; i++)
            {
                IShindigMenuUC shindigMenuUC = array[i];
                if (shindigMenuUC != null)
                {
                    shindigMenuUC.Init(this);
                }
            }
        }

        public abstract void InitContentVHTypeToAssetIdMap();

        public abstract void InitShindigMenuUCList();

        /// <summary>
        /// Controllers are disposed before the base menu.
        /// </summary>
        public override void Dispose()
        {
            IShindigMenuUC[] array = this.uiControllers;
            for (int i = 0; i < array.Length; i++)
            {
                IShindigMenuUC shindigMenuUC = array[i];
                if (shindigMenuUC != null)
                {
                    shindigMenuUC.Dispose();
                }
            }
            base.Dispose();
        }

        public override void Show()
        {
            base.Show();
            // Tab clicks are handled only between Show and Hide, which unsubscribes.
            GlobalEventDispatcher.Subscribe("SHINDIG_MENU_TAB_CLICKED_EVENT", this, true);
            if (this.tabContainer != null)
            {
                // The saved tab from Properties is cast to int. Without one, DefaultTab is used.
                this.tabContainer.Init("SHINDIG_MENU_TAB_CLICKED_EVENT", Core.GSUtils.Opt<int>(base.Properties, "default-tab", (object x) => (int)x, this.DefaultTab));
            }
        }

        public override void Hide(bool immediate = false)
        {
            // Every controller is hidden and the tab container is disposed, but
            // currentUIController keeps its reference.
            base.Hide(immediate);
            GlobalEventDispatcher.Unsubscribe("SHINDIG_MENU_TAB_CLICKED_EVENT", this);
            if (this.tabContainer != null)
            {
                this.tabContainer.Dispose();
            }
            IShindigMenuUC[] array = this.uiControllers;
            for (int i = 0; i < array.Length; i++)
            {
                IShindigMenuUC shindigMenuUC = array[i];
                if (shindigMenuUC != null)
                {
                    shindigMenuUC.Hide();
                }
            }
        }

        public virtual void Update()
        {
            // Per-frame updates go only to the active controller.
            if (this.currentUIController != null)
            {
                this.currentUIController.Update();
            }
        }

        private void UpdateUIController()
        {
            // A tab index outside uiControllers logs and leaves the current controller shown.
            if (this.tabContainer == null || this.tabContainer.CurrentTab < 0 || this.tabContainer.CurrentTab >= this.uiControllers.Length)
            {
                ShindigMenu.logger.Error("No UIController for Tab {0}", new object[]
                {
                    this.tabContainer.CurrentTab
                });
                return;
            }
            IShindigMenuUC shindigMenuUC = this.uiControllers[this.tabContainer.CurrentTab];
            // The old controller is hidden before switching. A null array entry leaves no
            // controller current.
            if (this.currentUIController != null)
            {
                this.currentUIController.Hide();
            }
            this.currentUIController = shindigMenuUC;
            if (this.currentUIController == null)
            {
                ShindigMenu.logger.Error("No UIController for Tab {0}", new object[]
                {
                    this.tabContainer.CurrentTab
                });
                return;
            }
            this.currentUIController.Show();
        }

        /// <summary>
        /// Walks every cached view. The target view transitions in, or is activated directly. Other
        /// active views transition out and are deactivated when the transition completes. Passing
        /// null, or a view not in the cache, hides them all.
        /// </summary>
        public void SetActiveContent(ShindigMenuContentVH targetContent)
        {
            using (Dictionary<Type, ShindigMenuContentVH>.Enumerator enumerator = this.contentTypeToVHMap.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Declared inside the loop so each TransitionOut callback deactivates its own
                    // view.
                    KeyValuePair<Type, ShindigMenuContentVH> kvp = enumerator.Current;
                    if (kvp.Value != null)
                    {
                        if (targetContent == kvp.Value)
                        {
                            if (kvp.Value.MenuTransition != null)
                            {
                                kvp.Value.MenuTransition.TransitionIn(null);
                            }
                            else
                            {
                                kvp.Value.gameObject.SetActive(true);
                            }
                        }
                        else if (kvp.Value.gameObject.activeSelf)
                        {
                            if (kvp.Value.MenuTransition != null)
                            {
                                kvp.Value.MenuTransition.TransitionOut(delegate
                                {
                                    kvp.Value.gameObject.SetActive(false);
                                });
                            }
                            else
                            {
                                kvp.Value.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType != null)
            {
                if (!(eventType == "SHINDIG_MENU_TAB_CLICKED_EVENT"))
                {
                    return;
                }
                if (this.tabContainer != null)
                {
                    int currentTab = this.tabContainer.CurrentTab;
                    int num = -1;
                    // The current controller may claim the click and return a tab in num, and the
                    // container is moved there if it differs. For example, clicking tab 2 with a
                    // returned num of 0 moves the selection back to 0 and keeps the same
                    // controller. Otherwise controllers are switched.
                    if (this.currentUIController != null && this.currentUIController.HandlesTabClick(currentTab, ref num))
                    {
                        if (this.tabContainer.CurrentTab != num)
                        {
                            this.tabContainer.SelectTab(num, false);
                        }
                    }
                    else
                    {
                        this.UpdateUIController();
                    }
                    // The selected tab is stored so the next Show reopens it.
                    base.Properties.AddOrUpdate("default-tab", this.tabContainer.CurrentTab);
                }
            }
        }

        protected void UnloadAssets()
        {
            // Every recorded load is released before the list is cleared.
            for (int i = 0; i < this.assetLoadIds.Count; i++)
            {
                AssetManager.Instance.UnloadAssets(this.assetLoadIds[i]);
            }
            this.assetLoadIds.Clear();
        }

        protected void LoadAsset(string assetId)
        {
            // Loads synchronously and records the load id for UnloadAssets.
            int loadId = AssetManager.Instance.LoadAssetSync(assetId).AssetLoadProxy.LoadId;
            this.assetLoadIds.Add(loadId);
        }

        public T GetContentVH<T>() where T : ShindigMenuContentVH
        {
            ShindigMenuContentVH shindigMenuContentVH;
            // A cached view is returned directly. Failures below log, return null and cache
            // nothing, so the next call tries again.
            if (!this.contentTypeToVHMap.TryGetValue(typeof(T), out shindigMenuContentVH))
            {
                if (this.contentTypeToAssetIdMap == null)
                {
                    ShindigMenu.logger.Error("Could not find an asset id for ContentVH with type '{0}'!", new object[]
                    {
                        typeof(T)
                    });
                    return (T)((object)null);
                }
                string text;
                if (this.contentTypeToAssetIdMap.TryGetValue(typeof(T), out text))
                {
                    // The load id is recorded even if instantiation or the component lookup then
                    // fails.
                    this.LoadAsset(text);
                    GameObject gameObject;
                    if (AssetManager.Instance.TryInstantiate<GameObject>(text, out gameObject))
                    {
                        T component = gameObject.GetComponent<T>();
                        if (component != null)
                        {
                            // Passing false to SetParent keeps the view's local transform values
                            // under contentTarget. The view starts inactive until SetActiveContent
                            // shows it.
                            component.transform.SetParent(this.contentTarget, false);
                            component.gameObject.SetActive(false);
                            this.contentTypeToVHMap.Add(typeof(T), component);
                            return component;
                        }
                        ShindigMenu.logger.Error("Could not find component of type type '{0}'!", new object[]
                        {
                            typeof(T)
                        });
                        return (T)((object)null);
                    }
                    else
                    {
                        ShindigMenu.logger.Error("Could not instantiate an asset with id '{0}' for ContentVH with type '{1}'!", new object[]
                        {
                            text,
                            typeof(T)
                        });
                    }
                }
                else
                {
                    ShindigMenu.logger.Error("Could not find an asset id for ContentVH with type '{0}'!", new object[]
                    {
                        typeof(T)
                    });
                }
                return (T)((object)null);
            }
            return shindigMenuContentVH as T;
        }
    }
}
