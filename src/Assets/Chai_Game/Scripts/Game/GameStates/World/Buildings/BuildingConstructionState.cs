/*
 * Builds and tears down the construction placeholder shown over a building. Create maps a cell
 * width to a prefab asset id, instantiates it through the asset manager and returns its
 * BuildingConstructionState component, logging and returning null on any failure.
 * AnimateOutAndDestroy plays the shrink animation and destroys the object once the animator proxy
 * reports completion. GetAssetIds lists every id that Create can produce.
 */
using System.Collections.Generic;
using Core.AssetManager;
using gs;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings {
    /// <summary>
    /// Handles animating a construction state of varying sizes.
    /// </summary>
    public class BuildingConstructionState : MonoBehaviour {

        protected static gs.log.Logger logger = LoggerFactory.GetLogger<BuildingConstructionState>();

        private const string CONSTRUCTION_ASSET_ID_BASE = "BuildingConstruction{0}x{0}";
        private const int MIN_AXIS_SIZE = 3;
        private const int MAX_AXIS_SIZE = 4;
        private const string SHRINK_ANIM_NAME = "shrink";

        [SerializeField]
        private Animator animationController;

        [SerializeField]
        private AnimatorProxy animatorProxy;

        /// <summary>
        /// Animates the construction state out, and then destroys it.
        /// </summary>
        public void AnimateOutAndDestroy() {
            // The handler is attached before the animation starts and detaches itself in
            // OnAnimationComplete, so it runs once per call.
            animatorProxy.AnimationComplete += OnAnimationComplete;
            animationController.Play(SHRINK_ANIM_NAME);
        }

        private void OnAnimationComplete(string animationId) {
            animatorProxy.AnimationComplete -= OnAnimationComplete;
            GameObject.Destroy(gameObject);
        }

        public static BuildingConstructionState Create(int cellWidth) {
            string prefabAssetId = GetPrefabAssetId(cellWidth);

            if (string.IsNullOrEmpty(prefabAssetId)) {
                logger.Error("Invalid asset id for building construction state.");
                return null;
            }

            GameObject prefab = AssetManager.Instance.Instantiate<GameObject>(prefabAssetId);
            if (prefab == null) {
                logger.Error(string.Format("Cannot find building construction state with asset id {0}", prefabAssetId));
                return null;
            }

            BuildingConstructionState constructionState = prefab.GetComponent<BuildingConstructionState>();
            if (constructionState == null) {
                // The instance already exists in the scene, so it is destroyed before returning
                // null rather than left behind without its component.
                GameObject.Destroy(prefab);
                logger.Error(string.Format("building construction state with asset id {0} is missing component", prefabAssetId));
                return null;
            }

            return constructionState;
        }

        private static string GetPrefabAssetId(int cellWidth) {
            // Restrict the building sizes. 3x3 and 4x4 only right now because there is only art for those sizes
            cellWidth = Mathf.Clamp(cellWidth, MIN_AXIS_SIZE, MAX_AXIS_SIZE);

            // Widths are clamped to 3..4, so a width of 2 gives "BuildingConstruction3x3" and 6
            // gives "BuildingConstruction4x4"; {0} appears twice, so both axes use the same size.
            return string.Format(CONSTRUCTION_ASSET_ID_BASE, cellWidth);
        }

        public static List<string> GetAssetIds() {
            List<string> ids = new List<string>();

            // Walks the same 3..4 range that GetPrefabAssetId clamps to, so the list holds exactly
            // the ids Create can request.
            for (int i = MIN_AXIS_SIZE; i <= MAX_AXIS_SIZE; i++) {
                ids.Add(GetPrefabAssetId(i));
            }

            return ids;
        }
    }
}
