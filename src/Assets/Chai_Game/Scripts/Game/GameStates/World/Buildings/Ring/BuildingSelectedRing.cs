/*
 * Manages one shared selection ring under a building. Get lazily instantiates a single static
 * instance, positions and scales it to the building size, and leaves it hidden in the Default
 * state. The first SetState call after that shows it. Each state chooses which sprite is visible
 * and the tint both sprites share. Return hides the shared instance instead of destroying it, so
 * the next Get reuses it.
 */
using gs;
using Pathfinding;
using UnityEngine;
using Core.AssetManager;

namespace Kitty.GameStates.World {
    public class BuildingSelectedRing : MonoBehaviour {
        public enum States { Default = 0, Active, Dragging, OverTarget, DraggingCantComplete }

        public const string ASSET_ID = "a0264a09d888449a7b4468458d56f67c";

        [SerializeField]
        private SpriteRenderer outerRing;
        [SerializeField]
        private SpriteRenderer ringWithStar;
        [SerializeField]
        private Animation anim;

        /// <summary>
        /// The lazily created shared instance that Get hands out and Return recognises.
        /// </summary>
        private static BuildingSelectedRing ring;

        private States currentState;

        #region Colors

        [SerializeField]
        private Color defaultColor = Color.white;
        [SerializeField]
        private Color draggingItemColor = new Color(0, 1, 0, 0.5f);
        [SerializeField]
        private Color overTargetColor = Color.green;
        [SerializeField]
        private Color draggingCantCompleteColor = Color.red;

        #endregion

        public static BuildingSelectedRing Get(Vector3 position, int size) {
            if (ring == null) {
                // Instantiated only on the first call, or after the shared object has been
                // destroyed; later calls reuse it.
                ring = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<BuildingSelectedRing>();
            }

            ring.Init(position, size);
            return ring;
        }

        private void Init(Vector3 position, int size) {
            transform.position = position;
            // Scale equals the size on every axis; for example, size 3 makes the ring three times
            // its prefab size.
            transform.localScale = new Vector3(size, size, size);
            SetState(States.Default);
            // Init leaves the ring hidden, and it becomes visible only when a caller next invokes
            // SetState.
            gameObject.SetActive(false);
        }

        public void SetState(States state) {
            currentState = state;
            UpdateView();
            // Any state change, including a change back to Default, makes the ring visible.
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }
        }

        private void UpdateView() {
            switch (currentState) {
                case States.Dragging:
                    ringWithStar.enabled = true;
                    outerRing.enabled = false;

                    SetColor(draggingItemColor);
                    break;
                case States.OverTarget:
                    ringWithStar.enabled = true;
                    outerRing.enabled = false;
                    SetColor(overTargetColor);
                    break;
                case States.Active:
                    ringWithStar.enabled = true;
                    outerRing.enabled = false;
                    SetColor(defaultColor);
                    break;
                case States.DraggingCantComplete:
                    ringWithStar.enabled = true;
                    outerRing.enabled = false;
                    SetColor(draggingCantCompleteColor);
                    break;
                // Default and any unlisted value show the plain outer ring, while every named
                // non-default state shows the star ring.
                default:
                    ringWithStar.enabled = false;
                    outerRing.enabled = true;
                    SetColor(defaultColor);
                    break;
            }
        }

        private void SetColor(Color color) {
            // Both renderers always share one colour, so whichever sprite a state enables already
            // has the right tint.
            ringWithStar.color = outerRing.color = color;
        }

        public static void Return(BuildingSelectedRing ringToDispose) {
            // Only the shared instance is hidden for reuse; any other ring passed here goes to
            // Destroy.
            if (ringToDispose != ring) {
                Destroy(ringToDispose);
            }
            else {
                ring.gameObject.SetActive(false);
            }
        }
    }
}
