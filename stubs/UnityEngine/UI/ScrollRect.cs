// Stand-in for Unity UI's ScrollRect: dragging moves the content, which then glides on with decaying velocity.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Normalized positions assume content anchored at the viewport's top-left (0 = left/bottom, 1 = right/top).</summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ICanvasElement
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        [NonSerialized] private bool dragging;
        [NonSerialized] private Vector2 pointerStart;
        [NonSerialized] private Vector2 contentStart;
        [NonSerialized] private Vector2 previousPosition;

        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                float range = Range.x;
                return range <= 0f || content == null ? 0f : -content.anchoredPosition.x / range;
            }
            set
            {
                if (content != null)
                {
                    SetContentAnchoredPosition(new Vector2(-value * Math.Max(0f, Range.x), content.anchoredPosition.y));
                }
            }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float range = Range.y;
                return range <= 0f || content == null ? 1f : 1f - content.anchoredPosition.y / range;
            }
            set
            {
                if (content != null)
                {
                    SetContentAnchoredPosition(new Vector2(content.anchoredPosition.x, (1f - value) * Math.Max(0f, Range.y)));
                }
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Any mouse button starts a drag here, where Unity's begins one only for the left
            // button.
            if (!IsActive() || content == null)
            {
                return;
            }
            dragging = true;
            pointerStart = eventData.position;
            contentStart = content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (dragging && IsActive())
            {
                // The pointer's screen-space move is added to the content unchanged, with no
                // conversion into the viewport's local space and no clamping or elastic pull at
                // the edges as Unity applies.
                SetContentAnchoredPosition(contentStart + (eventData.position - pointerStart));
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        /// <summary>
        /// Scroll-wheel input is ignored, where Unity's moves the content by the scroll delta times
        /// scrollSensitivity.
        /// </summary>
        public virtual void OnScroll(PointerEventData eventData)
        {
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        protected virtual void LateUpdate()
        {
            if (content == null)
            {
                return;
            }
            float dt = Time.unscaledDeltaTime;
            if (!dragging && inertia && velocity.sqrMagnitude > 0f)
            {
                velocity *= (float)Math.Pow(decelerationRate, dt);
                // Stops once the whole vector's length falls under 1 unit per second, where Unity
                // zeroes each axis on its own once it falls under 1.
                if (velocity.sqrMagnitude < 1f)
                {
                    velocity = Vector2.zero;
                }
                SetContentAnchoredPosition(content.anchoredPosition + velocity * dt);
            }
            else if (dragging && inertia && dt > 0f)
            {
                Vector2 current = (content.anchoredPosition - previousPosition) / dt;
                velocity = velocity + (current - velocity) * Math.Min(1f, dt * 10f);
            }
            previousPosition = content.anchoredPosition;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 old = content.anchoredPosition;
            position = new Vector2(horizontal ? position.x : old.x, vertical ? position.y : old.y);
            if (position.x != old.x || position.y != old.y)
            {
                content.anchoredPosition = position;
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        // How far the content can move: its size beyond the viewport's.
        private Vector2 Range
        {
            get
            {
                RectTransform view = viewport != null ? viewport : transform as RectTransform;
                if (content == null || view == null)
                {
                    return Vector2.zero;
                }
                return new Vector2(content.rect.width - view.rect.width, content.rect.height - view.rect.height);
            }
        }
    }
}
