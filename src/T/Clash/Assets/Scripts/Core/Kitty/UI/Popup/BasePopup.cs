/*
 * Base behaviour for a popup panel with a fixed lifecycle. Init reads the per-popup options and
 * registers with PanelManager and the veil touch handler. Show runs the MenuTransition in, Hide
 * runs it out, and Dispose undoes the registrations and destroys the object. When a transition
 * finishes, Showing is updated and the show-complete or hide-complete listeners are called, which
 * is how PopupQueue learns that a popup is done. Subclasses change behaviour by overriding the
 * virtual properties, SetAnchor and HandleBackButton rather than the lifecycle methods.
 */
using System;
using System.Collections.Generic;
using Kitty.Managers;
using Core;
using Core.AssetManager;
using gs.log;
using gs;
using UnityEngine;

namespace Kitty.UI.Popup
{
	public abstract class BasePopup : MonoBehaviour
	{
		private const int DEFAULT_DEPTH = 10024;

		[SerializeField]
		private MenuTransition menuTransition = null;

		protected Transform cachedTransform = null;
		protected PopupDef popupDef = null;
		protected Action<BasePopup> ctaCallback = null;
		protected Action<BasePopup> cancelCallback = null;
		protected Action<BasePopup> callbackToCallOnHidden = null;		
		protected PropertyContainer properties = null;

		protected bool isModal = false;
				
		private List<Action<BasePopup>> showCompleteListeners = new List<Action<BasePopup>>();
		private List<Action<BasePopup>> hideCompleteListeners = new List<Action<BasePopup>>();
		
		protected bool showForegroundUI = true;
		protected bool closeOnVeilClick = true;

		public bool Showing { get; private set; }

		protected BasePopup()
		{
			
		}

		/// <summary>
		/// Expects a non-null properties container, since it is read without a null check. The
		/// options must be read before the veil registration below because CloseOnVeilClick
		/// combines isModal and closeOnVeilClick; for example, isModal true makes it false whatever
		/// closeOnVeilClick says.
		/// </summary>
		public virtual void Init(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, PropertyContainer properties)
		{
			this.cachedTransform = transform;
			this.popupDef = popupDef;
			this.ctaCallback = ctaCallback;
			this.cancelCallback = cancelCallback;
			this.properties = properties;
			if (menuTransition == null)
			{
				menuTransition = NGUITools.AddMissingComponent<MenuTransition>(gameObject);
			}

			gameObject.SetActive(false);

			PropertyContainer.Property hideParentProp = properties.GetProperty("hideForegroundUI");
			if (hideParentProp != null && (bool)hideParentProp.Value)
			{
				showForegroundUI = false;
			}

			PropertyContainer.Property modalProp = properties.GetProperty("isModal");
			if (modalProp != null)
			{
				isModal = (bool)modalProp.Value;
			}

			PropertyContainer.Property closeOnVeilClickProp = properties.GetProperty("closeOnVeilClick");
			if (closeOnVeilClickProp != null)
			{
				closeOnVeilClick = (bool)closeOnVeilClickProp.Value;
			}

			if (CloseOnVeilClick)
			{
				PanelManager.VeilTouchHandler.PushVeilTouch(OnVeilClicked);
			}

			if (RegisterWithPanelManager)
			{
				PanelManager.AddPanel(GetComponent<UIPanel>(), this.ShowVeil, this.ShowForegroundUI, this.PanelName, this.ForceToTop);
			}
		}
        
		/// <summary>
		/// Dispose evaluates CloseOnVeilClick and RegisterWithPanelManager again, so overrides must
		/// return the same values they returned in Init for each removal to match its registration.
		/// Afterwards the listener lists are null: the Remove and notify methods check for that,
		/// the Add methods do not.
		/// </summary>
		public virtual void Dispose()
		{
			if (showCompleteListeners != null)
			{
				showCompleteListeners.Clear();
			}
			showCompleteListeners = null;
			
			if (hideCompleteListeners != null)
			{
				hideCompleteListeners.Clear();
			}
			hideCompleteListeners = null;

			if (CloseOnVeilClick)
			{
				PanelManager.VeilTouchHandler.RemoveVeilTouch(OnVeilClicked);
			}

			if (RegisterWithPanelManager)
			{
				PanelManager.RemovePanel(GetComponent<UIPanel>());
			}
			transform.parent = null;
			GameObject.Destroy(gameObject);
		}

