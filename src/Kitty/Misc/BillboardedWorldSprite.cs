/*
 * Turns a transform and its child sprites to face the active camera. Instances register with
 * BillboardedWorldSpriteManager on Start and unregister on destroy. UpdateTransform skips the turn
 * while every sprite renderer is off screen. ForceUpdateTransform turns whenever a camera exists.
 */
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Misc
{
    public class BillboardedWorldSprite : MonoBehaviour
    {
        public Transform CachedTransform =>
            cachedTransform == null
                ? cachedTransform = transform
                : cachedTransform;

        private Transform cachedTransform = null;

        private SpriteRenderer[] renderers;

        private void Start()
        {
            renderers = CachedTransform.GetComponentsInChildren<SpriteRenderer>();
            BillboardedWorldSpriteManager.Instance.Register(this);
            // The first update is forced so the starting orientation does not depend on
            // visibility.
            UpdateTransform(force: true);
        }

        private void OnDestroy()
        {
            BillboardedWorldSpriteManager.Instance.Unregister(this);
        }

        public void UpdateTransform(bool force = false)
        {
            var offscreenCount = 0;
            foreach (var r in renderers)
            {
                if (!r.isVisible)
                {
                    offscreenCount++;
                }
            }

            // For example, 3 renderers all off screen give 3 < 3, which is false, so there is no
            // turn. With no renderers found, only force turns the sprite.
            if ((force || offscreenCount < renderers.Length) &&
                CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
            {
                // Forward is set opposite to the camera's look direction, so the sprite's front
                // points back at the camera.
                CachedTransform.forward = -CameraManager.ActiveCamera.Camera.transform.forward;
            }
        }

        public void ForceUpdateTransform()
        {
            if (CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
            {
                CachedTransform.forward = -CameraManager.ActiveCamera.Camera.transform.forward;
            }
        }
    }
}
