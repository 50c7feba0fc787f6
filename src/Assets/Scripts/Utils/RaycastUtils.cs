/*
 * Static helpers that cast a physics ray of length int.MaxValue against a layer mask. The ray is
 * built from a screen position through the active camera or passed in directly. They return a hit
 * flag, the nearest component of a type on the hit object or its parents, a Placeable, or a grid
 * Cell.
 */
using System;

using Kitty.GameStates.World;
using Kitty.Managers;

using UnityEngine;

namespace Kitty.Utils
{
    public static class RaycastUtils
    {
        public static T RaycastMonobehaviour<T>(Vector2 position, int layerMask) where T : MonoBehaviour
        {
            // This local only fills the out parameter, and the hit is discarded.
            RaycastHit raycastHit = new RaycastHit();

            return RaycastMonobehaviour<T>(CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit, layerMask);
        }

        public static T RaycastMonobehaviour<T>(Ray ray, out RaycastHit raycastHit, int layerMask) where T : MonoBehaviour
        {
            return RaycastMonobehaviour_Internal<T>(ray, out raycastHit, layerMask);
        }

        private static T RaycastMonobehaviour_Internal<T>(Ray ray, out RaycastHit raycastHit, int layerMask) where T : MonoBehaviour
        {
            T monobehaviour = null;

            if (Physics.Raycast(ray, out raycastHit, int.MaxValue, layerMask))
            {
                // Walks from the hit transform up through its parents and returns the first T
                // found, or null if none is found.
                for (Transform t = raycastHit.transform; t != null; t = t.parent)
                {
                    T component = t.GetComponent<T>();
                    // The cast makes the check use UnityEngine.Object's equality, which also
                    // counts destroyed objects as null.
                    if ((UnityEngine.Object)component != null)
                    {
                        monobehaviour = component;
                        break;
                    }
                }
            }

            return monobehaviour;
        }

        public static Placeable RaycastPlaceable(Vector2 position)
        {
            RaycastHit raycastHit = new RaycastHit();

            // The mask ORs the bits of both layers, so a hit on either layer counts.
            return RaycastMonobehaviour<Placeable>(CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit, (1 << LayerMask.NameToLayer("Placeable")) | (1 << LayerMask.NameToLayer("MovingPlaceable")));
        }

        public static Placeable RaycastMovingPlaceable(Vector2 position)
        {
            RaycastHit raycastHit = new RaycastHit();

            // Only the MovingPlaceable layer is tested here.
            return RaycastMonobehaviour<Placeable>(CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit, (1 << LayerMask.NameToLayer("MovingPlaceable")));
        }

        public static Placeable RaycastPlaceable(Ray ray, out RaycastHit raycastHit)
        {
            return RaycastMonobehaviour<Placeable>(ray, out raycastHit, (1 << LayerMask.NameToLayer("Placeable")) | (1 << LayerMask.NameToLayer("MovingPlaceable")));
        }

        public static bool TryRaycastLayer(int layerMask, Vector2 position, out RaycastHit raycastHit)
        {
            return TryRaycastLayer(layerMask, CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit);
        }

        /// <summary>
        /// raycastHit is only meaningful when this returns true.
        /// </summary>
        public static bool TryRaycastLayer(int layerMask, Ray ray, out RaycastHit raycastHit)
        {
            return Physics.Raycast(ray, out raycastHit, int.MaxValue, layerMask);
        }

        public static Cell RaycastCell(Vector2 position)
        {
            RaycastHit raycastHit = new RaycastHit();

            return RaycastCell(CameraManager.ActiveCamera.Camera.ScreenPointToRay(position), out raycastHit);
        }

        public static Cell RaycastCell(Ray ray, out RaycastHit raycastHit)
        {
            // Only the Grid layer is tested, and the Grid component must be on the hit transform
            // itself rather than on a parent.
            if (Physics.Raycast(ray, out raycastHit, int.MaxValue, (1 << LayerMask.NameToLayer("Grid"))))
            {
                Grid grid = raycastHit.transform.GetComponent<Grid>();
                if (grid != null)
                {
                    // The as cast yields null when the cell at that point is not a Cell; a miss or
                    // a missing Grid also returns null.
                    return grid.GetCellAtWorldPosition(raycastHit.point) as Cell;
                }
            }

            return null;
        }
    }
}
