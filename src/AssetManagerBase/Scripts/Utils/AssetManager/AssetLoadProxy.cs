using System;
using System.Collections.Generic;
using Core.Profiling;
using gs.log;

namespace Core.AssetManager
{
	/// <summary>
	/// Helper struct used when loading assets synchronously and may have an immediate success/failure.
	/// </summary>
	public struct SyncAssetLoadResult
	{
		/// <summary>
		/// Accessor for the <see cref="AssetLoadProxy"/> if the asset
		/// was successfully loaded synchronously, otherwise, <see langword="null"/>
		/// </summary>
		/// <value></value>
		public AssetLoadProxy AssetLoadProxy { get; private set; }

		/// <summary>
		/// Accessor for the <see cref="AssetLoadError"/> if the assset
		/// was not successfully loaded synchronously, otherwise, <see langword="null"/>
		/// </summary>
		/// <value></value>
		public AssetLoadError AssetLoadError { get; private set; }

		/// <summary>
		/// Indicates whether or not the asset was loaded successfully.
		/// </summary>
		public bool Success { get { return AssetLoadProxy != null && AssetLoadError == null; } }

		/// <summary>
		/// Passing only a proxy gives Success == true. Passing any error makes Success false, even
		/// with a proxy.
		/// </summary>
		public SyncAssetLoadResult(AssetLoadProxy assetLoadProxy, AssetLoadError assetLoadError = null)
		{
			this.AssetLoadProxy = assetLoadProxy;
			this.AssetLoadError = assetLoadError;
		}
	}

	/// <summary>
	/// Class containing information about why an asset load failed.
	/// </summary>
	public sealed class AssetLoadError
	{
		/// <summary>
		/// Possible error codes for asset loading failures.
		/// </summary>
		public enum ERROR_CODE
		{
			/// <summary>
			/// NONE maps to an empty default message. CUSTOM has no default, so its Message is
			/// empty unless a message was supplied.
			/// </summary>
			NONE = 0,
			ASSET_MANIFEST_INVALID = 1,
			ASSET_KEY_INVALID = 2,
			ASSET_DEF_MISSING = 3,
			ASSET_NOT_LOADABLE = 4,
			REMOTE_ASSET_LOADER_NOT_REGISTERED = 5,
			ASSET_VO_INVALID = 6,
			ASSET_LOAD_PROXY_INVALID = 7,
			CUSTOM = 8,
			NOT_LOADED = 9
		}

		static private Dictionary<ERROR_CODE, string> errorCodeToDefaultMsgMap = new Dictionary<ERROR_CODE, string>()
		{
			{ ERROR_CODE.NONE, string.Empty },
			{ ERROR_CODE.ASSET_MANIFEST_INVALID, "The Asset Manifest is invalid!" },
			{ ERROR_CODE.ASSET_KEY_INVALID, "The asset key is invalid!" },
			{ ERROR_CODE.ASSET_DEF_MISSING, "The asset definition is missing!" },
			{ ERROR_CODE.ASSET_NOT_LOADABLE, "The asset could not be loaded!" },
			{ ERROR_CODE.REMOTE_ASSET_LOADER_NOT_REGISTERED, "A RemoteAssetLoader has not been registered yet!" },
			{ ERROR_CODE.ASSET_VO_INVALID, "The Asset VO is null!" },
			{ ERROR_CODE.ASSET_LOAD_PROXY_INVALID, "The Asset Load Proxy is null!" },
			{ ERROR_CODE.NOT_LOADED, "The asset was assumed loaded, but isn't!"},
		};

		// Attempts to return the id of the AssetLoadProxy that the failure occurred in.
		// If the id isn't available, it will return -1.
		public int AssetLoadProxyId
		{
			get { return assetLoadProxyId; }
		}

		public int Code
		{
			get { return code; }
		}

		public string AssetKey
		{
			get { return assetKey; }
		}

		public string Message
		{
			get
			{
				if (!string.IsNullOrEmpty(msg))
				{
					return msg;
				}

				// TryGetValue writes into the msg field, so later calls return the cached default
				// directly. On a miss msg becomes null and the empty string is returned.
				if (errorCodeToDefaultMsgMap.TryGetValue((ERROR_CODE)code, out msg))
				{
					return msg;
				}

				return string.Empty;
			}
		}

		private string msg;
		private int code;
		private string assetKey;
		/// <summary>
		/// -1 when the failure is not tied to a proxy.
		/// </summary>
		private int assetLoadProxyId = -1;

		public AssetLoadError(int assetLoadProxyId, int errorCode, string assetKey = null, string errorMessage = null)
		{
			this.assetLoadProxyId = assetLoadProxyId;
			this.code = errorCode;
			this.assetKey = assetKey;
			this.msg = errorMessage;
		}
	}

	/// <summary>
	/// Asset Load Proxy helper class used when loading assets
	/// and dispatching the success/failure callbacks
	/// </summary>
	public class AssetLoadProxy
	{
		private int loadId;
		private bool isLoaded;

