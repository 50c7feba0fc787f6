/*
 * Holds an Inspector-assigned reference to a separate GameObject used as a collider.
 */
using UnityEngine;

namespace Kitty.Misc {
	public class ColliderObjectProxy : MonoBehaviour {

		/* ------------------------------
		 * serializable fields
		 * ------------------------------ */

		[SerializeField]
		public GameObject ColliderObject;

	}
}
