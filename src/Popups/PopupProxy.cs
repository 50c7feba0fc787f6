/*
 * Holds everything needed to create one popup: its definition, its callbacks, caller data and an
 * instance id. Load starts a single async load of the popup asset and reports completion through a
 * callback. GetPopup creates the popup on first call, building its properties from the definition
 * data and the caller data before calling Init, and returns that same instance afterwards.
 * GetPopup itself does not check loaded, and Dispose disposes the popup only if one was created.
 */
using System;
using Core.AssetManager;
using gs;
using UnityEngine;

namespace Kitty.UI.Popup
{
	public class PopupProxy
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<PopupProxy>();
		
		private PopupDef popupDef;
		private Action<BasePopup> ctaCallback;
		private Action<BasePopup> cancelCallback;
		private Core.PropertyContainer data;

		private AssetLoadProxy assetLoadProxy;
		private Action<PopupProxy> loadCompleteCallback;
		/// <summary>
		/// Public field that mirrors the Loaded property; it is set only once the asset load
		/// completes.
		/// </summary>
		public bool loaded;
		private BasePopup popup;
		
		public string instanceId { get; private set; }
		
		public PopupProxy(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, Core.PropertyContainer data, string instanceId)
		{
			this.popupDef = popupDef;
			this.ctaCallback = ctaCallback;
			this.cancelCallback = cancelCallback;
			this.data = data;
			this.instanceId = instanceId;
		}

		public void Dispose()
		{
			if ( popup != null )
			{
				popup.Dispose();
			}
		}
		
		public void Load(Action<PopupProxy> loadCompleteCallback)
		{
			// A second Load logs an error and returns without replacing the first callback.
			if ( assetLoadProxy != null )
			{
				logger.Error("Popup was already loaded!");
				return;
			}
			
			this.loadCompleteCallback = loadCompleteCallback;
			assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetAsync(popupDef.AssetId, OnPopupLoaded);
		}
		
		private void OnPopupLoaded(AssetLoadProxy assetLoadProxy)
		{
			// Loaded is set before the callback runs, so the callback can already see Loaded as
			// true.
			loaded = true;
			if ( loadCompleteCallback != null )
			{
				loadCompleteCallback(this);
			}
		}

		private BasePopup InstantiatePopup()
		{
			GameObject instance = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(popupDef.AssetId);
			
			Core.PropertyContainer properties = new Core.PropertyContainer();
			// Definition data is copied first, and the caller's data is merged on top of it
			// afterwards.
			if(popupDef.Data != null)
			{
				foreach(string key in popupDef.Data.Keys)
				{
					properties.Add(key, popupDef.Data[key]);
				}
			}
			
			properties.Merge(data);

			// The root of the instantiated asset must carry a BasePopup component.
			BasePopup popup = instance.GetComponent<BasePopup>();
			popup.Init(popupDef, ctaCallback, cancelCallback, properties);

			return popup;
		}
		
		public BasePopup GetPopup()
		{
			// The popup is cached, so Init runs only once per proxy no matter how often this is
			// called.
			if ( popup == null )
			{
				popup = InstantiatePopup();
			}
			return popup;
		}
		
		public bool Loaded { get{ return loaded; } }
		/// <summary>
		/// Returns -1 until Load has been called.
		/// </summary>
		public int LoadId { get { return assetLoadProxy != null ? assetLoadProxy.LoadId : -1; } }
		public PopupDef PopupDef { get { return popupDef; } }
	}
}
