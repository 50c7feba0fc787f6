/*
 * Shows popups one at a time, in the order they were pushed. Push enqueues a PopupProxy and starts
 * its load. Only the proxy at the head of the queue is shown: either when its own load completes,
 * or when the popup in front of it finishes hiding and OnPopupComplete dequeues that one. The
 * game-state veil goes up when the queue goes from empty to non-empty and comes down when it
 * empties. While popups are displayed, back-button presses are forwarded to the head popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using gs;
using gs.log;
using Kitty.GameStates;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.UI.Popup
{
	public class PopupQueue
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<PopupQueue>();
		
		private Queue<PopupProxy> popupProxyQueue = new Queue<PopupProxy>();
		/// <summary>
		/// Load ids of each proxy whose load completed, kept so UnloadAssets can release their
		/// assets in one pass.
		/// </summary>
		private List<int> assetLoadIds = new List<int>();
		/// <summary>
		/// Prevents OnBackButtonPressed from being subscribed twice, and lets each teardown path
		/// unsubscribe only when a subscription exists.
		/// </summary>
		private bool backButtonRegistrationActive = false;

		public void Dispose()
		{
			if (popupProxyQueue != null)
			{
				// Proxies are disposed immediately here, unlike the end-of-frame disposal used
				// when popups complete or are closed.
				foreach (PopupProxy popupProxy in popupProxyQueue)
				{
					popupProxy.Dispose();
				}
				popupProxyQueue.Clear();
			}

			if (backButtonRegistrationActive)
			{
				backButtonRegistrationActive = false;
				InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			}

			UnloadAssets();
		}

		public void Push(String id, Action<BasePopup> ctaCallback = null, Action<BasePopup> cancelCallback = null, PropertyContainer properties = null, string instanceId = "")
		{
			// A non-empty instanceId acts as a de-duplication key: pushing the same one while an
			// entry with it is still queued does nothing.
			if (!string.IsNullOrEmpty(instanceId))
			{
				foreach (PopupProxy popupProxy in popupProxyQueue)
				{
					if (popupProxy.instanceId == instanceId)
						return;
				}
			}
		
			PopupDef popupDef;
			if (PopupManager.PopupDefMap.TryGetValue(id, out popupDef) == false)
			{
				logger.Error("Could not find a PopupDef with id: '{0}'", id);
				return;
			}

			// The veil goes up before the load starts, so it covers the wait until the first popup
			// is ready.
			if (popupProxyQueue.Count == 0)
			{
				KittyGameStateController.Instance.ShowVeil();
			}

			PopupProxy proxy = new PopupProxy(popupDef, ctaCallback, cancelCallback, properties, instanceId);
			popupProxyQueue.Enqueue(proxy);	
			
			proxy.Load(OnPopupLoaded);				
		}

		public void UnloadAssets()
		{
			for (int i = 0; i < assetLoadIds.Count; ++i)
			{
				AssetManager.Instance.UnloadAssets(assetLoadIds[i]);
			}
			assetLoadIds.Clear();
		}

	    public int GetQueueCount()
	    {
	        return popupProxyQueue.Count;
	    }

		private void OnPopupLoaded(PopupProxy loadedPopupProxy)
		{
			// The queue can be empty here if CloseAllPopups ran while this load was in flight, in
			// which case the late popup is discarded.
			if (popupProxyQueue.Count == 0)
			{
				KittyGameStateController.Instance.HideVeil();
				logger.Warn("A popup with id: '{0}' was loaded but the queue was empty! Disposing the unused popup.", loadedPopupProxy.PopupDef.AssetId);
				loadedPopupProxy.Dispose();
				return;
			}

			PopupProxy popupProxy = popupProxyQueue.Peek();
			// Only the head may be shown. A proxy further back that finishes loading first just
			// waits, and ShowNextPopup picks it up from OnPopupComplete once it reaches the head.
			if (popupProxy.LoadId == loadedPopupProxy.LoadId)
			{
				ShowNextPopup();
			}
			assetLoadIds.Add(loadedPopupProxy.LoadId);
		}

		private void OnPopupComplete(BasePopup popup)
		{
			PopupProxy popupProxy = null;

			if (popupProxyQueue.Count > 0)
			{
				popupProxy = popupProxyQueue.Dequeue();
			}

			if (popupProxyQueue.Count > 0)
			{
				// If we've still got popups left, show them
				ShowNextPopup();
			}
			else
			{
				// The last popup is done, so the veil comes down and back-button presses stop
				// being forwarded.
				KittyGameStateController.Instance.HideVeil();
				if (backButtonRegistrationActive)
				{
					backButtonRegistrationActive = false;
					InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
				}
			}

			// We don't want to pull the proxy out from underneath the hide complete callbacks, so
			// wait to destroy everything until the end of the frame
			if (popupProxy != null)
			{
				MonoBehaviourProxy.Instance.StartCoroutine(DelayedPopupProxyDispose(popupProxy));
			}
		}

		private IEnumerator DelayedPopupProxyDispose(PopupProxy popupProxy)
		{
			yield return new WaitForEndOfFrame();
			popupProxy.Dispose();
		}

		private void ShowNextPopup()
		{
			BasePopup popup = GetNextPopup();

			if (popup != null)
			{
				popup.transform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);
				popup.AddHideCompleteListener(OnPopupComplete);
				popup.Show();

				// Registers each new fully loaded/shown popup for back button commands.
				if (backButtonRegistrationActive == false){
					backButtonRegistrationActive = true;
					InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
				}
			}
		}

		private BasePopup GetNextPopup()
		{
			if (popupProxyQueue.Count > 0)
			{
				PopupProxy popupProxy = popupProxyQueue.Peek();
				// A head that is still loading yields null, so nothing is shown until that proxy's
				// own OnPopupLoaded arrives.
				if (popupProxy.Loaded)
				{
					return popupProxy.GetPopup();
				}
			}

			return null;
		}
		
		private void OnBackButtonPressed(object sender, EventArgs e){
			// This passes the back button event along to the currently displayed popup
			BasePopup popup = GetNextPopup();
			if (popup != null)
				popup.HandleBackButton();
		}
	
		/// <summary>
		/// Empties the queue without calling Hide, so no hide callbacks and no OnPopupComplete run
		/// for the dropped popups; their proxies are disposed at the end of the frame.
		/// </summary>
		public void CloseAllPopups()
		{
			BasePopup popup = GetNextPopup();
			if (popup == null && popupProxyQueue.Count == 0)
				return;
			
			foreach (PopupProxy popupProxy in popupProxyQueue)
				MonoBehaviourProxy.Instance.StartCoroutine(DelayedPopupProxyDispose(popupProxy));
			
			popupProxyQueue.Clear();	
			
			KittyGameStateController.Instance.HideVeil();
			if (backButtonRegistrationActive)
			{
				backButtonRegistrationActive = false;
				InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			}			
		}
	}
}
