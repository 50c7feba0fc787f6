/*
 * Spawns a one-shot bonus effect from the asset manager under a given parent, and destroys it when
 * its animator reports its first completed animation. Instantiate places the clone, can raise its
 * UI widgets above a base depth, and samples its Animation. Awake hooks the AnimatorProxy that
 * RequireComponent guarantees is present.
 */
#region

using Core;
using Core.AssetManager;
using gs;
using Kitty.Utils;
using UnityEngine;

#endregion

namespace Kitty.GameStates.World.Doobers
{
    [RequireComponent(typeof(Kitty.Utils.AnimatorProxy))]
    public class DooberBonusFXController : MonoBehaviour
    {
        #region Fields

        public const string ASSET_ID = "CollectBonusFX";

        #endregion

        #region Public Static

        /// <summary>
        /// Returns null when the asset can't be instantiated or lacks this component. The parent is
        /// set without keeping world pose, and the position is then set in world space.
        /// </summary>
        public static DooberBonusFXController Instantiate(Transform parent, Vector3 position, int depth = -1)
        {
            DooberBonusFXController instance = null;

            GameObject go;
            if (AssetManager.Instance.TryInstantiate(ASSET_ID, out go))
            {
                instance = go.GetComponent<DooberBonusFXController>();
            }

            if (instance != null)
            {
                instance.transform.SetParent(parent, false);
                instance.transform.position = position;

                if (depth >= 0)
                {
                    // Depth is added rather than assigned, so layering inside the effect is kept.
                    // With depth 10, widgets at 0 and 3 end at 10 and 13. Inactive widgets are
                    // included.
                    UIWidget[] children = go.GetComponentsInChildren<UIWidget>(true);
                    foreach (UIWidget child in children)
                    {
                        child.depth += depth;
                    }
                }

                Animation anim = go.GetComponent<Animation>();
                if (anim != null)
                {
                    anim.Sample();
                }
            }

            return instance;
        }

        #endregion

        #region MonoBehaviour Callbacks

        private void Awake()
        {
            GetComponent<Kitty.Utils.AnimatorProxy>().AnimationComplete += OnAnimationComplete;
        }

        #endregion

        #region Event Handlers

        private void OnAnimationComplete(string anim)
        {
            GetComponent<Kitty.Utils.AnimatorProxy>().AnimationComplete -= OnAnimationComplete;
            Destroy(gameObject);
        }
        #endregion
    }
}
