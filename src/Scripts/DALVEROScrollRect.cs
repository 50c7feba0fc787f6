/*
 * Wraps the base scroll rect with a switch that skips its whole LateUpdate, letting a centering
 * component move the content itself while snapping. Starting a drag turns updates back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Core
{
	[AddComponentMenu("Core/DALVERO Scroll Rect", 33),
	ExecuteInEditMode,
	RequireComponent(typeof(RectTransform)),
	SelectionBase]
	public class DALVEROScrollRect : DALVEROScrollRectNew, IBeginDragHandler
	{
		protected bool updateVelocity = true;

		public bool UpdateVelocity { set { updateVelocity = value; } }

		protected override void LateUpdate()
		{
			//stop completely if not updating velocity
			if (!updateVelocity)
				return;

			base.LateUpdate();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();	

			CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
		}
		
		/// <summary>
		/// Begins the drag.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnBeginDrag(PointerEventData eventData)
		{
			BeginDrag(eventData);
			// Set after BeginDrag so any new drag resumes the base LateUpdate, even when a snap
			// had paused it.
			UpdateVelocity = true;
		}
	}
}
