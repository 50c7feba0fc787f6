/*
 * A menu entry that holds a good id and shows its look through a UIStateController state. Awake
 * caches the drag-drop and state controller components, so Init and Lock must only be called after
 * Awake has run. Lock turns off clicking and shows the locked state. The texture component is
 * looked up lazily on first access.
 */
using System;

using UnityEngine;

using Kitty;
using Kitty.NGUI;

using Kitty.UI.State;
using Kitty.UI;

namespace Kitty.GameStates.World
{
    [RequireComponent(typeof(UIAsyncTexture))]
    public class FarmBuildingMenuGoodItem : MonoBehaviour
    {
        public const string UI_STATE_ACTIVE = "Active";
        public const string UI_STATE_LOCKED = "Locked";

        #region Members

        private SGNUIDragDropItem dragDropItem;

        [SerializeField]
        private string goodId;

        private UIStateController uiStateController;
        private UIAsyncTexture asyncTexture;

        #endregion

        #region Properties

        public SGNUIDragDropItem DragDropItem
        {
            get { return dragDropItem; }
        }

        public string GoodId
        {
            get { return goodId; }
        }

        public UIAsyncTexture AsyncTexture
        {
            get
            {
                // Looked up only on the first read and then cached, so later reads skip
                // GetComponent.
                if (asyncTexture == null)
                {
                    asyncTexture = GetComponent<UIAsyncTexture>();
                }

                return asyncTexture;
            }
        }

        #endregion

        #region MonoBehaviour Callbacks

        public void Awake()
        {
            dragDropItem = GetComponent<SGNUIDragDropItem>();
            uiStateController = GetComponent<UIStateController>();
        }

        #endregion

        #region FarmBuildingMenuItem Interface

        /// <summary>
        /// Uses the controller cached in Awake, so calling this before Awake, or on an object
        /// without a UIStateController, dereferences null.
        /// </summary>
        public void Init(String goodId, string uiState)
        {
            this.goodId = goodId;
            uiStateController.ChangeState(uiState);
        }

        public void Lock()
        {
            // Inactive items return early, so their collider and state stay exactly as they were.
            if (!gameObject.activeSelf)
            {
                return;
            }

            GetComponent<Collider>().enabled = false;
            uiStateController.ChangeState(UI_STATE_LOCKED);
        }

        #endregion
    }
}