		// The list of assets that this proxy will load, that have not been resolved yet
		private Dictionary<string, AssetVO> assetsLeftToLoadMap;
		/// <summary>
		/// Number of registered assets per bundle ID. For example, two assets in bundle "b" give {
		/// "b": 2 }.
		/// </summary>
		private Dictionary<string, int> assetBundleReferences;
		private static Logger logger = gs.LoggerFactory.GetLogger<AssetLoadProxy>();
		private List<string> assetKeys = new List<string>();

		public List<string> AssetKeys
		{
			get { return assetKeys; }
			set { assetKeys = value; }
		}
		public Action<AssetLoadProxy> SuccessCallback;
		public Action<AssetLoadError> FailureCallback;

		public AssetLoadProxy(int loadId)
		{
			this.loadId = loadId;
			this.assetsLeftToLoadMap = new Dictionary<string, AssetVO>();
			this.assetBundleReferences = new Dictionary<string, int>();
			// Start time for the elapsed seconds recorded per asset and for the whole load.
			LoadStartingTime = DateTime.Now;
			SessionProfiler.RecordSample("Asset Proxy Start (" + loadId + ")");
		}

		/// <summary>
		/// Register a new asset to load, matching an ID with an AssetVO and 
		/// incrementing the reference count of the bundle last used by that asset ID
		/// </summary>
		/// <param name="assetVO"></param>
		public void RegisterAssetToLoad(AssetVO assetVO)
		{
			// A duplicate ID is logged and ignored, and its bundle count is not incremented a
			// second time.
			if (assetsLeftToLoadMap.ContainsKey(assetVO.Id))
			{
				logger.Error("Asset with id: {0} has already been registered to load!", assetVO.Id);
				return;
			}

			assetsLeftToLoadMap.Add(assetVO.Id, assetVO);
			if (assetBundleReferences.ContainsKey(assetVO.BundleId))
			{
				assetBundleReferences[assetVO.BundleId] = assetBundleReferences[assetVO.BundleId] + 1;
			}
			else
			{
				assetBundleReferences.Add(assetVO.BundleId, 1);
			}
		}

		/// <summary>
		/// Marks the asset with the given ID as loaded and removes it from
		/// the assets left to load. If all the assets have been loaded
		/// the load complete sequence is executed.
		/// </summary>
		/// <param name="assetKey"></param>
		public void MarkAssetAsLoaded(string assetKey)
		{
			if (assetsLeftToLoadMap.ContainsKey(assetKey))
			{
                SessionProfiler.RecordSample("Asset Loaded (" + assetKey + ") : " + (DateTime.Now - LoadStartingTime).TotalSeconds.ToString("N2") + "s");
				assetsLeftToLoadMap.Remove(assetKey);
			}
			else
			{
				logger.Error("Asset with id: {0} could not be found!", assetKey);
			}

			// Checked even when the key was not found. Once the map is empty, every further call
			// runs LoadingComplete again.
			if (assetsLeftToLoadMap.Count == 0)
			{
				LoadingComplete();
			}
		}

		public void LoadingComplete()
		{
			IsLoaded = true;
			LoadEndTime = DateTime.Now;
			SessionProfiler.RecordSample("Assets Loaded Id : " + loadId + " in " + (LoadEndTime - LoadStartingTime).TotalSeconds.ToString("N2") + "s");
			if (SuccessCallback != null)
			{
				SuccessCallback(this);
			}
			// Cleared after the call so a repeated completion does not invoke success again.
			// IsLoaded stays true.
			SuccessCallback = null;
		}

		/// <summary>
		/// Dispatch an AssetLoadError with the given code and optional message via the failure callback
		/// </summary>
		/// <param name="code"></param>
		/// <param name="assetKey"></param>
		/// <param name="customMessage"></param>
		/// <param name="log"></param>
		public AssetLoadError DispatchError(AssetLoadError.ERROR_CODE code, string assetKey = null, string customMessage = null, bool log = true)
		{
			// The enum is stored as int; Message casts it back to look up the default text.
			var assetFailure = new AssetLoadError(loadId, (int)code, assetKey, customMessage);

			if (log)
			{
				logger.Error(assetFailure.Message);
			}

			// FailureCallback is not cleared, so it fires for every dispatched error. The error is
			// returned whether or not a callback is set.
			if (FailureCallback != null)
			{
				FailureCallback(assetFailure);
			}

			return assetFailure;
		}

		// ====================================================================
		// Properties
		// ====================================================================

		public DateTime LoadStartingTime { get; set; }
		public DateTime LoadEndTime { get; set; }

		public int LoadId
		{
			get
			{
				return loadId;
			}
			set
			{
				loadId = value;
			}
		}

		public bool IsLoaded
		{
			get
			{
				return isLoaded;
			}
			set
			{
				isLoaded = value;
			}
		}

		public Dictionary<string, AssetVO> AssetsLeftToLoadMap
		{
			get
			{
				return assetsLeftToLoadMap;
			}
		}

		public Dictionary<string, int> AssetBundleReferences
		{
			get
			{
				return assetBundleReferences;
			}
		}
	}
}
