using UnityEngine;

namespace Kitty.UI
{
    public class MultiDragScrollView : MonoBehaviour
    {
        //
        //This is final implemenation of dragging/scrolling two scrollviews at the the same time.
        //The number of horizontal and vertical scrollviews are flexibile via there respective arrays (eg not limited to two).
        //
        //OnDrag will determine which direction is being dragged
        //
        //The dragging of the selected scrollviews will lock until the user has finished dragging .
        //Once dragging is finished, OnPress will relock the dragging directionality
        // 

        [SerializeField]
        private UIScrollView[] horizontalScrollViews;

        public UIScrollView[] HorizontalScrollViews
        {
            get
            {
                return horizontalScrollViews;
            }

            set
            {
                horizontalScrollViews = value;
            }
        }

        [SerializeField]
        private UIScrollView[] verticalScrollViews;

        public UIScrollView[] VerticalScrollViews
        {
            get
            {
                return verticalScrollViews;
            }

            set
            {
                verticalScrollViews = value;
            }
        }

        [SerializeField]
        private float xCuttOff;

        [SerializeField]
        private float yCuttOff;

        private UIScrollView[] currentScrollViews = null;
        private Vector2 dragVelocity;
        private bool pressed;
        /// <summary>
        /// While pressed, the accumulated drag is multiplied by this every frame, so it decays.
        /// Example: 10 becomes 3.5, then 1.225.
        /// </summary>
        private float dragFriction = 0.35f;

     
        private void OnPress(bool pressed)
        {
            // Every press or release starts the direction detection again from zero.
            dragVelocity = Vector3.zero;
            this.pressed = pressed;

            //reset the drag scrollview after user has stopped dragging
            if (!pressed)
            {
                if (currentScrollViews != null)
                {
                    // On release, every pressed scroll view in both arrays is let go, not only the
                    // current set.
                    for(int i =0; i < horizontalScrollViews.Length; i++)
                    {
                        if (horizontalScrollViews[i].isPressed)
                            horizontalScrollViews[i].Press(false);
                    }

                    for (int i = 0; i < verticalScrollViews.Length; i++)
                    {
                        if (verticalScrollViews[i].isPressed)
                            verticalScrollViews[i].Press(false);
                    }
                }

                currentScrollViews = null;
            }
        }

        private void LateUpdate()
        {
            if (pressed)
            {
                dragVelocity.x *= dragFriction;
                dragVelocity.y *= dragFriction;
            }
        }

        private void OnDrag(Vector2 delta)
        {
            // Absolute movement builds up per axis. The direction locks once an axis reaches its
            // cutoff, so small jitters never pick a direction.
            dragVelocity.x += Mathf.Abs(delta.x);
            dragVelocity.y += Mathf.Abs(delta.y);

            bool isHorizontalDragging = (dragVelocity.x >= xCuttOff);
            bool isVerticalDragging = (dragVelocity.y >= yCuttOff);

            //if no drag, get the direction for this drag
            if(currentScrollViews == null)
            {
                if (isHorizontalDragging)
                    currentScrollViews = horizontalScrollViews;
                // This is checked after horizontal, so vertical wins when both axes cross their
                // cutoffs in the same drag event.
                if (isVerticalDragging)
                    currentScrollViews = verticalScrollViews;
            }

            //explicIt comparison for vertical dragging
            if (currentScrollViews == verticalScrollViews)
            {
                // Switching to horizontal only happens once vertical movement has almost died out.
                // The vertical views are released first so they stop following the finger.
                if(isHorizontalDragging && dragVelocity.y < 0.5f  )
                {
                    foreach(var sv in currentScrollViews)
                        sv.Press(false);

                    currentScrollViews = horizontalScrollViews;
                }
            }

             //explicit comparison for horizonal dragging
            if (currentScrollViews == horizontalScrollViews)
            {
                if (isVerticalDragging && dragVelocity.x < 0.5f)
                {
                    foreach (var sv in currentScrollViews)
                        sv.Press(false);
                    currentScrollViews = verticalScrollViews;
                }
            }
            //drag
            if (currentScrollViews != null)
                PerformDrag(delta,currentScrollViews);

        }

        private void PerformDrag(Vector2 delta, UIScrollView[] scrollViews)
        {
            if (scrollViews == null || !NGUITools.GetActive(this))
                return;

            foreach (var sv in scrollViews)
            {
                // Each scroll view is pressed on its first drag so NGUI starts tracking it before
                // Drag moves it.
                if (!sv.isPressed)
                    sv.Press(true);

                sv.Drag();
            }
        }
    }
}
