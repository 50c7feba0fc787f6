// Stand-in for NGUI's NGUIMath: widget bounds, world-to-UI placement, widget resizing and spring interpolation.
using UnityEngine;

public static class NGUIMath
{
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
        {
            v.x = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
        {
            v.x = 1f;
        }
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
        {
            v.y = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
        {
            v.y = 1f;
        }
        return v;
    }

    /// <summary>World-space bounds of the active widgets at and below trans (a point at trans when there are none).</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(false);
        bool any = false;
        Bounds b = new Bounds(trans.position, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!w.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in w.worldCorners)
            {
                if (any)
                {
                    b.Encapsulate(corner);
                }
                else
                {
                    b = new Bounds(corner, Vector3.zero);
                    any = true;
                }
            }
        }
        return b;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    /// <summary>Bounds of the active widgets at and below content, in relativeTo's space (empty at the origin when none).</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        bool any = false;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(false))
        {
            if (!w.enabled)
            {
                continue;
            }
            Bounds wb = w.CalculateBounds(relativeTo);
            if (any)
            {
                b.Encapsulate(wb);
            }
            else
            {
                b = wb;
                any = true;
            }
        }
        return b;
    }

    /// <summary>Where a point seen by worldCam appears through uiCam, in the space of relativeTo's parent (ready for localPosition).</summary>
    public static Vector3 WorldToLocalPoint(Vector3 worldPos, Camera worldCam, Camera uiCam, Transform relativeTo)
    {
        worldPos = uiCam.ViewportToWorldPoint(worldCam.WorldToViewportPoint(worldPos));
        Transform parent = relativeTo != null ? relativeTo.parent : null;
        return parent != null ? parent.InverseTransformPoint(worldPos) : worldPos;
    }

    /// <summary>Places a UI transform over the point that worldCam sees at worldPos, through the UI camera myCam.</summary>
    public static void OverlayPosition(this Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
    {
        trans.localPosition = WorldToLocalPoint(worldPos, worldCam, myCam, trans);
    }

    /// <summary>Sets the widget's size (at least the minimums), keeping the given pivot point of the rectangle in place.</summary>
    public static void ResizeWidget(UIWidget w, UIWidget.Pivot pivot, float x, float y, int minWidth, int minHeight)
    {
        Vector2 po = GetPivotOffset(pivot);
        Vector3 before = PointAt(w, po);
        w.width = Mathf.Max(Mathf.RoundToInt(x), minWidth);
        w.height = Mathf.Max(Mathf.RoundToInt(y), minHeight);
        w.transform.position += before - PointAt(w, po);
    }

    // The world point at (fx, fy) across the widget's rectangle.
    private static Vector3 PointAt(UIWidget w, Vector2 f)
    {
        Vector3[] c = w.localCorners;
        return w.transform.TransformPoint(new Vector3(c[0].x + (c[2].x - c[0].x) * f.x, c[0].y + (c[2].y - c[0].y) * f.y, 0f));
    }

    /// <summary>The fraction of the remaining distance a spring of that strength covers in deltaTime.</summary>
    public static float SpringLerp(float strength, float deltaTime)
    {
        return 1f - Mathf.Exp(-strength * Mathf.Min(deltaTime, 1f));
    }

    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        return from + (to - from) * SpringLerp(strength, deltaTime);
    }

    public static Vector2 SpringLerp(Vector2 from, Vector2 to, float strength, float deltaTime)
    {
        return Vector2.Lerp(from, to, SpringLerp(strength, deltaTime));
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
    }
}
