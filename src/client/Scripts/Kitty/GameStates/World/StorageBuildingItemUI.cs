/*
 * Draws one entry of the storage grid: an item icon, a quantity label and a selected or unselected
 * look. It keeps the ItemDef and quantity that the details panel reads back. Init must run before
 * Item is set, since it finds the child "ItemIcon" texture used by the Item setter. Selecting an
 * entry resumes its highlight animations from where they stopped and springs the parent scroll
 * panel so the row comes into view. HandleClick only raises Selected; listeners decide what
 * selection means.
 */
using System;
using Kitty.DataModel;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class StorageBuildingItemUI : MonoBehaviour, IDisposable
    {
        #region Consts
        /// <summary>
        /// State names passed to stateController when IsSelected changes.
        /// </summary>
        public static readonly string STORAGE_ITEM_SELECTED_STATE = "Selected";
        public static readonly string STORAGE_ITEM_UNSELECTED_STATE = "Unselected";
        #endregion

        #region Editor Params
        [Tooltip("The icon that will be updated based on the item type.")]
        [SerializeField]
        [Header("UI Variables")]
        private UITexture icon;

        [Tooltip("The label that will be filled in with the quantity of the item displayed.")]
        [SerializeField]
        private TMPro.TextMeshPro label;

        [Tooltip("The state controller for selected vs unselected.")]
        [SerializeField]
        private Kitty.UI.State.UIStateController stateController;

        [SerializeField]
        [Tooltip("Animation controllers for selected effect")]
        private UnityEngine.Animation[] selectedAnimations;

        /// <summary>
        /// Base y offset for the scroll target; each row adds cellHeight to it.
        /// </summary>
        [Tooltip("Calibration to get the scroll view to scroll the right position")]
        [SerializeField]
        private float scrollViewOffsetCalibration = -175f;

        [Tooltip("Calibration to get the scroll view to scroll the right position")]
        [SerializeField]
        private float springForce = 6f;

        /// <summary>
        /// Added to the upward scroll target so an extra row shows above the selected one.
        /// </summary>
        [Tooltip("how much past the top row to scroll to center the bottom row on screen")]
        [SerializeField]
        private float scrollViewOffsetCalibrationForBottomRow = 145f;

        [Tooltip("Widget to use to check if item is visible in scroll list")]
        [SerializeField]
        private UIPanel parentPanelForVisibilityCheck;

        [SerializeField]
        [Tooltip("Widget to use to check if item is visible in scroll list")]
        private UIGrid parentItemGrid;
        #endregion

        #region Events
        public event Action<StorageBuildingItemUI> Selected;
        #endregion

        private ItemDef itemDef;
        private long quantity;
        private bool isSelected;
        private UIAsyncTexture asyncTexture;
        /// <summary>
        /// Time of the first selected animation saved on deselect and restored to every animation
        /// state on select, so the effect continues instead of restarting.
        /// </summary>
        private float cachedAnimTime;
        /// <summary>
        /// Filled on first use from this object's UIWidget.
        /// </summary>
        private UIWidget widgetForVisibilityCheck;

        #region Properties
        public ItemDef Item
        {
            get
            {
                return itemDef;
            }
            set
            {
                // Null is rejected here, which is why the details panel's Item setter ignores null
                // values.
                if (value == null)
                {
                    throw new InvalidOperationException("Cannot display a null item");
                }
                this.itemDef = value;
                // asyncTexture is found in Init, so setting Item before Init fails.
                asyncTexture.SetTextureAssetId(value.IconAssetId);
            }
        }

        public long Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                this.quantity = value;
                this.label.text = Kitty.Utils.LocalizationUtils.Get("generic-quantity-prefix", new System.Collections.Generic.Dictionary<string, string>() { { "{VALUE}", value.ToString() } });
            }
        }

        public UIWidget WidgetForVisibilityCheck
        {
            get
            {
                if (widgetForVisibilityCheck == null)
                {
                    widgetForVisibilityCheck = GetComponent<UIWidget>();
                }
                return widgetForVisibilityCheck;
            }
        }

        /// <summary>
        /// Shows whether this object is the selected and opened <see cref="StorageBuildingItemDetailsUI"/> or not.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                isSelected = value;
                // Without a state controller, animations and state changes are skipped, but the
                // scroll logic below still runs.
                if (this.stateController != null)
                {
                    if (isSelected)
                    {
                        foreach (Animation selectedAnimation in selectedAnimations)
                        {
                            if (!selectedAnimation.isPlaying)
                            {
                                selectedAnimation.Play();
                            }

                            // Enumerating an Animation yields its AnimationStates, so every clip
                            // is moved to the cached time.
                            foreach (AnimationState state in selectedAnimation)
                            {
                                state.time = cachedAnimTime;
                            }
                        }

                        this.stateController.ChangeState(StorageBuildingItemUI.STORAGE_ITEM_SELECTED_STATE);
                    }
                    else
                    {
                        if (selectedAnimations.Length > 0)
                        {
                            Animation anim = selectedAnimations[0];
                            // Only the first animation's time is saved, read from the state of its
                            // default clip.
                            cachedAnimTime = anim[anim.clip.name].time;
                        }

                        this.stateController.ChangeState(StorageBuildingItemUI.STORAGE_ITEM_UNSELECTED_STATE);
                    }
                }

                // Scrolling happens only when selecting, and only with a visibility widget and
                // panel set.
                if (isSelected && this.WidgetForVisibilityCheck != null && this.parentPanelForVisibilityCheck != null)
                {
                    // if the details are cut off on the bottom of the screen, scroll down by default
                    if (this.WidgetForVisibilityCheck.worldCorners[1].y > this.parentPanelForVisibilityCheck.worldCorners[1].y && this.parentItemGrid.maxPerLine != 0)
                    {
                        // Integer division already floors: grid index 7 with 3 per line gives row
                        // 2, so the target y is -175 + 2 * cellHeight. The maxPerLine check
                        // prevents a division by zero.
                        int rowCount = Mathf.FloorToInt(this.parentItemGrid.GetIndex(this.WidgetForVisibilityCheck.transform) / this.parentItemGrid.maxPerLine);

                        Vector3 newOffset = new Vector3(0, scrollViewOffsetCalibration + this.parentItemGrid.cellHeight * rowCount, 0);
                        // Springs the panel toward newOffset with strength springForce.
                        SpringPanel.Begin(this.parentPanelForVisibilityCheck.gameObject, newOffset, springForce);
                    }

                    // if the item is higher than the center of the screen, scroll up
                    if (this.WidgetForVisibilityCheck.worldCorners[0].y < this.parentPanelForVisibilityCheck.worldCorners[0].y && this.parentItemGrid.maxPerLine != 0)
                    {
                        // Corner 0 is bottom-left; this branch runs when the entry's bottom edge
                        // lies below the panel's bottom edge.
                        int rowCount = Mathf.FloorToInt(this.parentItemGrid.GetIndex(this.WidgetForVisibilityCheck.transform) / this.parentItemGrid.maxPerLine);

                        // leave one extra row above for style
                        if (rowCount > 1)
                        {
                            // Only rows above 1 scroll: row 3 targets -175 + 1 * cellHeight, plus
                            // 145 from the bottom-row calibration.
                            Vector3 newOffset = new Vector3(0, scrollViewOffsetCalibration + this.parentItemGrid.cellHeight * (rowCount - 2), 0);

                            // animate up 1 extra row, so that the row can be seen "sticking out," but it doesn't look cut off
                            newOffset.y += scrollViewOffsetCalibrationForBottomRow;

                            SpringPanel.Begin(this.parentPanelForVisibilityCheck.gameObject, newOffset, springForce);
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        public void Init()
        {
            // Runs the deselect path, saving the first animation's time and setting the Unselected
            // state, before the icon texture is looked up.
            IsSelected = false;
            asyncTexture = Core.GameObjectUtils.FindChildComponent<UIAsyncTexture>(transform, "ItemIcon");
        }

        public bool isVisible()
        {
            // Uses the widget's own visibility flag; the details panel uses it to choose the
            // doober origin.
            return WidgetForVisibilityCheck.isVisible;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Raises Selected with this entry; no selection state changes here.
        /// </summary>
        public void HandleClick()
        {
            if (this.Selected != null)
            {
                this.Selected(this);
            }
        }
        #endregion
    }
}
