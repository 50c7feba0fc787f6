/*
 * Base for CRM popups made from scene objects. It implements the gs.popup.Popup interface and
 * reports itself as loaded with no display object. It routes clicks and show notifications to the
 * attached event when that event is a UnityCustomerRelationshipEvent. Subclasses supply
 * UpdateView, which runs on every CrmEvent assignment and again on each show. Dispose detaches the
 * event and clears the button-click, loaded and load-failed listeners.
 */
using gs;
using gs.crm;
using gs.popup;
using gs.system;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace Kitty.GameStates.World.UI.Sales
{
    public abstract class CustomCRMPopup : UnityEngine.MonoBehaviour, gs.popup.Popup
    {
        protected CustomerRelationshipEvent crmEvent;
        public abstract void UpdateView();
        
        public CustomerRelationshipEvent CrmEvent
        {
            get { return crmEvent; }
            // Assigning the event redraws at once, even while the object is inactive. UpdateView
            // must therefore handle being called before show and being given a null event.
            set
            {
                crmEvent = value;
                UpdateView();
            }
        }

        /// <summary>
        /// OnClick and OnDismiss do nothing when no event is attached, whereas click still notifies
        /// onButtonClick listeners in that case.
        /// </summary>
        public void OnClick()
        {
            if (crmEvent != null)
            {
                click("ok");
            }
        }

        public void OnDismiss()
        {
            if (crmEvent != null)
            {
                click("dismiss");
            }
        }

        protected bool HasCountdown
        {
            // An expiry of zero or below means the event has no countdown.
            get { return crmEvent != null && crmEvent.expireAt > 0; }
        }
        
        #region IPopup

        public double scale
        {
            get;
            set;
        }

        public int x
        {
            get;
            set;
        }

        public int y
        {
            get;
            set;
        }

        public int height
        {
            get;
            set;
        }

        public int width
        {
            get;
            set;
        }

        public string eventId
        {
            get;
            set;
        }

        public IDictionary<string, object> data
        {
            get;
            set;
        }

        public IDictionary<string, object> assets
        {
            get;
            set;
        }

        /// <summary>
        /// Only the event id and the data dictionary are kept from the arguments.
        /// </summary>
        public void init(PopupFactory factory, string eventId, IDictionary<string, object> _data, List<string> files, gs.system.SystemServices sys)
        {
            this.eventId = eventId;
            this.data = _data;
        }

        /// <summary>
        /// The Unity event is notified before the onButtonClick subscribers, and both receive the
        /// same arguments object carrying the id, such as ok or dismiss.
        /// </summary>
        public void click(string id)
        {
            var eventArgs = new ButtonClickArgs(id);
            if (crmEvent != null)
            {
                UnityCustomerRelationshipEvent unityCrmEvent = crmEvent as UnityCustomerRelationshipEvent;
                if (unityCrmEvent != null)
                {
                    unityCrmEvent.OnButtonClick(this, eventArgs);
                }
            }

            if (onButtonClick != null)
            {
                onButtonClick(this, eventArgs);
            }
        }

        public virtual void show()
        {
            // Order of steps: activate, notify the Unity event, redraw, then raise PopupLoaded
            // followed by onPopupShown.
            gameObject.SetActive(true);

            if (crmEvent != null)
            {
                UnityCustomerRelationshipEvent unityCrmEvent = crmEvent as UnityCustomerRelationshipEvent;
                if (unityCrmEvent != null)
                {
                    unityCrmEvent.OnPopupShown(this, new EventArgs());
                }
            }
            
            UpdateView();
            
            DispatchLoadedEvent();
            DispatchShownEvent();
        }
        
        public virtual void hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Always true, and hasDisplayObject is always false. Nothing is fetched before show.
        /// </summary>
        public bool isLoaded()
        {
            return true;
        }

        public bool hasDisplayObject()
        {
            return false;
        }

        public void Dispose()
        {
            crmEvent = null;
            onButtonClick = null;
            PopupLoaded = null;
            PopupLoadFailed = null;
        }

        public event EventHandler onPopupShown;
        public event EventHandler<gs.popup.ButtonClickArgs> onButtonClick;
        public event EventHandler<gs.popup.PopupEventArgs> PopupLoaded;
        public event EventHandler<gs.popup.PopupEventArgs> PopupLoadFailed;

        #endregion
        
        protected void DispatchLoadedEvent()
        {
            if (PopupLoaded != null)
            {
                PopupLoaded(this, new gs.popup.PopupEventArgs(null));
            }
        }

        protected void DispatchShownEvent()
        {
            if (onPopupShown != null)
            {
                onPopupShown(this, new System.EventArgs());
            }
        }
    }
}
