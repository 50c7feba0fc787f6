/*
 * Exposes a camera assigned in the Inspector through a read-only Camera property.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Buildings.Spinner
{
    public class SpinnerCamera : MonoBehaviour
    {
        public Camera Camera => internalCamera;

        [SerializeField] private Camera internalCamera;
    }
}
