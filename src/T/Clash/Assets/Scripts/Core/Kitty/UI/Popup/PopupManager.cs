/*
 * Holds the popup configuration and the one shared PopupQueue as static state. Init registers the
 * known transition classes by id. Load asynchronously reads the popup definition asset, parses it
 * as JSON, and builds one PopupDef per entry under "popups" and one PopupTransitionDef per entry
 * under "transitions". PopupQueue.Push looks definitions up in PopupDefMap, so Load must have
 * succeeded before any popup is pushed. Dispose empties the registries and the queue.
 */
using System;
using System.Collections.Generic;
using Kitty.UI.Popup;
using Kitty.Utils;
using Core.AssetManager;
using gs;
using gs.data;
using gs.log;
using UnityEngine;

namespace Kitty.Managers
{
	public static class PopupManager
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

		private const string popupDefsAssetId = "popupDefinitions";

		private const string POPUP_DATA_KEY = "popups";
		private const string TRANSITION_DATA_KEY = "transitions";

		private static Dictionary<string, object> popupData = null;
		private static Dictionary<string, PopupDef> popupDefMap = null;
		private static Dictionary<string, PopupTransitionDef> transitionDefMap = null;
		
		/// <summary>
		/// Maps a transition id to the Type that implements it; filled by Init.
		/// </summary>
		private static Dictionary<string, Type> registeredTransitionClasses = new Dictionary<string, Type>();
		
		private static PopupQueue popupQueue = new PopupQueue();		
		
		public static void Init()
		{
			RegisterTransitionClass("TweenAlpha", typeof(TweenAlphaTransition));
		}

		/// <summary>
		/// popupData is not cleared here, and the queue instance is disposed but kept, so Queue
		/// still returns it afterwards.
		/// </summary>
		public static void Dispose()
		{
			if (registeredTransitionClasses != null)
			{
				registeredTransitionClasses.Clear();
			}

			if (popupQueue != null)
			{
				popupQueue.Dispose();
			}
			
			if (popupDefMap != null)
			{
				popupDefMap.Clear();
			}

			if (transitionDefMap != null)
			{
				transitionDefMap.Clear();
			}
		}
		
		public static Type FindTransitionClass(string id)
		{
			Type retVal;
			
			// On a miss the error is logged and retVal keeps its default, so the caller gets null.
			if (registeredTransitionClasses.TryGetValue(id, out retVal) == false)
			{
				logger.Error("Could not find Popup Transition Class with id: '{0}'", id);
			}
			
			return retVal;
		}
		
		private static void RegisterTransitionClass(string id, Type transitionClassType)
		{
			// Duplicate ids are logged as errors and the first registered type is kept, so calling
			// Init twice without Dispose in between logs an error.
			if (registeredTransitionClasses.ContainsKey(id) == false)
			{
				registeredTransitionClasses.Add(id, transitionClassType);
			}
			else
			{
				logger.Error("Map already contains Popup Transition Class with id: '{0}'", id);
			}
		}

		public static void Load(Action successCallback, Action<string> failureCallback)
		{
			// Both callbacks are optional and are invoked from inside the load completion
			// delegate.
			AssetManager.Instance.LoadAssetAsync(popupDefsAssetId, delegate (AssetLoadProxy loadProxy)
			{
				TextAsset asset = AssetManager.Instance.Instantiate<TextAsset>(popupDefsAssetId);
				// A failed lookup or parse is reported through failureCallback and leaves the
				// previously built maps as they were, because they are only replaced after both
				// checks pass.
				if (asset == null)
				{
					string error = "Popup Data data cannot be found";
					logger.Error(error);
					if (failureCallback != null)
					{
						failureCallback(error);
					}

					return;
				}

				popupData = JSON.Parse<Dictionary<string, object>>(asset.text);
				if (popupData == null)
				{
					string error = String.Format("Popup Data data cannot be parsed: {0}", asset.text);
					logger.Error(error);
					if (failureCallback != null)
					{
						failureCallback(error);
					}

					return;
				}

				// Create the Def parser
				popupDefMap = new Dictionary<string, PopupDef>();
				Dictionary<string, object> popups = Data.Get<Dictionary<string, object>>(popupData, POPUP_DATA_KEY);

				foreach (string key in popups.Keys)
				{
					// Each def gets the dotted path of its entry, e.g. key "shop" becomes
					// "popups.shop", while the map is keyed by the bare key, which is the id Push
					// receives.
					PopupDef popupDef = new PopupDef(POPUP_DATA_KEY + "." + key);
					popupDefMap.Add(key, popupDef);
				}

				transitionDefMap = new Dictionary<string, PopupTransitionDef>();
				Dictionary<string, object> transitions = Data.Get<Dictionary<string, object>>(popupData, TRANSITION_DATA_KEY);
				foreach (string key in transitions.Keys)
				{
					PopupTransitionDef transitionDef = new PopupTransitionDef(TRANSITION_DATA_KEY + "." + key);
					transitionDefMap.Add(key, transitionDef);
				}

				if (successCallback != null)
				{
					successCallback();
				}
			});
		}

		public static Dictionary<string, object> PopupData
		{
			get
			{
				return popupData;
			}
		}

		public static Dictionary<string, PopupDef> PopupDefMap
		{
			get
			{
				return popupDefMap;
			}
		}

		public static Dictionary<string, PopupTransitionDef> TransitionDefMap
		{
			get
			{
				return transitionDefMap;
			}
		}
		
		public static PopupQueue Queue
		{
			get
			{
				return popupQueue;
			}
		}
	}
}
