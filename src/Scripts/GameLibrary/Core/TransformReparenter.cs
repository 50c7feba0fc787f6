/*
 * On Awake, reparents this object under the serialized parent, keeping world position if asked,
 * and optionally resets local scale to one.
 */
using UnityEngine;

namespace Core
{
    public class TransformReparenter : MonoBehaviour
    {
        [SerializeField] private Transform targetParent;
        [SerializeField] private bool resetScale = true;
        [SerializeField] private bool worldPositionStays = true;

        private void Awake ()
        {
            if (this.targetParent != null)
            {
                this.transform.SetParent (this.targetParent, this.worldPositionStays);

                if (this.resetScale) this.transform.localScale = Vector3.one;
            }
        }
    }
}
