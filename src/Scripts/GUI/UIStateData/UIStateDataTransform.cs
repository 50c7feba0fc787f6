/*
 * Records a GameObject's own active flag and its local position, rotation and scale, and writes
 * them back. UIStateDataMembers keeps this record on every Store, because Transform is always
 * listed as present.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataTransform : UIStateData
	{
		[SerializeField] private bool activeSelf;
		[SerializeField] private Vector3 localPosition;
		[SerializeField] private Quaternion localRotation;
		[SerializeField] private Vector3 localScale;
		
		public override Type ComponentType { get { return typeof(Transform); } }
		
		public override void StoreStateData(GameObject targetObject)
		{
			activeSelf = targetObject.activeSelf;
			
			Transform xform = targetObject.transform;
			localPosition = xform.localPosition;
			localRotation = xform.localRotation;
			localScale = xform.localScale;
		}
		
		public override void ApplyStateData(GameObject targetObject)
		{
			// Uses activeSelf, the object's own flag, so what is restored does not depend on
			// whether its parents are active.
			targetObject.SetActive(activeSelf);
			
			Transform xform = targetObject.transform;
			xform.localPosition = localPosition;
			xform.localRotation = localRotation;
			xform.localScale = localScale;
		}
	}
}
