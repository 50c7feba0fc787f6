/*
 * Two IMarker implementations pair a string id with a Transform. ImportedMarker lives on a new
 * GameObject named after the id and keeps serialized references to the id and to another
 * transform. RuntimeMarker is a plain object whose Id and Transform can be set at any time.
 */
using gs;
using UnityEngine;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.GameStates.World
{
    public class ImportedMarker : MonoBehaviour, IMarker
    {
        [HideInInspector]
        [SerializeField]
        private string id;

        [HideInInspector]
        [SerializeField]
        private Transform proxiedTransform;

        
        #region Instantiation

        public static ImportedMarker Create(string id, Transform transform)
        {
            GameObject instance = new GameObject(id);
            ImportedMarker marker = instance.AddComponent<ImportedMarker>();
            marker.id = id;
            marker.proxiedTransform = transform;

            return marker;
        }

        #endregion


        #region Implementation

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Returns the transform handed to Create, not the transform of this marker's own
        /// GameObject.
        /// </summary>
        public Transform Transform
        {
            get { return proxiedTransform; }
        }

        #endregion
    }


    public class RuntimeMarker : IMarker
    {
        public string Id { get; set; }
        public Transform Transform { get; set; }
    }
}
