/*
 * Exposes the camera, character container and two anchors that are assigned on the scene's
 * component, and toggles the scene camera. Init activates the camera's GameObject and Dispose
 * deactivates it, so callers bracket their use of the scene with these two calls.
 */
namespace Kitty.GameStates.World.UI.Feeding.Main {
    /// <summary>
    /// A scene in which the FeedingMenu will be presented.
    /// Contains will contain cat characters, some anchors, and a camera
    /// </summary>
    public class FeedingMenuScene : UnityEngine.MonoBehaviour {
        public const string SCENE_NAME = "FeedingUI";
        [UnityEngine.SerializeField()]
        private UnityEngine.Camera cam;
        [UnityEngine.SerializeField()]
        private UnityEngine.Transform characterContainer;
        [UnityEngine.SerializeField()]
        private UnityEngine.Transform spawnAnchor;
        [UnityEngine.SerializeField()]
        private UnityEngine.Transform counterAnchor;
        
        public UnityEngine.Camera Camera { get { return cam; } }
        
        public UnityEngine.Transform CharacterContainer { get { return characterContainer; } }
        
        public UnityEngine.Transform SpawnAnchor { get { return spawnAnchor; } }
        
        public UnityEngine.Transform CounterAnchor { get { return counterAnchor; } }
        
        public FeedingMenuScene () {}
        
        public void Init () {
            cam.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Deactivates rather than destroys the camera object, so a later Init can reuse it.
        /// </summary>
        public void Dispose () {
            cam.gameObject.SetActive(false);
        }
    }
}
