/*
 * Loads Unity assets by key, described by a manifest read from Resources, either from Resources or
 * through a registered remote bundle loader, and keeps track of which callers hold which assets.
 * It is a lazily found or created singleton component, and it must be initialised before the other
 * calls work; many public methods log and return null or false while the manifest is invalid.
 * Every load or retain call takes a new id from a static counter and records a two-way map between
 * that id and its asset keys. UnloadAssets releases one id and unloads an asset once no id still
 * refers to it. Async loads hand back an AssetLoadProxy, merge concurrent requests for one asset
 * into a single underlying load through assetLoadRequests, and report results through end-of-frame
 * coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.Profiling;
using UnityEngine;
using gs.log;

namespace Core.AssetManager
{
	public class AssetManager : MonoBehaviour
	{
        /// <summary>
        /// Static counter that is post-incremented by each load or retain call, so ids start at 0
        /// and increase. Because it is static, the count carries on across re-initialisation of the
        /// manager.
        /// </summary>
        private static int currentLoadId = 0;
        
        /// <summary>
        /// Cached singleton. It is set only by the Instance getter.
        /// </summary>
        private static AssetManager instance = null;
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AssetManager>();
        /// <summary>
        /// Resources path passed to Resources.Load&lt;TextAsset&gt;, so it has no file extension.
        /// </summary>
        public const string EMBEDDED_ASSET_MANIFEST_PATH = "Manifest/AssetManifest";

        /// <summary>
        /// Delay before a remote request handle is freed by DelayedFreeRequestHandle.
        /// </summary>
        private const float ASSET_HANDLE_CACHE_TTL_SECONDS = 2.0f;

        /// <summary>
        /// Loaded assets, keyed by assetVO.Id as written by CreateAsset. FindAsset, HasAsset and
        /// Get treat presence here as "loaded". Entries are removed only by UnloadAssets or
        /// Dispose.
        /// </summary>
        private Dictionary<string, Asset> assetMap;
        /// <summary>
        /// For each load id, a copy of the keys it requested. UnloadAssets reads this to know which
        /// keys to release.
        /// </summary>
        private Dictionary<int, List<string>> loadIdToAssetKeysMap;
        /// <summary>
        /// Reverse of loadIdToAssetKeysMap, and it acts as a reference list. For example, if ids 3
        /// and 7 both hold "Hero", releasing 3 leaves [7] and the asset stays; releasing 7 empties
        /// the list, so the asset is unloaded.
        /// </summary>
        private Dictionary<string, List<int>> assetKeyToLoadIdsMap;
        /// <summary>
        /// Proxies from the async load paths only; the sync and retain proxies are never added.
        /// ProcessActiveLoadProxies removes the entries whose IsLoaded is true.
        /// </summary>
        private List<AssetLoadProxy> activeAssetLoadProxies;
        private BaseRemoteAssetLoader remoteAssetLoader;
        /// <summary>
        /// Holds the embedded manifest and any remote manifest. It is null before Init and after
        /// Dispose.
        /// </summary>
        private AssetManifestVO assetManifestVO;
        /// <summary>
        /// In-flight load requests per asset id, shared by the Resources and bundle async paths.
        /// The first request for an id starts the real load and later ones join it. The field is
        /// created with the object, and Dispose does not reset it.
        /// </summary>
        private Dictionary<string, List<AssetLoadRequest>> assetLoadRequests = new Dictionary<string, List<AssetLoadRequest>>();

		/// <summary>
		/// Looks for a GameObject named "AssetManager" and uses its component. If there is no such
		/// object, or it lacks the component, a new GameObject with that name is created.
		/// Initialisation runs only on the call that first assigns the static field.
		/// </summary>
		public static AssetManager Instance
		{
			get
			{
                if (instance == null)
				{
					var foundInstance = GameObject.Find("AssetManager");

					if (foundInstance != null)
					{
						instance = foundInstance.GetComponent<AssetManager>();
					}

					if (instance == null)
					{
						instance = new GameObject("AssetManager").AddComponent<AssetManager>();
					}

					instance.InitFromResources();
				}

				return instance;
			}
		}

		/// <summary>
		/// Thin static wrappers over the class logger at debug, warn and error level. The format
		/// and args are passed through unchanged.
		/// </summary>
		public static void Log(string format, params object[] args)
		{
			logger.Debug(format, args);
		}
		
		public static void LogWarning(string format, params object[] args)
		{
			logger.Warn(format, args);
		}
		
		public static void LogError(string format, params object[] args)
		{
            logger.Error(format, args);
		}

        /// <summary>
        /// Reads the manifest text from Resources and passes it to Init. If the TextAsset is
        /// missing, it logs an error and returns before Init, so the manager has no manifest and
        /// AssetManifestValid stays false.
        /// </summary>
        private void InitFromResources()
        {
            TextAsset data = Resources.Load<TextAsset>(EMBEDDED_ASSET_MANIFEST_PATH);

            if (data == null)
            {
                LogError("Could not load Asset Manifest from path: '{0}'", EMBEDDED_ASSET_MANIFEST_PATH);
                return;
            }

            Init(data.text);
        }

		/// <summary>
		/// Dispose runs first, so re-initialising unloads every asset and drops the remote loader
		/// before the new manifest is parsed.
		/// </summary>
		private void Init(string embeddedManifestData)
		{
            Dispose();

			assetManifestVO = new AssetManifestVO();
            assetManifestVO.EmbeddedManifest = EmbeddedManifestVO.Deserialize(embeddedManifestData);

            // On a parse failure the method returns before the maps are created.
            // AssetManifestValid then reports false because EmbeddedManifest is null.
            if (assetManifestVO.EmbeddedManifest == null)
            {
                LogError("Could not initialize AssetManager because the EmbeddedManifest data could not be deserialized!");
                return;
            }

            // The bundle map is rebuilt after every change to the embedded or remote manifest; the
            // remote manifest loaders below do the same.
            assetManifestVO.UpdateBundleMap();

            // The maps are created only after the manifest has been validated. Code that passes
            // the AssetManifestValid check can therefore rely on them being set after Init.
            assetMap = new Dictionary<string, Asset>();
            loadIdToAssetKeysMap = new Dictionary<int, List<string>>();
            assetKeyToLoadIdsMap = new Dictionary<string, List<int>>();
			
			activeAssetLoadProxies = new List<AssetLoadProxy>();            
		}

        /// <summary>
        /// Stops and disposes the remote loader, disposes the manifest, unloads every loaded asset,
        /// and clears and nulls the tracking maps. It does not touch assetLoadRequests or
        /// currentLoadId.
        /// </summary>
        private void Dispose()
        {
            UnRegisterRemoteAssetLoader();

            if (assetManifestVO != null)
                assetManifestVO.Dispose();
            assetManifestVO = null;

            if (assetMap != null)
            {
                foreach (Asset asset in assetMap.Values)
                {
                    asset.Unload();
                }
                assetMap.Clear();
            }
            assetMap = null;

            if (loadIdToAssetKeysMap != null)
                loadIdToAssetKeysMap.Clear();
            loadIdToAssetKeysMap = null;

            if (assetKeyToLoadIdsMap != null)
                assetKeyToLoadIdsMap.Clear();
            assetKeyToLoadIdsMap = null;

            if (activeAssetLoadProxies != null)
                activeAssetLoadProxies.Clear();
            activeAssetLoadProxies = null;
        }

        /*************************************************************************/
        /*  REMOTE ASSET LOADER                                                  */
        /*************************************************************************/

        /// <summary>
        /// Registers a new remote asset loader object.
        /// The previous object will be removed, if one exists.
        /// </summary>
        public void RegisterRemoteAssetLoader(BaseRemoteAssetLoader remoteAssetLoader)
        {
            // The previous loader is stopped and disposed before the new one is stored. Passing
            // the loader that is already registered therefore stops and disposes it before storing
            // it again.
            UnRegisterRemoteAssetLoader();
            this.remoteAssetLoader = remoteAssetLoader;
        }

        /// <summary>
        /// Unregisters the remote asset loader object and disposes of it.
        /// </summary>
        public void UnRegisterRemoteAssetLoader()
        {
            // The field is nulled after disposal, so a second call does nothing.
            if (remoteAssetLoader != null)
            {
                remoteAssetLoader.Stop();
                remoteAssetLoader.Dispose();
                remoteAssetLoader = null;
            }
        }

        /// <summary>
        /// Gets the remote asset loader object.
        /// </summary>
        public BaseRemoteAssetLoader RemoteAssetLoader
        {
            get
            {
                return remoteAssetLoader;
            }
        }

        /*************************************************************************/
        /*  LOADING                                                              */
        /*************************************************************************/

        /// <summary>
        /// Attempts to synchronously load an asset.
        /// Note: This suspends the main thread until the load operation has completed!
        /// </summary>
        public SyncAssetLoadResult LoadAssetSync(string assetKey)
        {
            // The id is taken and mapped before any validation, so even a failed call leaves a
            // mapping behind. The AssetLoadError carries loadId, which the caller can pass to
            // UnloadAssets.
            int loadId = currentLoadId++;
            
            //Track the assets that are linked to the load id
            List<string> assetKeys = new List<string> { assetKey };

            // Keep the reference to this AssetLoadProxy without putting it in the active load proxies
            AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId)
            {
                LoadId = loadId,
                IsLoaded = false,
                AssetKeys = assetKeys
            };

            MapLoadIdToAssetKeys(loadId, assetKeys);

            // Builds a failure result with a null proxy and an error that carries this call's
            // loadId and assetKey.
            Func<AssetLoadError.ERROR_CODE, SyncAssetLoadResult> failResult = delegate(AssetLoadError.ERROR_CODE errorCode)
            {
                return new SyncAssetLoadResult(null, new AssetLoadError(loadId, (int)errorCode, assetKey));
            };
            
            if (string.IsNullOrEmpty(assetKey))
            {
                return failResult(AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID);
            }

            if (!AssetManifestValid)
            {
                return failResult(AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID);
            }

            AssetVO assetVO = GetAssetVO(assetKey);
            if (assetVO == null)
            {
                return failResult(AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING);
            }

            // If the asset is already loaded, no load happens and the result carries a null error.
            // The new id still refers to the key, so the asset stays loaded until this id is also
            // released.
            Asset asset = FindAsset(assetKey);
            if (asset == null)
            {
                // The asset is registered on the proxy and then loaded immediately on this thread.
                // Both sync loaders return null on success or an AssetLoadError on failure.
                assetLoadProxy.RegisterAssetToLoad(assetVO);
                if (assetVO.IsResource)
                {
                    return new SyncAssetLoadResult(assetLoadProxy, LoadAssetFromResourcesSync(assetVO, assetLoadProxy));
                }
                else
                {
                    return new SyncAssetLoadResult(assetLoadProxy, LoadAssetFromAssetBundleSync(assetVO, assetLoadProxy));
                }
            }
            return new SyncAssetLoadResult(assetLoadProxy, null);
        }

        /// <summary>
        /// Retains already loaded assets under a new load id.
        /// Fails if any of the assets is not loaded.
        /// </summary>
        public SyncAssetLoadResult RetainAssets(List<string> assetKeys)
        {
            // Creates a proxy with IsLoaded already true, because nothing is loaded here; the call
            // only adds a reference to assets that are already in assetMap.
            int loadId = currentLoadId++;

            // Keep the reference to this AssetLoadProxy without putting it in the active load proxies
            AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId)
            {
                LoadId = loadId,
                IsLoaded = true,
                AssetKeys = assetKeys
            };

            // The mapping is made before validation and is not undone when validation fails. For
            // example, with keys ["A","B"] and B not loaded, the call returns NOT_LOADED for "B",
            // yet the id already refers to both keys, so the caller must still unload it.
            MapLoadIdToAssetKeys(loadId, assetKeys);

            foreach (string assetKey in assetKeys)
            {
                // The current key is copied into a local so the failure delegate reports the key
                // that failed.
                string failedAssetKey = assetKey;
                Func<AssetLoadError.ERROR_CODE, SyncAssetLoadResult> failResult = delegate(AssetLoadError.ERROR_CODE errorCode)
                {
                    return new SyncAssetLoadResult(null, new AssetLoadError(loadId, (int)errorCode, failedAssetKey));
                };

                if (string.IsNullOrEmpty(assetKey))
                {
                    return failResult(AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID);
                }

                if (!AssetManifestValid)
                {
                    return failResult(AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID);
                }

                AssetVO assetVO = GetAssetVO(assetKey);
                if (assetVO == null)
                {
                    return failResult(AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING);
                }

                Asset asset = FindAsset(assetKey);
                if (asset == null)
                {
                    return failResult(AssetLoadError.ERROR_CODE.NOT_LOADED);
                }
            }
            return new SyncAssetLoadResult(assetLoadProxy, null);
        }

        /// <summary>
        /// Attempts to asynchronously load an asset.
        /// </summary>
        public AssetLoadProxy LoadAssetAsync(string assetKey, Action<AssetLoadProxy> successCallback, Action<AssetLoadError> failureCallback = null, bool useResourcesPseudoSync = false)
        {
            // The proxy is added to activeAssetLoadProxies before any check. Failures found in
            // this method are reported through EndOfFrameLoadingFailure, which waits until the end
            // of the frame, so the failure callback does not run before this method returns.
            int loadId = currentLoadId++;

            // Create a load proxy object and immediately add it to the manager, so it can properly
            // track all the assets that will be loaded in as a result of loading this AseetLoadProxy object.
            AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId);
            assetLoadProxy.SuccessCallback = successCallback;
            assetLoadProxy.FailureCallback = failureCallback;
            assetLoadProxy.LoadId = loadId;
            assetLoadProxy.IsLoaded = false;

            if (!string.IsNullOrEmpty(assetKey))
            {
                assetLoadProxy.AssetKeys.Add(assetKey);
            }
            else
            {
                LogError("Asset key is null or empty!");
            }
            activeAssetLoadProxies.Add(assetLoadProxy);
            
            // Mapped even when validation fails below, so the caller releases this load with
            // UnloadAssets(proxy.LoadId) on either outcome.
            MapLoadIdToAssetKeys(loadId, new List<string> { assetKey });

            if (!AssetManifestValid)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID));
                return assetLoadProxy;
            }            
            
            if (string.IsNullOrEmpty(assetKey))
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID));
                return assetLoadProxy;
            }
            
            AssetVO assetVO = GetAssetVO(assetKey);
            if (assetVO == null)
            {
                StartCoroutine(EndOfFrameLoadingFailure(
                    assetLoadProxy,
                    AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING,
                    assetKey,
                    string.Format("No asset definition available for key: '{0}'!", assetKey)));
                return assetLoadProxy;
            }

            // An asset that is already loaded needs no work, and success is reported at the end of
            // the frame.
            Asset asset = FindAsset(assetKey);
            if (asset != null)
            {
                StartCoroutine(EndOfFrameLoadingSuccess(assetLoadProxy));
            }
            else
            {
                assetLoadProxy.RegisterAssetToLoad(assetVO);
                // Determine if asset is Resource based
                if (assetVO.IsResource)
                {
                    // Pseudo-sync calls the blocking Resources.Load inside a coroutine and
                    // finishes at the end of the frame. The async path instead shares a
                    // Resources.LoadAsync request with other callers.
                    if (useResourcesPseudoSync)
                    {
                        StartCoroutine(LoadAssetFromResourcesPseudoSync(assetVO, assetLoadProxy));
                    }
                    else
                    {
                        StartCoroutine(LoadAssetFromResourcesAsync(assetVO, assetLoadProxy));
                    }
                }
                else
                {
                    StartCoroutine(LoadAssetFromAssetBundleAsync(assetVO, assetLoadProxy));
                }
            }
            
            return assetLoadProxy;
        }

        /// <summary>
        /// Attempts to asynchronously load an array of Assets
        /// </summary>
        public AssetLoadProxy LoadAssetsAsync(List<string> assetKeys, Action<AssetLoadProxy> successCallback, Action<AssetLoadError> failureCallback = null, bool useResourcesPseudoSync = false)
        {
            int loadId = currentLoadId++;

            // Profiler sample marking entry to the batch load.
            SessionProfiler.RecordSample("AssetManager::LoadAssetsAsync:1");

			//Track the assets that are linked to the load id
            MapLoadIdToAssetKeys(loadId, assetKeys);

            // Create a load proxy object and immediately add it to the manager, so it can properly
			// track all the assets that will be loaded in as a result of loading this AseetLoadProxy object.
			AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId);
			assetLoadProxy.SuccessCallback = successCallback;
			assetLoadProxy.FailureCallback = failureCallback;
			assetLoadProxy.LoadId = loadId;
			assetLoadProxy.IsLoaded = false;
            
            // AssetKeys gets the keys only when the list is non-empty; otherwise an error is
            // logged and the empty-list check below schedules ASSET_KEY_INVALID.
            if (assetKeys != null && assetKeys.Count > 0)
            {
                assetLoadProxy.AssetKeys.AddRange(assetKeys);
            }
            else
            {
                LogError("Asset key list is null or empty!");
            }
            activeAssetLoadProxies.Add(assetLoadProxy);

            if (!AssetManifestValid)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID));
                return assetLoadProxy;
            }            
            
            if (assetKeys == null || assetKeys.Count == 0)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID));
                return assetLoadProxy;
            }
            
            // A key with no definition schedules its own failure and the loop continues, so the
            // other keys are still processed. For example, ["A","X","B"] with X undefined
            // schedules one failure for X and registers A and B if they are not loaded yet.
            for (int i = 0; i < assetKeys.Count; i++)
            {
                string assetKey = assetKeys[i];
                AssetVO assetVO = GetAssetVO(assetKey);
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(
                        assetLoadProxy,
                        AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING,
                        assetKey,
                        string.Format("No asset definition available for key: '{0}'!", assetKey)));
                    continue;
                }

                Asset asset = FindAsset(assetKey);
                if (asset != null)
                {
                    continue;
                }
                // Asset is not already loaded.  Add it to Asset Load Proxy
                else
                {
                    assetLoadProxy.RegisterAssetToLoad(assetVO);
                }
            }

            // Assets required by proxy are all loaded.
            if (assetLoadProxy.AssetsLeftToLoadMap.Count == 0)
            {
                StartCoroutine(EndOfFrameLoadingSuccess(assetLoadProxy));
            }
            // Start loading for assets registered to proxy
            else
            {
                // The values are copied into an array before any load starts. The load coroutines
                // call MarkAssetAsLoaded on this proxy, and iterating a snapshot keeps this loop
                // independent of any change that call makes to AssetsLeftToLoadMap.
                AssetVO[] assetVOs = new AssetVO[assetLoadProxy.AssetsLeftToLoadMap.Values.Count];
                int index = 0;
                foreach (AssetVO vo in assetLoadProxy.AssetsLeftToLoadMap.Values)
                {
                    assetVOs[index] = vo;
                    ++index;
                }
                for (int j = 0; j < assetVOs.Length; j++)
                {
                    AssetVO assetVO = assetVOs[j];
                    if (assetVO.IsResource)
                    {
                        if (useResourcesPseudoSync)
                        {
                            StartCoroutine(LoadAssetFromResourcesPseudoSync(assetVO, assetLoadProxy));
                        }
                        else
                        {
                            StartCoroutine(LoadAssetFromResourcesAsync(assetVO, assetLoadProxy));
                        }
                    }
                    else
                    {
                        StartCoroutine(LoadAssetFromAssetBundleAsync(assetVO, assetLoadProxy));
                    }
                }
            }
            
            return assetLoadProxy;
        }
        
        /// <summary>
        /// Attempts to unload all the assets that are tied to the LoadId.
        /// </summary>
        public void UnloadAssets(int loadId)
        {
            // UnloadAssets needs the tracking maps, which exist only after a successful Init.
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return;
            }
            
            List<string> assetKeys;
            // An id that is unknown, including one that was already unloaded, only logs a warning.
            // Releasing the same id twice therefore does nothing the second time.
            if (!loadIdToAssetKeysMap.TryGetValue(loadId, out assetKeys)) {
                LogWarning("Trying to unload assets from an unused asset load id.");
                return;
            }

            //Remove the loadId from the loadMap before we unload assets because unloading assets might cause LoadProxies to get dispatched
            //because a resource we are waiting for got unloaded and we are listening for the status on that resource.
            loadIdToAssetKeysMap.Remove(loadId);

            foreach (string assetKey in assetKeys)
            {
                List<int> assetLoadIdsForAsset;
                if(!assetKeyToLoadIdsMap.TryGetValue(assetKey, out assetLoadIdsForAsset)){
                    LogWarning("Asset missing from load handle map: '" + assetKey + "'");
                    continue;
                }

                // The id is removed from this key's reference list, and the asset is unloaded only
                // when the list becomes empty. An asset with no entry in assetMap, for example one
                // whose load failed, only logs a message.
                assetLoadIdsForAsset.Remove(loadId);
                if(assetLoadIdsForAsset.Count == 0){
                    assetKeyToLoadIdsMap.Remove(assetKey);
                    Asset asset;
                    if(assetMap.TryGetValue(assetKey, out asset)){
                        Log("Unloading asset: '" + assetKey + "'");
                        asset.Unload();
                        assetMap.Remove(assetKey);
                    }else{
                        Log("Trying to unload asset that is not loaded: '" + assetKey + "'");
                    }
                }

                //Handle unloading memory footprint items
                AssetVO assetVO = GetAssetVO(assetKey);
                // A key that is missing from the manifest only produces a warning here. The loop
                // moves to the next key either way.
                if (assetVO == null)
                {
                    LogWarning("Can't find asset def: '" + assetKey + "'");
                    continue;
                }
            }

            // Logs the remaining counts for the load-id map, the loaded assets and the active
            // proxies. It does not change any state.
            Log("Unloading complete");
            Log("Num Load Handles to Asset Keys: '" + loadIdToAssetKeysMap.Count + "'");
            Log("Num Loaded Assets: '" + assetMap.Count + "'");
            Log("Num Load Proxies: '" + activeAssetLoadProxies.Count + "'");
        }

		/// <summary>
        /// This method will attempt to instantiate an instance of the asset, if it is has been loaded.
        /// </summary>
        public T Instantiate<T>(string assetKey) where T : UnityEngine.Object
        {
            // Instantiation works only for assets that are already loaded. If the manifest is
            // invalid or the key is not in assetMap, it logs an error and returns null; otherwise
            // creation is delegated to Asset.Instantiate.
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }
            
            Asset asset = FindAsset(assetKey);
            if (asset == null)
            {
                LogError("Unable to locate asset with id: {0}", assetKey);
                return null;
            }
                       
            return asset.Instantiate<T>();
        }

        /// <summary>
        /// This method will attempt to instantiate an instance of the asset, if it is has been loaded.
        /// Same as Instantiate<T> but doesn't produce an error message if asset doesn't exist.
        /// </summary>
        /// <returns>True if asset has been instatiated</returns>
        public bool TryInstantiate<T>(string assetKey, out T instantiatedObject) where T : UnityEngine.Object
        {
            // Follows the same path as Instantiate but logs warnings instead of errors. The out
            // value stays null on every early return.
            instantiatedObject = null;

            if (!AssetManifestValid)
            {
                LogWarning("Asset Manifest is missing or invalid!");
                return false;
            }

            Asset asset = FindAsset(assetKey);
            if (asset == null)
            {
                LogWarning(string.Format("Unable to locate asset with id: {0}", assetKey));
                return false;
            }

            return asset.TryInstantiate(out instantiatedObject);
        }

        /// <summary>
        /// Returns true if the AssetManifest contains the asset key.
        /// </summary>
        public bool IsAsset(string assetKey)
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return false;
            }

            // Checks only the manifest, not whether the asset is loaded; use HasAsset for that.
            return assetManifestVO.EmbeddedManifest.Game.Assets.ContainsKey(assetKey);
        }

		/// <summary>
		/// Attempts to retrieve an asset def.  It should exists in all cases.
		/// </summary>
		public AssetVO GetAssetVO(string assetKey)
		{
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }
            
            // A key that is not in the manifest logs a warning and returns null. The callers treat
            // that null as ASSET_DEF_MISSING.
            if (!assetManifestVO.EmbeddedManifest.Game.Assets.ContainsKey(assetKey))
			{
				LogWarning(string.Format("Asset cannot be found: '{0}'", assetKey));
				return null;
			}
            
			return assetManifestVO.EmbeddedManifest.Game.Assets[assetKey];
		}
        
		/// <summary>
		/// Returns the asset instance if it has been loaded.  Returns null if not found.
		/// </summary>
		public Asset FindAsset(string assetKey)
		{
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }
            
            Asset asset = null;
            // A key that is not loaded leaves asset as null, so the method returns null.
            assetMap.TryGetValue(assetKey, out asset);
			return asset;
		}

        /// <summary>
        /// Returns the asset instance if it has been loaded.  Returns null if not found.
        /// </summary>
        public T Get<T>(string assetKey) where T : UnityEngine.Object
        {
            // Returns null when the asset is not loaded; otherwise the object comes from
            // Asset.Get<T>.
            Asset asset = FindAsset(assetKey);
            if (asset == null)
            {
                return null;
            }

            return asset.Get<T>(); ;
        }

        /// <summary>
        /// Determines if the asset has been loaded.
        /// </summary>
        public bool HasAsset(string assetKey)
        {
            return FindAsset(assetKey) != null;
        }

        /// <summary>
        /// Determines if the key is in the asset manifest, not necessarily if it is loaded.
        /// </summary>
        public bool ManifestHasKey(string assetKey)
        {
            // Unlike IsAsset, this skips the AssetManifestValid check, so it requires a manifest
            // that was initialised successfully.
            return assetManifestVO.EmbeddedManifest.Game.Assets.ContainsKey(assetKey);
        }

        /// <summary>
        /// Returns the asset instance if it has been loaded as an out parameter.
        /// Returns true if the asset was found, false otherwise.
        /// </summary>
        public bool TryFindAsset(string assetKey, out Asset asset)
        {
            // Returns false with asset set to null when the manifest is invalid or the key is not
            // loaded.
            asset = null;

            if (!AssetManifestValid)
            {
                LogWarning("Asset Manifest is missing or invalid!");
                return false;
            }

            return assetMap.TryGetValue(assetKey, out asset);
        }

        /// <summary>
        /// Attempts to find an loaded asset object with the given asset key and returns the object using the out parameter.
        /// Returns true if the asset was found and casted, false otherwise.
        /// </summary>
        public bool TryGet<T>(string assetKey, out T obj) where T : UnityEngine.Object
        {
            // Returns true only when the asset is loaded and Asset.Get<T> gives a non-null object.
            obj = null;
            Asset asset = FindAsset(assetKey);
            if (asset != null)
            {
                obj = asset.Get<T>();
            }

            return obj != null;
        }

		///////////////////////////////////////////////////////////////////////////////
		// PRIVATE METHODS
		///////////////////////////////////////////////////////////////////////////////
        
		private void ProcessActiveLoadProxies()
		{
			// Builds a flag per bundle id that is true only while every proxy that refers to that
			// bundle is loaded. The first proxy seeds the flag and any unfinished proxy sets it to
			// false. For example, bundle "b1" referred to by a loaded proxy P1 and an unfinished
			// proxy P2 ends up false.
			Dictionary<string, bool> bundlesInUse = new Dictionary<string, bool>();
			List<AssetLoadProxy> proxiesToRemove = new List<AssetLoadProxy>();

			for (int i = 0; i < activeAssetLoadProxies.Count; i++)
			{
				AssetLoadProxy proxy = activeAssetLoadProxies[i];
				foreach (string bundleId in proxy.AssetBundleReferences.Keys)
				{
					if (bundlesInUse.ContainsKey(bundleId))
					{
						bool isLoaded = bundlesInUse[bundleId];
						if (isLoaded && !proxy.IsLoaded) // Bundle IS loaded, load request is NOT loaded.
						{
							bundlesInUse[bundleId] = false;
						}
					}
					else
					{
						bundlesInUse.Add(bundleId, proxy.IsLoaded);
					}
				}
				
				// Finished proxies are collected here and removed only after the loop, so the list
				// is not changed while it is being indexed.
				if (proxy.IsLoaded)
				{
					proxiesToRemove.Add(proxy);
				}
			}
			
			foreach (string bundleId in bundlesInUse.Keys)
			{
				bool isLoaded = bundlesInUse[bundleId];
				if (isLoaded && bundleId != "[RESOURCE]")
				{
				}
			}
			
			// Loaded proxies leave the active list; the proxies that are still pending stay in it.
			for (int i = 0; i < proxiesToRemove.Count; i++)
			{
				activeAssetLoadProxies.Remove(proxiesToRemove[i]);
			}
		}

        /// <summary>
        /// Creates at most one Asset per assetVO.Id. If one already exists, it is returned and the
        /// new object is not stored.
        /// </summary>
        private Asset CreateAsset(AssetVO assetVO, UnityEngine.Object instantiationObject)
        {
            Asset asset = null;
            if (!assetMap.TryGetValue(assetVO.Id, out asset))
			{
				asset = new Asset(assetVO, instantiationObject);
				assetMap.Add(assetVO.Id, asset);
                return asset;
            }
            return asset;
        }
        
        /// <summary>
        /// Maps the asset keys to the load id so they can easily by looked up during the unload process.
        /// </summary>
        private void MapLoadIdToAssetKeys(int loadId, List<string> assetKeys){
            
            // The list is copied, so later changes to the caller's list do not affect what
            // UnloadAssets releases. Dictionary.Add throws if the id is already mapped; the
            // counter keeps ids distinct.
            loadIdToAssetKeysMap.Add(loadId, new List<string>(assetKeys));

            for(int i = 0; i < assetKeys.Count; i++){
                string assetKey = assetKeys[i];
                List<int> assetLoadIdsForAsset;
                if(!assetKeyToLoadIdsMap.TryGetValue(assetKey, out assetLoadIdsForAsset)){
                    assetKeyToLoadIdsMap.Add(assetKey, new List<int> { loadId });
                }
                else
                {
					// A key that appears twice in one request adds the id only once, so one
					// UnloadAssets call releases it. For example, ["A","A"] under id 4 gives A the
					// list [4].
					if(!assetLoadIdsForAsset.Contains(loadId))
                    {
						assetLoadIdsForAsset.Add(loadId);
					}
                }
            }
        }

		private IEnumerator LoadAssetFromResourcesPseudoSync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
		{
			if (assetVO == null || assetLoadProxy == null)
			{
				if (assetVO == null)
				{
					StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
				}
				if (assetLoadProxy == null)
				{
					StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }
				yield break;
			}
            
            SessionProfiler.RecordSample(string.Format("Resources.Load Start {0}", assetVO.Id));
			// Blocking load. It runs before the first yield, so it completes during the
			// StartCoroutine call.
			UnityEngine.Object assetObject = Resources.Load(assetVO.Path);
			SessionProfiler.RecordSample(string.Format("Resources.Load End {0}", assetVO.Id));
			
			if (assetObject != null)
			{
                CreateAsset(assetVO, assetObject);
			}
			else
			{
				// A failed load schedules the failure callback but does not return early. The
				// asset is still marked as handled below, so the proxy's remaining work can drain.
				StartCoroutine(EndOfFrameLoadingFailure(
					assetLoadProxy,
					AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
					assetVO.Id,
					string.Format("Could not load asset '{0}' from Resources!", assetVO.Id)));
			}

			// Waits until the end of the frame before marking the asset, so completion lands at
			// the same point in the frame as a failure scheduled above.
			yield return new WaitForEndOfFrame();

            assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
            // Once the proxy reports IsLoaded, the active proxies are processed and finished ones
            // are removed.
            if (assetLoadProxy.IsLoaded)
            {
                ProcessActiveLoadProxies();
            }

            // Records a profiling marker with the asset id and path.
            TimerUtils.Record("PROFILE:LoadAssetFromResourcesPseudoSync:End2:"+assetVO.Id+" "+assetVO.Path);
		}

        /// <summary>
        /// Returns null on success, after creating the asset and marking it on the proxy. On
        /// failure it returns an error and the proxy is not marked.
        /// </summary>
        private AssetLoadError LoadAssetFromResourcesSync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
            SessionProfiler.RecordSample(string.Format("load start {0}", assetVO.Id));
            UnityEngine.Object assetObject = Resources.Load(assetVO.Path);
            SessionProfiler.RecordSample(string.Format("load end {0}", assetVO.Id));
            
            if (assetObject != null)
            {
                CreateAsset(assetVO, assetObject);
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

            }
            else
            {
                return new AssetLoadError(
                    assetLoadProxy.LoadId,
                    (int)AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
                    assetVO.Id,
                    string.Format("Could not load asset '{0}' from Resources!", assetVO.Id));
            }

            SessionProfiler.RecordSample(string.Format("method end {0}", assetVO.Id));
            return null;
        }

        private IEnumerator LoadAssetFromResourcesAsync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
		{
			SessionProfiler.RecordSample(string.Format("{0}", assetVO.Id));
			
			if (assetVO == null || assetLoadProxy == null)
			{
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
                }
                if (assetLoadProxy == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }
				yield break;
			}
			
			// Joins or starts the shared Resources load for this asset id. The yield resumes once
			// CompleteAssetLoadRequests completes the request.
			AssetLoadRequest assetRequest = RequestAssetFromResourcesAsync(assetVO);

			yield return assetRequest;

			// A null asset schedules a failure but still falls through to MarkAssetAsLoaded. This
			// way a batch proxy still reaches IsLoaded even when some of its assets failed.
			if (assetRequest.asset == null)
			{
                StartCoroutine(EndOfFrameLoadingFailure(
					assetLoadProxy,
					AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
					assetVO.Id,
					string.Format("Could not load asset '{0}' from Resources!", assetVO.Id)));   
			}

			assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
			if (assetLoadProxy.IsLoaded)
			{
				ProcessActiveLoadProxies();
			}
		}

		private AssetLoadError LoadAssetFromAssetBundleSync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
		{
			// Bundled assets need a registered remote loader. Without one, the method returns
			// REMOTE_ASSET_LOADER_NOT_REGISTERED and nothing is loaded.
			if (remoteAssetLoader == null)
            {
                return new AssetLoadError(
                    assetLoadProxy.LoadId,
                    (int)AssetLoadError.ERROR_CODE.REMOTE_ASSET_LOADER_NOT_REGISTERED,
                    assetVO.Id,
                    string.Format("Could not load bundled asset '{0}'!", assetVO.Id));
            }

            SessionProfiler.RecordSample(string.Format("load start {0}", assetVO.Id));
            SyncBundledAssetLoadResult requestHandle = remoteAssetLoader.LoadAssetFromAssetBundleSync(assetVO);
            SessionProfiler.RecordSample(string.Format("load end {0}", assetVO.Id));

			// Success needs all three: Success set, a non-null handle, and a non-null asset.
			// Anything else returns ASSET_NOT_LOADABLE with the loader's error text.
			if (requestHandle.Success && requestHandle.RequestHandle != null && requestHandle.RequestHandle.Asset != null)
            {
                // In order to avoid re-entrant LoadAssetSync bugs:
                // Freeing this RequestHandle immediately causes the bundle to GetAsset again, leadin to double free
                // Keep it alive just a bit longer
                StartCoroutine(DelayedFreeRequestHandle(requestHandle.RequestHandle));

                // The Asset wraps the object taken from the request handle. That handle is freed
                // only after ASSET_HANDLE_CACHE_TTL_SECONDS.
                CreateAsset(assetVO, requestHandle.RequestHandle.Asset);
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
            }
            else
            {
                return new AssetLoadError(
                    assetLoadProxy.LoadId,
                    (int)AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
                    assetVO.Id,
                    requestHandle.Error);
            }

            SessionProfiler.RecordSample(string.Format("method end {0}", assetVO.Id));
            return null;
        }

        /// <summary>
        /// Frees the RequestHandle, but with a delay to allow time for the underlying asset
        /// </summary>
        private IEnumerator DelayedFreeRequestHandle(RemoteAssetRequest requestHandle)
        {
            // The remoteAssetLoader field is read when the wait ends, so the loader registered at
            // that moment does the freeing.
            yield return new WaitForSeconds(ASSET_HANDLE_CACHE_TTL_SECONDS);
            remoteAssetLoader.FreeAssetRequest(requestHandle);
        }

        /// <summary>
        /// Frees the RequestHandle, but with a delay to allow time for the underlying asset
        /// </summary>
        private IEnumerator DelayedFreeRequestHandle(RemoteBundleRequest requestHandle)
        {
            // Same delayed free as the overload above, but for bundle preload requests. It also
            // reads the loader registered when the wait ends.
            yield return new WaitForSeconds(ASSET_HANDLE_CACHE_TTL_SECONDS);
            remoteAssetLoader.FreeBundleRequest(requestHandle);
        }

        private IEnumerator LoadAssetFromAssetBundleAsync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
			// Without a remote loader, the failure is scheduled and the proxy is not marked for
			// this asset.
			if (remoteAssetLoader == null)
			{
				StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.REMOTE_ASSET_LOADER_NOT_REGISTERED));
				yield break;
			}
			
			if (assetVO == null || assetLoadProxy == null)
			{
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
                }
                if (assetLoadProxy == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }
				yield break;
			}

			// Joins or starts the shared bundle load for this asset id, in the same way as the
			// Resources path.
			AssetLoadRequest assetRequest = RequestAssetFromBundleAsync(assetVO);
            yield return assetRequest;

			// As on the Resources path, a failed asset is still marked as handled so the proxy can
			// finish.
			if (assetRequest.asset == null)
			{
				StartCoroutine(EndOfFrameLoadingFailure(
					assetLoadProxy,
					AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
					assetVO.Id,
					string.Format("Could not load asset '{0}' from Asset Bundle '{1}'!", assetVO.AssetName, assetVO.BundleId)));
			}

			assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
			if (assetLoadProxy.IsLoaded)
			{
				ProcessActiveLoadProxies();
			}
        }
		
		public IEnumerator EndOfFrameLoadingSuccess(AssetLoadProxy assetLoadProxy)
		{
			// Waits until the end of the frame before calling LoadingComplete, so callers always
			// get the proxy back before completion is signalled.
			yield return new WaitForEndOfFrame();
            if (assetLoadProxy != null)
            {
                assetLoadProxy.LoadingComplete();
            }
            else
            {
                LogError("AssetLoadProxy is null!");
            }
		}
		
		public IEnumerator EndOfFrameLoadingFailure(AssetLoadProxy assetLoadProxy, AssetLoadError.ERROR_CODE code, string assetKey = null, string customMessage = null, bool log = true)
		{
			// Also waits until the end of the frame. The code, key, message and log flag are
			// passed to the proxy's DispatchError.
			yield return new WaitForEndOfFrame();
            if (assetLoadProxy != null)
            {
                assetLoadProxy.DispatchError(code, assetKey, customMessage, log);
            }
            else
            {
                LogError("AssetLoadProxy is null!");
            }
		}

		private bool AssetManifestValid
		{
			get
			{
                // Checks the manifest chain down to the asset table. It does not check the
                // tracking maps; Init creates those only after this chain is valid.
                return assetManifestVO != null
                    && assetManifestVO.EmbeddedManifest != null
                    && assetManifestVO.EmbeddedManifest.Game != null
                    && assetManifestVO.EmbeddedManifest.Game.Assets != null;
			}
		}

        public void PreloadAssetBundlesAsync(List<string> bundleIds, Action successCallback, Action<string> failureCallback)
        {
            // Without a remote loader, the failure callback runs during this call, because a
            // coroutine runs synchronously until its first yield.
            StartCoroutine(PreloadAssetBundlesAsyncInternal(bundleIds, successCallback, failureCallback));
        }

        private IEnumerator PreloadAssetBundlesAsyncInternal(List<string> bundleIds, Action successCallback, Action<string> failureCallback)
        {
            if (remoteAssetLoader == null)
            {
                if (failureCallback != null)
                {
                    failureCallback.Invoke("Remote asset loader is not initialized!");
                }
                yield break;
            }

            // Asks the remote loader to preload the listed bundles, and resumes once that request
            // finishes.
            RemoteBundleRequest assetRequest = remoteAssetLoader.PreloadAssetBundlesAsync(bundleIds);
            yield return assetRequest;

            // Keep it alive just a bit longer
            StartCoroutine(DelayedFreeRequestHandle(assetRequest));

            // Reports isError through the failure callback and otherwise calls the success
            // callback; a null callback is skipped.
            if (assetRequest.isError)
            {
                if (failureCallback != null)
                {
                    failureCallback.Invoke(assetRequest.error);
                }
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback.Invoke();
                }
            }
            // The request is disposed here, even though a delayed FreeBundleRequest for it was
            // also scheduled above.
            assetRequest.Dispose();
        }

        public void LoadRemoteAssetManifest(string filename, Action successCallback, Action<string> failureCallback)
        {
            // Runs the remote manifest download as a coroutine. Like the preload call, a missing
            // loader calls the failure callback synchronously.
            StartCoroutine(LoadRemoteAssetManifestInternal(filename, successCallback, failureCallback));
        }
        
        private IEnumerator LoadRemoteAssetManifestInternal(string filename, Action successCallback, Action<string> failureCallback)
        {
            if (remoteAssetLoader == null)
            {
                if (failureCallback != null)
                {
                    failureCallback.Invoke("Remote asset loader is not initialized!");
                }
                yield break;
            }

            RemoteAssetManifestRequest manifestRequest = remoteAssetLoader.LoadAssetManifest(filename);
            yield return manifestRequest;

            if (manifestRequest.isError)
            {
                if (failureCallback != null)
                {
                    failureCallback.Invoke(manifestRequest.error);
                }
            }
            else
            {
                // The download's Data is parsed into a RemoteManifestVO. A null result means the
                // data could not be parsed.
                RemoteManifestVO json = RemoteManifestVO.Deserialize(manifestRequest.Data);
                if (json == null)
                {
                    LogError("Could not initialize AssetManager with DLC manifest because the json data is null or could not be parsed!");
                    if (failureCallback != null)
                    {
                        failureCallback.Invoke(manifestRequest.error);
                    }
                }
                else
                {
                    // The remote manifest is replaced only after a successful parse; the old one
                    // is disposed first. This code uses assetManifestVO without a validity check,
                    // so Init must have succeeded.
                    if (assetManifestVO.RemoteManifest != null)
                    {
                        assetManifestVO.RemoteManifest.Dispose();
                    }

                    assetManifestVO.RemoteManifest = json;
                    // The bundle map is rebuilt so the new remote manifest takes effect.
                    assetManifestVO.UpdateBundleMap();

                    if (successCallback != null)
                    {
                        successCallback.Invoke();
                    }
                }
            }
            // The manifest request is disposed on every path that reaches this point.
            manifestRequest.Dispose();
        }

        public bool TryLoadCachedRemoteAssetManifest(string filename)
        {
            // A synchronous version of the remote manifest load that reads from a local file path.
            // A missing file returns false without logging anything.
            if (!File.Exists(filename))
            {
                return false;
            }

            string manifestData = File.ReadAllText(filename);
            RemoteManifestVO json = RemoteManifestVO.Deserialize(manifestData);
            // If parsing fails, it logs an error, returns false, and keeps any existing remote
            // manifest.
            if (json == null)
            {
                LogError("Could not initialize AssetManager with DLC manifest because the json data is null or could not be parsed!");
                return false;
            }

            // The old remote manifest is disposed and replaced, then the bundle map is rebuilt.
            // Like the async path, this needs assetManifestVO to be non-null.
            if (assetManifestVO.RemoteManifest != null)
            {
                assetManifestVO.RemoteManifest.Dispose();
            }

            assetManifestVO.RemoteManifest = json;
            assetManifestVO.UpdateBundleMap();
            return true;
        }

        public AssetManifestVO AssetManifestVO
        {
            get
            {
                return assetManifestVO;
            }
        }

        /*************************************************************************/
        /*  INTERNAL METHODS, BUNDLES AND RESOURCES                              */
        /*************************************************************************/

        private AssetLoadRequest RequestAssetFromResourcesAsync(AssetVO assetVO)
        {
            // Merges concurrent loads of one asset. The first request for an id starts
            // LoadResourceAssetAsync on MonoBehaviourProxy.Instance rather than on this component,
            // and later requests only append. For example, two LoadAssetAsync calls for "Hero" in
            // the same frame cause one Resources.LoadAsync, and both requests complete together.
            List<AssetLoadRequest> requests;
            if (!assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                requests = new List<AssetLoadRequest>();
                assetLoadRequests.Add(assetVO.Id, requests);
            }
            
            if (requests.Count == 0)
            {
                MonoBehaviourProxy.Instance.StartCoroutine(LoadResourceAssetAsync(assetVO));
            }

            AssetLoadRequest request = new AssetLoadRequest();
            requests.Add(request);
            return request;
        }

        private IEnumerator LoadResourceAssetAsync(AssetVO assetVO)
        {
            SessionProfiler.RecordSample(string.Format("load start {0}", assetVO.Id));
            // Loads asynchronously. The result, which may be null, is handed to
            // CompleteAssetLoadRequests for every waiting request.
            ResourceRequest assetRequest = Resources.LoadAsync(assetVO.Path);
            yield return assetRequest;
            SessionProfiler.RecordSample(string.Format("load start {0}", assetVO.Id));
            CompleteAssetLoadRequests(assetVO, assetRequest.asset);
        }

        private AssetLoadRequest RequestAssetFromBundleAsync(AssetVO assetVO)
        {
            // Mirrors the Resources version and uses the same dictionary. A bundle request and a
            // Resources request for the same id would therefore join one list.
            List<AssetLoadRequest> requests;
            if (!assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                requests = new List<AssetLoadRequest>();
                assetLoadRequests.Add(assetVO.Id, requests);
            }

            if (requests.Count == 0)
            {
                MonoBehaviourProxy.Instance.StartCoroutine(LoadBundleAssetAsync(assetVO));
            }

            AssetLoadRequest request = new AssetLoadRequest();
            requests.Add(request);
            return request;
        }

        private IEnumerator LoadBundleAssetAsync(AssetVO assetVO)
        {
            SessionProfiler.RecordSample(string.Format("load start {0}", assetVO.Id));
            // The bundle load goes through whichever loader is registered when this coroutine
            // starts.
            RemoteAssetRequest assetRequest = remoteAssetLoader.LoadAssetFromAssetBundleAsync(assetVO);
            yield return assetRequest;
            
            // Keep it alive just a bit longer
            StartCoroutine(DelayedFreeRequestHandle(assetRequest));

            SessionProfiler.RecordSample(string.Format("load end {0}", assetVO.Id));
            // The asset is handed to the waiting requests. The handle is then disposed, even
            // though a delayed free is also scheduled for it.
            CompleteAssetLoadRequests(assetVO, assetRequest.Asset);

            assetRequest.Dispose();
        }
        
        private void CompleteAssetLoadRequests(AssetVO assetVO, UnityEngine.Object asset)
        {
            // An Asset is created only for a non-null object, but every waiting request is
            // completed either way. A failed load therefore resumes the callers with a null asset.
            if (asset != null)
            {
                CreateAsset(assetVO, asset);
            }
            List<AssetLoadRequest> requests;
            if (assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                foreach (AssetLoadRequest request in requests)
                {
                    request.SetAsset(asset);
                    request.Complete();
                }
                // The list is cleared and the key removed, so the next request for this id starts
                // a new load instead of joining a finished one.
                requests.Clear();
                assetLoadRequests.Remove(assetVO.Id);
            }
        }

        public bool IsAssetOnDevice(string assetId)
        {
            AssetVO assetVO = GetAssetVO(assetId);
            if (assetVO != null)
            {
                // An asset counts as on the device if its bundle is cached, or if its bundle id is
                // "[RESOURCE]". An empty bundle id or an unknown key returns false.
                if (!string.IsNullOrEmpty(assetVO.BundleId) && assetVO.BundleId != "[RESOURCE]")
                {                    
                    if (remoteAssetLoader == null)
                    {
                        LogError("RemoteAssetLoader could be found when trying locate assetId '{0}' in bundle '{1}'", assetId, assetVO.BundleId);
                        return false;
                    }
                    
                    // The remote loader decides whether the bundle is already cached.
                    return remoteAssetLoader.IsBundleCached(assetVO.BundleId);
                }
                else if (assetVO.BundleId == "[RESOURCE]")
                {
                    return true;
                }
            }
            return false;
        }

        public bool AreAssetsOnDevice(List<string> assetIds)
        {
            // Stops at the first asset that is not on the device, so an empty list returns true.
            foreach (string assetId in assetIds)
            {
                if (!IsAssetOnDevice(assetId))
                {
                    return false;
                }
            }
            return true;
        }
	}
}
