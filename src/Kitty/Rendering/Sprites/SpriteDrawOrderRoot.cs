using System.Linq;
using UnityEngine;

namespace Kitty.Rendering.Sprites
{
    /// <summary>
    /// The root of the world's sprites: each frame it orders the sprite renderers under it by their distance from
    /// the camera, the farthest drawn first.
    /// </summary>
    public class SpriteDrawOrderRoot : MonoBehaviour
    {
        public static SpriteDrawOrderRoot Instance { get; private set; }

        public Camera Camera { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void LateUpdate()
        {
            if (Camera == null)
            {
                return;
            }
            Transform cameraTransform = Camera.transform;
            SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>()
                .OrderByDescending(s => Vector3.Dot(s.transform.position - cameraTransform.position, cameraTransform.forward))
                .ToArray();
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprites[i].sortingOrder = i;
            }
        }
    }
}
