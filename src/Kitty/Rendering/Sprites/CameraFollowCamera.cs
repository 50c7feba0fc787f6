using UnityEngine;

namespace Kitty.Rendering.Sprites
{
    /// <summary>
    /// A camera that keeps to another: each frame it takes the target camera's position, rotation and projection,
    /// so that what it draws lines up with the active camera's view.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraFollowCamera : MonoBehaviour
    {
        public Camera TargetCamera { get; set; }

        private void LateUpdate()
        {
            if (TargetCamera == null)
            {
                return;
            }
            Camera camera = GetComponent<Camera>();
            transform.position = TargetCamera.transform.position;
            transform.rotation = TargetCamera.transform.rotation;
            camera.orthographic = TargetCamera.orthographic;
            camera.orthographicSize = TargetCamera.orthographicSize;
            camera.fieldOfView = TargetCamera.fieldOfView;
        }
    }
}
