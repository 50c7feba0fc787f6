// Stand-in for NGUI's UIPanel: depth and alpha for the widgets below it, and an optional clip region that scroll views move.
using UnityEngine;

public class UIPanel : UIRect
{
    public enum Clipping
    {
        None,
        TextureMask,
        SoftClip,
        ConstrainButDontClip
    }

    [SerializeField] private Clipping mClipping = Clipping.None;
    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] private Vector2 mClipOffset;

    public Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>Offset of the clip region, moved against the panel's position when a scroll view scrolls.</summary>
    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>Clip region before the offset: center x, y and size z, w in the panel's space.</summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public bool hasClipping => clipping == Clipping.SoftClip || clipping == Clipping.TextureMask;

    /// <summary>The visible region (center, size) in the panel's space: the clip region, or the camera's view.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping != Clipping.None)
            {
                return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            }
            Vector3[] c = LocalViewCorners();
            if (c == null)
            {
                return new Vector4(0f, 0f, Screen.width, Screen.height);
            }
            return new Vector4((c[0].x + c[2].x) * 0.5f, (c[0].y + c[2].y) * 0.5f, c[2].x - c[0].x, c[2].y - c[0].y);
        }
    }

    public float width => GetViewSize().x;

    public float height => GetViewSize().y;

    public Vector2 GetViewSize()
    {
        return clipping != Clipping.None ? new Vector2(mClipRange.z, mClipRange.w) : GetWindowSize();
    }

    /// <summary>The size of the camera's view in the panel's units.</summary>
    public Vector2 GetWindowSize()
    {
        Vector3[] c = LocalViewCorners();
        return c != null ? new Vector2(c[2].x - c[0].x, c[2].y - c[0].y) : new Vector2(Screen.width, Screen.height);
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
            return new[]
            {
                transform.TransformPoint(new Vector3(x0, y0, 0f)),
                transform.TransformPoint(new Vector3(x0, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y1, 0f)),
                transform.TransformPoint(new Vector3(x1, y0, 0f))
            };
        }
    }

    /// <summary>Whether any part of the widget lies inside the clip region (always, when the panel does not clip).</summary>
    public bool IsVisible(UIWidget w)
    {
        if (!hasClipping)
        {
            return true;
        }
        Vector4 r = finalClipRegion;
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        foreach (Vector3 corner in w.worldCorners)
        {
            Vector3 p = transform.InverseTransformPoint(corner);
            minX = Mathf.Min(minX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxX = Mathf.Max(maxX, p.x);
            maxY = Mathf.Max(maxY, p.y);
        }
        return maxX >= r.x - r.z * 0.5f && minX <= r.x + r.z * 0.5f && maxY >= r.y - r.w * 0.5f && minY <= r.y + r.w * 0.5f;
    }

    /// <summary>Whether the world point lies inside the clip region (always, when the panel does not clip).</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (!hasClipping)
        {
            return true;
        }
        Vector4 r = finalClipRegion;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
    }

    // The corners of the view of the camera that draws this panel's layer, in the panel's space.
    private Vector3[] LocalViewCorners()
    {
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        if (cam == null)
        {
            return null;
        }
        Vector3[] c = NGUITools.GetWorldCorners(cam, cam.WorldToViewportPoint(transform.position).z);
        for (int i = 0; i < 4; ++i)
        {
            c[i] = transform.InverseTransformPoint(c[i]);
        }
        return c;
    }
}
