using System.Collections.Generic;

using UnityEngine;

namespace Core
{
	/// <summary>
	/// Manages the keeping track of all the editor named ID linked objects
	/// in order to retrieve them at runtime using the agreed upon ID
	/// </summary>
	public static class ObjectIdManager
	{
		/// <summary>
		/// A dictionary of guid id's and their ObjectId objects
		/// </summary>
        static Dictionary<string, ObjectId> objectIdMap = new Dictionary<string, ObjectId>();
		
		/// <summary>
		/// Given a unique object id, returns the associated object
		/// </summary>
		public static ObjectId FindObjectId(string id)
		{
			// A null id makes the dictionary throw. A missing id returns null.
			ObjectId oid;
			objectIdMap.TryGetValue(id, out oid);
			return oid;
		}

		/// <summary>
		/// Helper function to find the associated component T on an ObjectId selected ID
		/// </summary>
		public static T FindComponentByObjectId<T>(string id, Transform root = null) where T : class
		{
			ObjectId oid = FindObjectId(id);

			// On a miss, the whole root subtree is registered, including objects with AutoRegister
			// off, and the lookup is retried once. Those registrations remain afterwards.
			if (oid == null && root != null)
			{
                RegisterObjects(root);

                oid = FindObjectId(id);
                if (oid == null)
                    return null;
            }
            else if (oid == null)
            {
				return null;
			}

			T foundComponent = oid.GetComponent<T>();
			if (foundComponent == null)
			{
				// Logged only. The null result is still returned to the caller.
				Debug.LogError("Unable to locate component '" + typeof(T).Name + "' on object '" + oid.name + "' with id : " + id);
			}

			return foundComponent;
		}
		
		/// <summary>
		/// Helper function to find the associated GameObject on an ObjectId selected ID
		/// </summary>
        public static GameObject FindGameObjectByObjectId(string id, Transform root = null)
		{
			ObjectId oid = FindObjectId(id);

			// This uses the same miss-then-rescan fallback as FindComponentByObjectId.
			if (oid == null && root != null)
			{
                RegisterObjects(root);

				oid = FindObjectId(id);
				if (oid == null)
					return null;
			}
			else if (oid == null)
			{
				return null;
			}

			return oid.gameObject;
		}

        /// <summary>
        /// For some ObjectId, add to our dictionary mapping Guids to actual ObjectIds
        /// </summary>
        public static void RegisterObject(ObjectId objectId)
        {
            // The last registration wins for a duplicate id. The earlier object stays in the scene
            // but cannot be looked up.
            objectIdMap[objectId.Id] = objectId;
        }

        /// <summary>
        /// Used to find the object id AND register any objects that are spawned during runtime
        /// </summary>
        public static void RegisterObjects(Transform root)
        {
            // Transform.transform is the transform itself, so the recursion walks the whole
            // subtree, inactive children included.
            if (root == null)
                return;

            ObjectId oid = root.GetComponent<ObjectId>();
            if (oid != null)
                RegisterObject(oid);

            foreach (Transform t in root.transform)
                RegisterObjects(t);
        }

        /// <summary>
        /// For some objectId, remove it 
        /// </summary>
        public static void UnregisterObject(ObjectId objectId)
        {
            // no ObjectId registered, so return
            if (!objectIdMap.ContainsKey(objectId.Id))
                return;

            // only remove it if this object is the one registered under the id
            if (objectIdMap[objectId.id] != objectId)
                return;

            // ok, can officaially remove it
            objectIdMap.Remove(objectId.id);
        }
	}
}
