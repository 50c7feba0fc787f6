/*
 * Base for NGUI menus. It tracks MenuState through Showing, Shown, Hiding and Hidden, registers
 * its own and child UIPanels with PanelManager, and links veil clicks and the back button to Hide.
 * Show registers the panels and runs the transition in, whose end marks the menu Shown. Hide runs
 * the transition out unless it is immediate or transitions are off. OnHideComplete then runs
 * callbacksToCallOnHidden, removes the panels and deactivates the object. Dispose removes panels
 * and handlers without running the hidden callbacks.
 */
using Core;
using Kitty.Managers;
using Kitty.Misc;
using System;
using System.Linq;
using UnityEngine;

namespace Kitty.UI
{
	public class BaseMenu : MonoBehaviour
	{
		public enum MenuState
		{
			Showing,
			Shown,
			Hiding,
			Hidden
		}

		[SerializeField]
		private MenuTransition menuTransition;

		/// <summary>
		/// A multicast delegate: Init adds to it, subclasses and callers may add more, and Dispose
		/// clears it.
		/// </summary>
		public System.Action callbacksToCallOnHidden;

		protected UIPanel parentPanel;

		protected UIPanel[] childPanels;

		public Core.PropertyContainer Properties
		{
			get;
			set;
		}

		[SerializeField]
		private bool useTransitions = true;

		[SerializeField]
		protected bool showVeil = true;

		[SerializeField]
		protected bool showForegoundUI = true;

		[SerializeField]
		protected bool closeOnVeilClick = true;

		/// <summary>
		/// Subclasses may override this; by default it follows closeOnVeilClick.
		/// </summary>
		protected virtual bool CloseOnBackButton
		{
			get
			{
				return closeOnVeilClick;
			}
		}

		public BaseMenu.MenuState CurrentState
		{
			get;
			private set;
		}

		protected MenuTransition MenuTransition
		{
			get
			{
				return menuTransition;
			}
		}

		public System.Action MenuShownEvent;

		public static System.Action AnyMenuInstantiatedEvent;

		public void Awake()
		{
			if (menuTransition == null && useTransitions)
			{
				menuTransition = NGUITools.AddMissingComponent<MenuTransition>(base.gameObject);
			}
			parentPanel = base.GetComponent<UIPanel>();
			// Collects inactive children too, skipping the menu's own panel and any panel marked
			// ExcludeFromPanelManager.
			childPanels = (from x in base.GetComponentsInChildren<UIPanel>(true)
			where x != parentPanel && x.GetComponent<ExcludeFromPanelManager>() == null
			select x).ToArray<UIPanel>();
			if (AnyMenuInstantiatedEvent != null)
			{
				AnyMenuInstantiatedEvent();
			}
		}

		public virtual void Show()
		{
			CurrentState = BaseMenu.MenuState.Showing;
			EnableCloseOnVeilClick(closeOnVeilClick);
			if (CloseOnBackButton)
			{
				// Hide and Dispose remove this handler unconditionally; removing a handler that
				// was never added does nothing.
				Core.InputManager.Instance.BackButtonPressed += new EventHandler(OnBackButtonPressed);
			}
			base.gameObject.SetActive(false);
			OnShowMenu();
		}

		protected virtual void OnShowMenu()
		{
			if (parentPanel != null)
			{
				PanelManager.AddPanel(parentPanel, showVeil, showForegoundUI, base.name, false);
			}
			for (int i = 0; i < childPanels.Length; i++)
			{
				PanelManager.AddPanel(childPanels[i], false, false, string.Empty, false);
			}
			if (useTransitions)
			{
				menuTransition.TransitionIn(new Action(OnMenuShown));
			}
		}

		public virtual void OnMenuShown()
		{
			CurrentState = MenuState.Shown;
			if (parentPanel != null)
			{
				Utils.NGUITMProUtils.ResetUIPanelMasking(parentPanel);
			}
			if (MenuShownEvent != null)
			{
				MenuShownEvent();
			}
		}

		public virtual void OnCloseButtonPressed()
		{
			Hide(false);
		}

		public virtual void Hide(bool immediate = false)
		{
			CurrentState = BaseMenu.MenuState.Hiding;
			EnableCloseOnVeilClick(false);
			Core.InputManager.Instance.BackButtonPressed -= new EventHandler(OnBackButtonPressed);
			// An immediate hide skips the transition out and finishes at once.
			if (immediate)
			{
				OnHideComplete();
			}
			else if (useTransitions)
			{
				menuTransition.TransitionOut(new Action(OnHideComplete));
			}
			else
			{
				OnHideComplete();
			}
		}

		protected virtual void OnHideComplete()
		{
			CurrentState = BaseMenu.MenuState.Hidden;
			// The hidden callbacks run before the panels are removed and the object is
			// deactivated.
			if (callbacksToCallOnHidden != null)
			{
				callbacksToCallOnHidden();
			}
			if (parentPanel != null)
			{
				PanelManager.RemovePanel(parentPanel);
			}
			for (int i = 0; i < childPanels.Length; i++)
			{
				PanelManager.RemovePanel(childPanels[i]);
			}
			base.gameObject.SetActive(false);
		}

		public virtual void Init(Action onClosedCallback)
		{
			CurrentState = MenuState.Hidden;
			callbacksToCallOnHidden += onClosedCallback;
		}

		public virtual void Dispose()
		{
			CurrentState = MenuState.Hidden;
			if (parentPanel != null)
			{
				PanelManager.RemovePanel(parentPanel);
			}
			for (int i = 0; i < childPanels.Length; i++)
			{
				PanelManager.RemovePanel(childPanels[i]);
			}
			Core.InputManager.Instance.BackButtonPressed -= new EventHandler(OnBackButtonPressed);
			callbacksToCallOnHidden = null;
		}

		protected void OnVeilClicked()
		{
			Hide(false);
		}

		public void EnableCloseOnVeilClick(bool enable)
		{
			// The handler is removed before it is optionally pushed again, so false clears the
			// registration and true registers it anew.
			PanelManager.VeilTouchHandler.RemoveVeilTouch(new Action(OnVeilClicked));
			if (enable)
			{
				PanelManager.VeilTouchHandler.PushVeilTouch(new Action(OnVeilClicked));
			}
		}

		private void OnBackButtonPressed(object sender, System.EventArgs e)
		{
			// The back button closes the menu through the same path as a veil click.
			if (CloseOnBackButton)
			{
				OnVeilClicked();
			}
		}
	}
}
