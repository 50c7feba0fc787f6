using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Add this to a ScrollRect and it will center itself on whichever appropriate child its has closest to it.
	/// </summary>
	[AddComponentMenu("Core/DALVERO Center Scroll Rect on Child"), RequireComponent(typeof(DALVEROScrollRect))]
	public class DALVEROCenterOnChild : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public delegate void CenterDelegate(RectTransform centeredObject);

		public delegate void DragStartedDelegate();

		public delegate void DragEndedDelegate(bool moved);

		public event CenterDelegate Centered;

		public event CenterDelegate CenterItemChanged;

		public event DragStartedDelegate DragBegun;

		public event DragEndedDelegate DragEnded;

		public bool AlwaysSnapToNext = false;
		public float SnapSpringStrength = 10.0f;
		public float BeginSnapVelocity = 400.0f;
		
		protected DALVEROScrollRect scrollRect;

		protected RectTransform targetCenterItem;
		protected RectTransform currentCenterItem;
		protected Vector2 targetCenterPosition;
		
		protected Vector2 velocity = Vector2.zero;
		protected Vector2 previousPosition = Vector2.zero;
		
		protected bool dragging;
		protected bool movedSinceDragBegan;
		
		protected override void Awake()
		{
			base.Awake();
			
			scrollRect = GetComponent<DALVEROScrollRect>();
			if(scrollRect == null)
				throw new UnityException("Center On Child requires an DALVEROCenteringScrollRect component.");
		}

		protected bool waitFrame = true;
		
		protected virtual void LateUpdate()
		{
			//sometimes don't place an element until a frame has passed, because the content size has not been
			//updated properly before this
			if (waitFrame)
			{
				waitFrame = false;
				return;
			}

			// The current center item is found with AlwaysSnapToNext off, so the velocity-based
			// shift in FindCenteringTarget never affects which item is reported as current.
			bool save = AlwaysSnapToNext;
			AlwaysSnapToNext = false;
			RectTransform centeringTarget = FindCenteringTarget();
			bool triggerItemChangedEvent = false;
			if(centeringTarget != currentCenterItem)
			{
				currentCenterItem = centeringTarget;
				triggerItemChangedEvent = true;
			}
			AlwaysSnapToNext = save;

			if(triggerItemChangedEvent && CenterItemChanged != null)
				CenterItemChanged (currentCenterItem);
			
			if(dragging)
			{
				// Velocity is estimated only while dragging, from the change in anchored position
				// per unscaled frame time, then smoothed with a factor of 10 per second so one
				// jittery frame doesn't dominate.
				Vector3 tempVelocity = (scrollRect.content.anchoredPosition - previousPosition) / Time.unscaledDeltaTime;
				velocity = Vector3.Lerp(velocity, tempVelocity, Time.unscaledDeltaTime * 10.0f);
				
				previousPosition = scrollRect.content.anchoredPosition;
				targetCenterItem = null;
				return;
			}
			else
			{
				//if the user is draggin the content fast enough, we shouldn't snap to an item
				if (!AlwaysSnapToNext)
				{
					Vector2 scrollVelocity = scrollRect.velocity;
					if (scrollVelocity.magnitude >= BeginSnapVelocity)
					{
						targetCenterItem = null;
						// Keep previousPosition in step so the next drag's velocity estimate
						// doesn't include the distance covered by free scrolling.
						previousPosition = scrollRect.content.anchoredPosition;
						return;
					}
				}

				if (targetCenterItem != null)
				{
					float deltaTime = Time.deltaTime;
					bool somethingSnapped = false;
					//it should always spring toward the item we're trying to center on
					Vector2 target = NGUIMath.SpringLerp(new Vector2(scrollRect.content.position.x, scrollRect.content.position.y), targetCenterPosition, SnapSpringStrength, deltaTime);
					//only modify one axis, based on whether we're horizontal or vertical
					int axis = scrollRect.horizontal ? 1 : 0;
					target[axis] = scrollRect.content.position[axis];

					// A squared distance under 0.01 means within 0.1 units; jump the rest of the
					// way so the spring doesn't creep forever.
					if ((target - targetCenterPosition).sqrMagnitude < 0.01f)
					{
						target = targetCenterPosition;
						scrollRect.velocity = Vector2.zero;
						somethingSnapped = true;
					}

					scrollRect.content.position = new Vector3(target.x, target.y, scrollRect.content.position.z);

					if (somethingSnapped)
					{
						if(Centered != null)
							Centered(targetCenterItem);

						targetCenterItem = null;
					}
				}
				else
				{
					// No target yet: pick the nearest item. When AlwaysSnapToNext is set, the
					// first frame after a drag still holds the drag velocity, so the choice can
					// move one item along.
					targetCenterItem = FindCenteringTarget();
					UpdateTargetPosition();
				}
			}
			
			// Velocity is zeroed on every non-drag frame that reaches here, so FindCenteringTarget
			// only sees drag velocity right after a drag ends.
			velocity.Set(0f, 0f);
			previousPosition = scrollRect.content.anchoredPosition;
		}

		public void OffsetAndResetTarget(Vector2 offset)
		{
			// Shift previousPosition by the same offset as the content so the velocity estimate
			// doesn't see a jump.
			previousPosition += offset;

			targetCenterItem = FindCenteringTarget();
			UpdateTargetPosition();
		}

		protected void UpdateTargetPosition()
		{
			if (targetCenterItem != null)
			{
				int axis = scrollRect.horizontal ? 0 : 1, otherAxis = scrollRect.horizontal ? 1 : 0;
				// Moves the content by the gap between the item and this view's center. For
				// example, with content x 100, item x 130 and view x 50, the target is 100 - 80 =
				// 20, which puts the item at 50.
				targetCenterPosition = scrollRect.content.position - (targetCenterItem.position - (transform as RectTransform).position);
				//don't attempt to center on the non-scrollable axis
				targetCenterPosition[otherAxis] = scrollRect.content.position[otherAxis];

				// Already centered means there is no target. Otherwise stop the scroll rect's own
				// LateUpdate so its inertia doesn't fight the spring.
				if (Mathf.Approximately(scrollRect.content.position[axis], targetCenterPosition[axis]))
					targetCenterItem = null;
				else
					scrollRect.UpdateVelocity = false;
			}
		}

		/// <summary>
		/// Moves to the next index and returns false if there is no current item, one or no items,
		/// the item isn't listed, or it is already last.
		/// </summary>
		public bool ShiftLeft()
		{
			if (currentCenterItem == null)
				return false;

			GetContentItems();

			if (contentItems.Count <= 1)
				return false;

			int index = contentItems.IndexOf(currentCenterItem);
			if (index == -1 || index == contentItems.Count - 1)
				return false;

			CenterOn(contentItems[index + 1], false, false);

			return true;
		}

		/// <summary>
		/// Programmatically focus on a particular child RectTransform by index.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="immediate">If set to <c>true</c> immediate.</param>
		public void CenterOn(int index, bool immediate, bool stayInBoundary = false)
		{
			CenterOn(GetContentItemByIndex(index), immediate, stayInBoundary);
		}

		/// <summary>
		/// Programmatically focus on a particular child RectTransform.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="immediate">If set to <c>true</c> immediate.</param>
		public void CenterOn(RectTransform target, bool immediate, bool stayInBoundary = false)
		{
			if (scrollRect == null || target == null)
				return;

			// Forces layout first so item positions are current before they are read.
			Canvas.ForceUpdateCanvases();

			targetCenterItem = target;
			UpdateTargetPosition();
			if (immediate)
			{
				float x = targetCenterPosition.x, y = targetCenterPosition.y;
				scrollRect.content.position = new Vector3(x, y, scrollRect.content.position.z);
				if (stayInBoundary)
				{
					// Clamping the normalized position keeps the content inside the scroll bounds.
					// The cross axis is then put back to the target value.
					scrollRect.normalizedPosition = new Vector2(Mathf.Clamp01(scrollRect.normalizedPosition.x)
										, Mathf.Clamp01 (scrollRect.normalizedPosition.y));
					if (scrollRect.horizontal)
						scrollRect.content.position = new Vector3(scrollRect.content.position.x
										, y, scrollRect.content.position.z);
					else
						scrollRect.content.position = new Vector3(x
										, scrollRect.content.position.y, scrollRect.content.position.z);
				}
				scrollRect.UpdateVelocity = false;
			}
		}

		/// <summary>
		/// Get a child RectTransform by it's index.
		/// </summary>
		/// <returns>The content item by index.</returns>
		/// <param name="index">Index.</param>
		protected RectTransform GetContentItemByIndex(int index)
		{
			GetContentItems();
			if (contentItems.Count == 0 || index >= contentItems.Count)
				return null;

			return contentItems[index];
		}

		protected List<RectTransform> contentItems = new List<RectTransform>();

		/// <summary>
		/// Set contentItems to all of the Content object's children. Skips non-RectTransform children.
		/// </summary>
		protected void GetContentItems()
		{
			contentItems.Clear();
			if (scrollRect.content != null)
			{
				for (int i = 0; i < scrollRect.content.childCount; ++i)
				{
					Transform child = scrollRect.content.GetChild(i);
					if (child is RectTransform)
						contentItems.Add(child as RectTransform);
				}
			}
		}

		public RectTransform FindCenteringTarget()
		{
			// abort if there is nothing to work with
			if (scrollRect == null)
				return null;

			GetContentItems();

			if (contentItems.Count == 0)
				return null;

			// the axis on which we are scrolling: 0=horizontal, 1=vertical
			int axis = scrollRect.horizontal ? 0 : 1;

			// what is the closest item and how far away from the center is it?
			float viewCenter = transform.position[axis];
			int closestItem = 0;
			float closestDist = float.MaxValue, closestSgndDist = float.MaxValue;
			for (int i = 0; i < contentItems.Count; i++)
			{
				var item = contentItems[i];

				var dist_to_center = viewCenter - item.position[axis];
				var abs_dist_to_center = Mathf.Abs (dist_to_center);
				// A strict comparison means that on a tie the lower index wins.
				if (abs_dist_to_center < closestDist)
				{
					closestItem = i;
					closestDist = abs_dist_to_center;
					closestSgndDist = dist_to_center;
				}
			}

			// adjust the center item by one if the velocity is too high
			float velocityForAxis = velocity [axis];
			// Only on a fast release with AlwaysSnapToNext set, the choice moves by one item,
			// never past either end of the list.
			if (AlwaysSnapToNext && Mathf.Abs (velocityForAxis) > BeginSnapVelocity)
			{
				if (velocityForAxis > Mathf.Epsilon)
				{
					// Moving to the right
					if (closestSgndDist < -Mathf.Epsilon) {
						// viewCenter is on the right of closestItem, it is necessary to switch centers
						if (scrollRect.horizontal) {
							if (closestItem - 1 >= 0)
								closestItem--;
						}
						else {
							if (closestItem + 1 < contentItems.Count)
								closestItem++;
						}
					}
				}
				else if (velocityForAxis < -Mathf.Epsilon)
				{
					// Moving to the left
					if (closestSgndDist > Mathf.Epsilon) {
						// viewCenter is on the left of closestItem, it is necessary to switch centers
						if (scrollRect.vertical) {
							if (closestItem - 1 >= 0)
								closestItem--;
						}
						else {
							if (closestItem + 1 < contentItems.Count)
								closestItem++;
						}
					}
				}
			}

			return contentItems[closestItem];
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Hands motion back to the scroll rect, which UpdateTargetPosition may have stopped.
			scrollRect.UpdateVelocity = true;
			movedSinceDragBegan = false;
			dragging = true;
			
			if(DragBegun != null)
				DragBegun();
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			// Lets DragEnded tell a tap from a real drag.
			movedSinceDragBegan = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
			
			if(DragEnded != null)
				DragEnded(movedSinceDragBegan);
		}

    	public Vector2 PreviousPosition
		{
			set { previousPosition = value; }
			get { return previousPosition; }
		}
	}
}