		public virtual void Show()
		{
			SetAnchor();
			menuTransition.TransitionIn(OnShowComplete);
		}

		public virtual void Hide()
		{
			// Showing drops to false at the start of the outgoing transition, whereas it only
			// becomes true once the incoming transition has completed.
			Showing = false;
			menuTransition.TransitionOut(OnHideComplete);
		}
		
		protected virtual void OnVeilClicked()
		{
			// A callback already chosen for the hide, for example by a subclass, is kept;
			// otherwise a veil tap counts as a cancel.
			if (callbackToCallOnHidden == null)
			{
				callbackToCallOnHidden = cancelCallback;
			}
			Hide();
		}
		
		protected virtual void OnShowComplete()
		{
			Showing = true;
			
			NotifyShowComplete();
		}
		
		protected virtual void OnHideComplete()
		{
			gameObject.SetActive(false);
			// The chosen callback runs before the hide listeners, so it fires before PopupQueue's
			// OnPopupComplete advances the queue.
			if (callbackToCallOnHidden != null)
			{
				callbackToCallOnHidden(this);
			}

			NotifyHideComplete();
		}
		
		protected virtual void SetAnchor()
		{
		}
		
		protected virtual bool ShowForegroundUI
		{
			get
			{
				return showForegroundUI;
			}
		}
		
		protected virtual bool ShowVeil
		{
			get
			{
				return false;
			}
		}

		protected virtual bool IsModal
		{
			get
			{
				return isModal;
			}
		}

		protected virtual bool CloseOnVeilClick
		{
			get
			{
				// Veil taps close the popup only when it is non-modal, registered with
				// PanelManager, and its closeOnVeilClick option was not turned off.
				return !IsModal && RegisterWithPanelManager && closeOnVeilClick;
			}
		}

		protected virtual string PanelName{
			get { return string.Empty; }
		}
		
		protected virtual bool ForceToTop{
			get { return false; }
		}
		
		protected virtual bool RegisterWithPanelManager
		{
			get { return true; }
		}

		public void AddShowCompleteListener(Action<BasePopup> showCompleteListener)
		{
			showCompleteListeners.Add(showCompleteListener);
		}

		public void RemoveShowCompleteListener(Action<BasePopup> showCompleteListener)
		{
			if (showCompleteListeners != null)
			{
				showCompleteListeners.Remove(showCompleteListener);
			}
		}

		public void AddHideCompleteListener(Action<BasePopup> hideCompleteListener)
		{
			hideCompleteListeners.Add(hideCompleteListener);
		}

		public void RemoveHideCompleteListener(Action<BasePopup> hideCompleteListener)
		{
			if (hideCompleteListeners != null)
			{
				hideCompleteListeners.Remove(hideCompleteListener);
			}
		}

		public virtual void HandleBackButton()
		{
		}

		private void NotifyShowComplete()
		{
			if (showCompleteListeners == null)
			{
				return;
			}
			
			// Count is re-read on each pass, so a listener added during notification is also
			// called in this pass; null entries are skipped.
			for (int i = 0; i < showCompleteListeners.Count; ++i)
			{
				if (showCompleteListeners[i] != null)
				{
					showCompleteListeners[i](this);
				}
			}
		}
		
		private void NotifyHideComplete()
		{
			if (hideCompleteListeners == null)
			{
				return;
			}
			
			for (int i = 0; i < hideCompleteListeners.Count; ++i)
			{
				if (hideCompleteListeners[i] != null)
				{
					hideCompleteListeners[i](this);
				}
			}
		}
	}
}
