/*
 * Loads a building repair effect asset asynchronously, instantiates it under this GameObject, and
 * later tears it down. Init starts the load and keeps the returned AssetLoadProxy. OnAssetLoaded
 * accepts only that same proxy, so a callback for a load that Dispose has already dropped is
 * ignored. StopVisualAndAutoDestroy stops the effect, waits its AutoDestructTime, then disposes
 * and destroys this component. If nothing has been instantiated yet, it does so at once.
 */
using Core.AssetManager;
using gs.log;
using System.Collections;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class BuildingRepairVisualProxy : MonoBehaviour
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingRepairVisualProxy>();
        private BuildingRepairVisual visual = null;
        private string assetId;
        private AssetLoadProxy assetLoadProxy;

        public void Init(string assetId)
        {
            if(string.IsNullOrEmpty(assetId))
            {
                logger.Error("Missing Asset Id");
                return;
            }

            this.assetId = assetId;
            this.assetLoadProxy = AssetManager.Instance.LoadAssetAsync(assetId, OnAssetLoaded);
        }

        public void Dispose()
        {
            //Unload the visual.
            if(this.visual != null)
            {
                UnityEngine.Object.Destroy(this.visual.gameObject);
                this.visual = null;
            }

            if(this.assetLoadProxy != null)
            {
                // Clearing the proxy after unloading makes a late OnAssetLoaded callback fail its
                // match check.
                AssetManager.Instance.UnloadAssets(this.assetLoadProxy.LoadId);
                this.assetLoadProxy = null;
            }
        }

        #region Events

        private void OnAssetLoaded(AssetLoadProxy assetLoadProxy)
        {
            if (assetLoadProxy == null || assetLoadProxy != this.assetLoadProxy)
            {
                return;
            }

            GameObject go = AssetManager.Instance.Instantiate<GameObject>(this.assetId);
            if (go == null)
            {
                logger.Error("Invalid asset id {0}", this.assetId);
                return;
            }
            // AddMissingComponent attaches BuildingRepairVisual only when the prefab lacks it.
            // SetParent with false keeps the prefab's local transform.
            this.visual = NGUITools.AddMissingComponent<BuildingRepairVisual>(go);
            this.visual.transform.SetParent(this.transform, false);
        }

        /// <summary>
        /// Stops the visual from playing and also destroys the window after the stop is complete.
        /// </summary>
        public void StopVisualAndAutoDestroy()
        {
            if (this.visual != null)
            {
                this.visual.StopVisuals();
                StartCoroutine(Destroy());
            }
            else
            {
                Dispose();
                // Destroy(this) removes only this component, not its GameObject.
                Destroy(this);
            }
        }

        private IEnumerator Destroy()
        {
            yield return new WaitForSeconds(this.visual.AutoDestructTime);
            Dispose();
            Destroy(this);
        }
        #endregion
    }
}
