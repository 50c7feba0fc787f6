// Stand-in for NGUI's UIScrollView: moves a clipped panel's content (position against clip offset), dragged and kept in bounds.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted
    }

    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;

    /// <summary>Called when a press on the view turns into a drag.</summary>
    public OnDragNotification onDragStarted;

    private UIPanel mPanel;
    private bool mPressed;
    private bool mDragStarted;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                mPanel = GetComponent<UIPanel>();
            }
            return mPanel;
        }
    }

    public bool isPressed => mPressed;

    public bool isDragging => mPressed && mDragStarted;

    /// <summary>The content's bounds in the view's own space.</summary>
    public Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);

    /// <summary>Moves the view so that its content's top-left corner meets the clip region's (along the movement's axes).</summary>
    public void ResetPosition()
    {
        if (!NGUITools.GetActive(this) || panel == null || panel.clipping == UIPanel.Clipping.None)
        {
            return;
        }
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        Vector3 offset = Vector3.zero;
        if (movement != Movement.Vertical)
        {
            offset.x = (clip.x - clip.z * 0.5f) - b.min.x;
        }
        if (movement != Movement.Horizontal)
        {
            offset.y = (clip.y + clip.w * 0.5f) - b.max.y;
        }
        MoveRelative(offset);
    }

    public bool RestrictWithinBounds(bool instant)
    {
        return RestrictWithinBounds(instant, false, false);
    }

    /// <summary>
    /// Brings the content back inside the clip region (content larger than the region may not leave gaps; smaller content
    /// must stay inside), at once or with a spring; axes the view does not move along, or that are skipped, stay. True when it moved.
    /// </summary>
    public bool RestrictWithinBounds(bool instant, bool skipX = false, bool skipY = false)
    {
        if (panel == null || panel.clipping == UIPanel.Clipping.None)
        {
            return false;
        }
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        Vector3 offset = new Vector3(
            Constrain(b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f),
            Constrain(b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f), 0f);
        if (skipX || movement == Movement.Vertical)
        {
            offset.x = 0f;
        }
        if (skipY || movement == Movement.Horizontal)
        {
            offset.y = 0f;
        }
        if (offset.sqrMagnitude < 0.01f)
        {
            return false;
        }
        // Moving the view by -offset moves the clip region by +offset in the view's space.
        if (instant)
        {
            MoveRelative(-offset);
        }
        else
        {
            SpringPanel.Begin(gameObject, transform.localPosition - offset, 13f);
        }
        return true;
    }

    /// <summary>Moves the view (in its parent's space) and its panel's clip offset the other way, so the content scrolls.</summary>
    public void MoveRelative(Vector3 relative)
    {
        MovePanel(transform, relative);
    }

    /// <summary>Begins (true) or ends (false) a press on the view; the release brings the content back in bounds.</summary>
    public void Press(bool pressed)
    {
        if (pressed)
        {
            SpringPanel sp = GetComponent<SpringPanel>();
            if (sp != null)
            {
                sp.enabled = false;
            }
            mPressed = true;
            mDragStarted = false;
            return;
        }
        mPressed = false;
        mDragStarted = false;
        if (restrictWithinPanel && NGUITools.GetActive(this))
        {
            RestrictWithinBounds(dragEffect == DragEffect.None);
        }
    }

    /// <summary>Moves the content with the current touch's movement, seen through the current camera.</summary>
    public void Drag()
    {
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        if (!enabled || !mPressed || touch == null)
        {
            return;
        }
        if (!mDragStarted)
        {
            mDragStarted = true;
            onDragStarted?.Invoke();
        }
        Camera cam = UICamera.currentCamera != null ? UICamera.currentCamera : NGUITools.FindCameraForLayer(gameObject.layer);
        if (cam == null)
        {
            return;
        }
        Vector3 from = cam.ScreenToWorldPoint(touch.pos - touch.delta);
        Vector3 to = cam.ScreenToWorldPoint(touch.pos);
        Transform parent = transform.parent;
        Vector3 offset = parent != null ? parent.InverseTransformPoint(to) - parent.InverseTransformPoint(from) : to - from;
        offset.z = 0f;
        if (movement == Movement.Horizontal)
        {
            offset.y = 0f;
        }
        else if (movement == Movement.Vertical)
        {
            offset.x = 0f;
        }
        MoveRelative(offset);
    }

    internal static void MovePanel(Transform t, Vector3 relative)
    {
        t.localPosition += relative;
        UIPanel p = t.GetComponent<UIPanel>();
        if (p != null)
        {
            p.clipOffset -= new Vector2(relative.x, relative.y);
        }
    }

    // How far the region must move so that content [min, max] is properly inside region [rmin, rmax].
    private static float Constrain(float min, float max, float rmin, float rmax)
    {
        if (max - min > rmax - rmin)
        {
            return min > rmin ? min - rmin : max < rmax ? max - rmax : 0f;
        }
        return min < rmin ? min - rmin : max > rmax ? max - rmax : 0f;
    }
}
