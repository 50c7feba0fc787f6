using System.Collections;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /*
        A tile that removes fog when colliding with layer "CloudPunchout"
        Placeables that collide with a punchout tile will have their fog of war effect removed.
    */
    public class FogOfWarPunchout : MonoBehaviour
    {
        private const string DEFAULT_OBJ_NAME = "FogOfWarPunchout";
        private const string DEFAULT_LAYER = "CloudPunchout";

        /// <summary>
        /// Builds a trigger box on the CloudPunchout layer under parent. Center and size are in the
        /// new object's local space.
        /// </summary>
        public static FogOfWarPunchout AttachDefault(Transform parent, Vector3 center, Vector3 size)
        {
            GameObject pGameObject = new GameObject(DEFAULT_OBJ_NAME, 
                typeof(FogOfWarPunchout), 
                typeof(BoxCollider), 
                typeof(Rigidbody)
            );
            pGameObject.layer = LayerMask.NameToLayer(DEFAULT_LAYER);
            // Passing false keeps the identity local transform, so the box is placed relative to
            // the parent's origin.
            pGameObject.transform.SetParent(parent, false);

            BoxCollider collider = pGameObject.GetComponent<BoxCollider>();
            collider.isTrigger = true;
            collider.center = center;
            collider.size = size;
            
            // Add a move constraint to trigger collision events.
            Rigidbody rigidBody = pGameObject.GetComponent<Rigidbody>();
            rigidBody.useGravity = false;
            // The kinematic body lets trigger events fire without gravity or physics moving the
            // punchout.
            rigidBody.isKinematic = true;

            return pGameObject.GetComponent<FogOfWarPunchout>();
        }

        /// <summary>
        /// Reset cloud active state to make collision events possible.
        /// </summary>
        public void Apply()
        {
            StartCoroutine(CoApply());
        }

        private void Start()
        {
            Apply();
        }

        /// <summary>
        /// Waits one physics step so OnTriggerEnter can fire for overlapping clouds, then
        /// deactivates the punchout so it stops removing anything later.
        /// </summary>
        private IEnumerator CoApply()
        {
            yield return new WaitForFixedUpdate();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fires off when a cloud is removed from this punchout.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            // Deactivates the object of any collider that enters while the punchout is active.
            other.gameObject.SetActive(false);
        }
    }
}
