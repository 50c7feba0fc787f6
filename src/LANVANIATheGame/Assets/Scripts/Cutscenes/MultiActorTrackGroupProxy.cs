/*
 * Loads a list of assets asynchronously at Start, creates an instance of each one under the
 * sibling MultiActorTrackGroup, and gives the resulting transforms to that group as its actors.
 * Start keeps the returned AssetLoadProxy. OnAssetsLoaded acts only when the callback's proxy is
 * that stored one, and then CreateAndAttachAssets builds the actors. OnDestroy destroys the
 * created instances and unloads by the proxy's LoadId, so the assets list and the stored proxy are
 * state shared between loading and teardown.
 */
using System.Collections.Generic;
using CinemaDirector;
using UnityEngine;
using Core.AssetManager;

namespace Kitty.Cutscenes
{
    [RequireComponent(typeof(CinemaDirector.MultiActorTrackGroup))]
    public class MultiActorTrackGroupProxy : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        List<string> assetIds;

        [HideInInspector]
        [SerializeField]
        List<string> assetNames;

        AssetLoadProxy assetLoadProxy;

        CinemaDirector.MultiActorTrackGroup multiActorTrackGroup;
        [SerializeField]
        List<Transform> sourcePrefabs = new List<Transform>();

        List<Transform> assets = new List<Transform>();

        /*
         * Unity Functions
         */

        /**
         * Preemptively load the assets.
         */
        public void Start()
        {
            // With no ids nothing is loaded, the proxy stays null, and OnDestroy has nothing to
            // unload.
            if (assetIds.Count == 0)
            {
                return;
            }

            assetLoadProxy = 
                AssetManager.Instance.LoadAssetsAsync(assetIds, OnAssetsLoaded);
        }

        /**
         * Called when we are destroyed.
         */
        public void OnDestroy()
        {
            foreach (var item in assets)
            {
                if (item != null)
                {
                    Object.Destroy(item.gameObject);
                }
            }

            assets.Clear();

            if (assetLoadProxy != null)
            {
                // Unloading by the stored LoadId and then nulling the proxy means a later
                // OnAssetsLoaded for that load fails the match check and does nothing.
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

        /*
         * General Functions
         */

        void OnAssetsLoaded(AssetLoadProxy assetLoadProxy)
        {
            // A callback whose proxy is no longer the stored one, for example after OnDestroy
            // cleared it, is ignored, so no actors are created on a torn-down object.
            if (this.assetLoadProxy != assetLoadProxy)
            {
                return;
            }

            // Create Assets
            CreateAndAttachAssets();
        }

        void CreateAndAttachAssets()
        {
            for (int i = 0; i < assetIds.Count; i++)
            {
                string assetId = assetIds[i];
                // Ids that fail to produce an instance are skipped, so Actors can hold fewer
                // entries than assetIds.
                GameObject asset = AssetManager.Instance.Instantiate<GameObject>(assetId);

                if (asset != null)
                {
                    // Passing false keeps the instance's local position, rotation and scale
                    // relative to the track group instead of preserving its world placement.
                    asset.transform.SetParent(MultiActorTrackGroup.transform, false);
                    assets.Add(asset.transform);
                }
            }

            MultiActorTrackGroup.Actors = assets;
        }

        /*
         * Properties
         */

        /// <summary>
        /// Actor Id's to be materialized.
        /// </summary>
        public List<string> AssetIds
        {
            get
            {
                return assetIds;
            }

            set
            {
                assetIds = value;
            }
        }

        /// <summary>
        /// Names, used optionally for editor purposes. Not into code.
        /// </summary>
        public List<string> AssetNames
        {
            get
            {
                return assetNames;
            }

            set
            {
                assetNames = value;
            }
        }
        public MultiActorTrackGroup MultiActorTrackGroup
        {
            get
            {
                if (multiActorTrackGroup == null)
                {
                    multiActorTrackGroup = GetComponent<MultiActorTrackGroup>();
                }

                return multiActorTrackGroup;
            }
        }
        public List<Transform> SourcePrefabs
        {
            get
            {
                return sourcePrefabs;
            }
        }
    }
}
