using System;
using UnityEngine;

namespace Kitty.NGUI
{
	/// <summary>
	/// A UI item the player drags out of a menu (a good to queue, a crop to plant, a tool to use). When a drag starts
	/// on it (NGUI's OnDragStart) the item itself, or a copy of it when cloneOnDrag is set, follows the touch;
	/// DragDropStartedEvent gets the object that is dragged. The dragged object's DragDropMovedEvent is raised with each
	/// move's delta and its DragDropReleasedEvent with the UI object under the touch (null over the world) when the drag
	/// ends. A dragged copy is left to the listeners to destroy (StopDragging on it destroys it); a dragged item goes back
	/// to where it was.
	/// interactable off ignores drags; scaleUpOnTouch grows the item while it is pressed.
	/// </summary>
	public class SGNUIDragDropItem : MonoBehaviour
	{
		public bool interactable = true;

		public bool scaleUpOnTouch = true;

		public bool cloneOnDrag;

		public float touchScale = 1.2f;

		public Action<GameObject> DragDropStartedEvent;

		public Action<Vector2> DragDropMovedEvent;

		public Action<GameObject> DragDropReleasedEvent;

		private bool dragging;
		private bool isCopy;
		private Vector3 restPosition;
		private Vector3 restScale;
		private bool scaled;

		public bool IsDragging
		{
			get { return dragging; }
		}

		private void OnPress(bool pressed)
		{
			if (!interactable || !scaleUpOnTouch)
			{
				return;
			}
			if (pressed && !scaled)
			{
				restScale = transform.localScale;
				transform.localScale = restScale * touchScale;
				scaled = true;
			}
			else if (!pressed && scaled)
			{
				transform.localScale = restScale;
				scaled = false;
			}
		}

		private void OnDragStart()
		{
			if (!interactable || !enabled || dragging)
			{
				return;
			}

			SGNUIDragDropItem dragged = this;
			if (cloneOnDrag)
			{
				GameObject copy = UnityEngine.Object.Instantiate<GameObject>(gameObject);
				copy.name = gameObject.name;
				copy.transform.SetParent(transform.parent, false);
				copy.transform.position = transform.position;
				copy.transform.localScale = scaled ? restScale : transform.localScale;
				// Held above the menus (as NGUI's drag and drop root holds what is dragged), so that a menu hiding its
				// items while one is dragged out of it leaves the copy under the finger.
				copy.transform.SetParent(transform.root, true);
				dragged = copy.GetComponent<SGNUIDragDropItem>();
				dragged.cloneOnDrag = false;
				dragged.isCopy = true;
				// The copy starts with no listeners of its own.
				dragged.DragDropStartedEvent = null;
				dragged.DragDropMovedEvent = null;
				dragged.DragDropReleasedEvent = null;
				if (UICamera.currentTouch != null)
				{
					// Later moves of this touch go to the copy.
					UICamera.currentTouch.dragged = copy;
				}
			}
			dragged.BeginDrag();

			if (DragDropStartedEvent != null)
			{
				DragDropStartedEvent(dragged.gameObject);
			}
		}

		private void OnDrag(Vector2 delta)
		{
			if (!dragging)
			{
				return;
			}
			FollowTouch();
			if (DragDropMovedEvent != null)
			{
				DragDropMovedEvent(delta);
			}
		}

		private void OnDragEnd()
		{
			if (!dragging)
			{
				return;
			}
			GameObject surface = UICamera.currentTouch != null ? UICamera.currentTouch.current : null;
			EndDrag(surface);
		}

		/// <summary>Ends a drag in progress as if released over nothing; a dragged copy is destroyed.</summary>
		public void StopDragging(GameObject go)
		{
			if (dragging)
			{
				EndDrag(null);
			}
			if (isCopy)
			{
				isCopy = false;
				NGUITools.Destroy(gameObject);
			}
		}

		private void BeginDrag()
		{
			dragging = true;
			restPosition = transform.localPosition;
		}

		private void EndDrag(GameObject surface)
		{
			dragging = false;
			if (scaled)
			{
				transform.localScale = restScale;
				scaled = false;
			}
			Action<GameObject> released = DragDropReleasedEvent;
			if (released != null)
			{
				released(surface);
			}
			if (this != null && gameObject != null)
			{
				transform.localPosition = restPosition;
			}
		}

		private void FollowTouch()
		{
			Camera cam = UICamera.currentCamera;
			if (cam == null || UICamera.currentTouch == null)
			{
				return;
			}
			Vector3 screen = UICamera.currentTouch.pos;
			screen.z = cam.WorldToScreenPoint(transform.position).z;
			transform.position = cam.ScreenToWorldPoint(screen);
		}
	}
}
