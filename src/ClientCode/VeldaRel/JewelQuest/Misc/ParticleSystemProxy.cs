/*
 * Stands in for a particle-system asset that is loaded on demand. Load or LoadAndPlay starts an
 * async asset load. OnParticleSystemLoaded then instantiates the system, moves this proxy under a
 * parent found by name, applies the stored pose and attaches the system as its child, either
 * playing it or leaving it stopped. These steps share the loading, loaded and playOnLoad flags and
 * the current load proxy. StopAndUnload, also run from OnDestroy and Dispose, destroys the
 * instance, releases the asset and resets the flags, so a later load can start over.
 */
#region

using Core;
using Core.AssetManager;
using UnityEngine;

#endregion

namespace Kitty.Misc
{
    public class ParticleSystemProxy : GameObjectProxy
    {
        #region Fields

        [SerializeField]
        private Transform particleSystemPrefab;

        [SerializeField]
        private Transform particleSystemProxyParent;

        /// <summary>
        /// Hidden serialized data: the names used to look up the parent, the asset identity, and
        /// the pose applied on load.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string particleSystemName;

        [SerializeField]
        [HideInInspector]
        private string particleSystemAssetId;

        [SerializeField]
        [HideInInspector]
        private string particleSystemAssetPath;

        [SerializeField]
        [HideInInspector]
        private string particleSystemProxyParentName;

        [SerializeField]
        [HideInInspector]
        private string commonAncestorName;

        [SerializeField]
        [HideInInspector]
        private Vector3 position;

        [SerializeField]
        [HideInInspector]
        private Quaternion rotation;

        [SerializeField]
        [HideInInspector]
        private Vector3 scale;

        /// <summary>
        /// Identifies the current load; callbacks for any other load are ignored.
        /// </summary>
        private Core.AssetManager.AssetLoadProxy assetLoadProxy;

        private ParticleSystem ps;

        private bool loading;

        private bool loaded;

        private bool playOnLoad;

        #endregion

        #region Public Properties

        public Transform ParticleSystemPrefab
        {
            get { return particleSystemPrefab; }
        }

        public Transform ParticleSystemProxyParent
        {
            get { return particleSystemProxyParent; }
            set { particleSystemProxyParent = value; }
        }

        public string ParticleSystemName
        {
            get { return particleSystemName; }
            set { particleSystemName = value; }
        }

        public string ParticleSystemAssetId
        {
            get { return particleSystemAssetId; }
            set { particleSystemAssetId = value; }
        }

        public string ParticleSystemAssetPath
        {
            get { return particleSystemAssetPath; }
            set { particleSystemAssetPath = value; }
        }

        public ParticleSystem ParticleSystem
        {
            get { return ps; }
        }

        public string ParticleSystemProxyParentName
        {
            get { return particleSystemProxyParentName; }
            set { particleSystemProxyParentName = value; }
        }

        public string CommonAncestorName
        {
            get { return commonAncestorName; }
            set { commonAncestorName = value; }
        }

        public Vector3 ParticleSystemProxyPosition
        {
            get { return position; }
            set { position = value; }
        }

        public Quaternion ParticleSystemProxyRotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 ParticleSystemProxyScale
        {
            get { return scale; }
            set { scale = value; }
        }

        #endregion

        #region GameObjectProxy implementation

        /// <summary>
        /// Returns false when there are no children, and true after destroying them all.
        /// </summary>
        public override bool Scrub()
        {
            if (transform.childCount == 0)
            {
                return false;
            }

            // destroy children in reverse order
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                // Counting down from the last index keeps the remaining indices valid, because
                // DestroyImmediate removes the child at once; counting up would skip every other
                // child.
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            return true;
        }

        #endregion

        #region MonoBehaviour

        public void OnDestroy()
        {
            StopAndUnload();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            StopAndUnload();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing while a load is pending or done. Otherwise it loads with playOnLoad
        /// cleared, so the system arrives stopped.
        /// </summary>
        public void Load()
        {
            if (loading || loaded)
            {
                return;
            }

            loading = true;
            playOnLoad = false;
            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(particleSystemAssetId, OnParticleSystemLoaded, null,
                                                                  false);
        }

        /// <summary>
        /// When already loaded, it just replays the instance. While a load is pending it returns
        /// without touching playOnLoad, so a pending Load still ends stopped.
        /// </summary>
        public void LoadAndPlay()
        {
            if (loading)
            {
                return;
            }

            if (loaded)
            {
                if (ps != null)
                {
                    ps.Play();
                }

                return;
            }

            loading = true;
            playOnLoad = true;
            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(particleSystemAssetId, OnParticleSystemLoaded, null,
                                                                  false);
        }

        /// <summary>
        /// After StopAndUnload clears the field, a late callback from the old load no longer
        /// matches and is dropped.
        /// </summary>
        private void OnParticleSystemLoaded(Core.AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // if this callback is no longer for our load ID, ignore it
            if (assetLoadProxy != this.assetLoadProxy)
            {
                return;
            }

            // instantiate a copy we can dispose of later
            GameObject clone = AssetManager.Instance.Instantiate<GameObject>(particleSystemAssetId);
            if (clone == null)
            {
                return;
            }

            // The clone must carry a ParticleSystem on its root; otherwise it is destroyed and
            // nothing is attached.
            ps = clone.GetComponent<ParticleSystem>();
            if (ps == null)
            {
                GameObject.Destroy(clone);
                clone = null;
                return;
            }

            // Takes this proxy's layer, so it is drawn by the same cameras.
            ps.gameObject.SetLayerRecursive(transform.gameObject.layer);

            // find parent
            Transform parent = particleSystemProxyParent;
            // Without a direct reference, the parent is looked up by name beneath an ancestor: the
            // one named CommonAncestorName, or the hierarchy root when that name is empty.
            if (parent == null)
            {
                Transform commonAncestor = string.IsNullOrEmpty(commonAncestorName)
                                               ? transform.root
                                               : transform.FindParentWithName(commonAncestorName, true);
                parent = commonAncestor.FindTransformWithName(particleSystemProxyParentName, true);
            }

            if (parent != null)
            {
                // It is this proxy that moves, not the clone. Its pose is then set, and the clone
                // becomes its child with its local pose kept, so the system follows the proxy.
                // Rotation is applied in world space, position and scale locally.
                transform.SetParent(parent, false);
            }

            transform.localPosition = ParticleSystemProxyPosition;
            transform.rotation = ParticleSystemProxyRotation;
            transform.localScale = ParticleSystemProxyScale;

            ps.transform.SetParent(transform, false);

            // play if flag is set
            if (playOnLoad)
            {
                ps.Play();
            }
            else
            {
                // playOnAwake is turned off before Stop, leaving the system idle until something
                // calls Play.
                ParticleSystem.MainModule main = ps.main;
                main.playOnAwake = false;

                ps.Stop();
            }

            loading = false;
            loaded = true;
        }

        /// <summary>
        /// Nulling the load proxy makes a pending load's callback stale, and clearing both flags
        /// lets Load or LoadAndPlay start fresh.
        /// </summary>
        public void StopAndUnload()
        {
            if (ps != null)
            {
                Destroy(ps.gameObject);
                ps = null;
            }

            if (assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }

            loading = false;
            loaded = false;
        }

        #endregion
    }
}
