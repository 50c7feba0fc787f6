using System;

using UnityEngine;

namespace Core
{
	/// <summary>
	/// Gives an object a lookup id so it can be found at runtime
	/// through the ObjectIdManager
	/// </summary>
	[ExecuteInEditMode]
	public class ObjectId : MonoBehaviour
	{
		// the object id string
		[HideInInspector]
		public string id;

        /// <summary>
        /// This allows you to have something generate 
        /// its id instead of automatically registering with the scene. The Id
        /// MUST AlWAYS exist, but not all objects need it to be registered with
        /// the scene (ie - some objects are generated at run time and you will have
        /// the ID available to search for
        /// </summary>
        public bool AutoRegister = true;

		/// <summary>
		/// Object must register id and save in lookup dictionary
		/// </summary>
		void Awake()
		{
			// The field is serialized and Awake also runs in the editor, so an id generated once
			// is kept with the scene. Regeneration happens only when the id is empty.
			if (string.IsNullOrEmpty(id))
				GenerateId();
            
            // With AutoRegister off, the object can still be found later through the lookups that
            // accept a root.
            if (AutoRegister)
			    ObjectIdManager.RegisterObject(this);
		}
		
		/// <summary>
		/// Unregister ID
		/// </summary>
		void OnDestroy()
		{
			// The manager removes the entry only if this instance still owns the id.
			ObjectIdManager.UnregisterObject(this);
		}
		
		/// <summary>
		/// Generates a guid id for use
		/// </summary>
		public void GenerateId()
		{
			// Guid.ToString yields lowercase hex, which matches the form the Id setter produces.
			id = System.Guid.NewGuid().ToString();
		}
		
		/// <summary>
		/// Getter/Setter for Object Id
		/// </summary>
		public string Id
		{
			get { return id; }
			// Writes through Id are lowercased, but direct writes to the id field are not. Lookups
			// are case-sensitive.
			set { id = value.ToLower(); }
		}
	}
}
