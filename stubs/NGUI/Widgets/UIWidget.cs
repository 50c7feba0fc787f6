// Stand-in for NGUI's UIWidget: a rectangle (size, pivot, depth, color) placed by its transform; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    /// <summary>The drawn part of the rectangle (x0, y0, x1, y1 in 0..1), as a progress bar sets it.</summary>
    public Vector4 drawRegion = new Vector4(0f, 0f, 1f, 1f);

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = Mathf.Max(value, minWidth); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = Mathf.Max(value, minHeight); }
    }

    public virtual int minWidth => 2;

    public virtual int minHeight => 2;

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    /// <summary>Changing the pivot keeps the rectangle where it is by moving the transform.</summary>
    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot == value)
            {
                return;
            }
            Vector3 before = worldCorners[0];
            mPivot = value;
            Vector3 after = worldCorners[0];
            transform.position += new Vector3(before.x - after.x, before.y - after.y, 0f);
        }
    }

    /// <summary>Where the transform sits in the rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
    public Vector2 pivotOffset => NGUIMath.GetPivotOffset(mPivot);

    public UIPanel panel => NGUITools.FindInParents<UIPanel>(gameObject);

    /// <summary>Panel depth then widget depth, as the UI raycast orders hits.</summary>
    public int raycastDepth
    {
        get
        {
            UIPanel p = panel;
            return p != null ? p.depth * 1000 + mDepth : mDepth;
        }
    }

    public bool isVisible
    {
        get
        {
            UIPanel p = panel;
            return NGUITools.GetActive(this) && finalAlpha > 0.001f && (p == null || p.IsVisible(this));
        }
    }

    /// <summary>Local corners: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] localCorners
    {
        get
        {
            Vector2 o = pivotOffset;
            float x0 = -o.x * mWidth, y0 = -o.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public Vector3 localCenter
    {
        get
        {
            Vector3[] c = localCorners;
            return Vector3.Lerp(c[0], c[2], 0.5f);
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; ++i)
            {
                c[i] = transform.TransformPoint(c[i]);
            }
            return c;
        }
    }

    public Vector3 worldCenter => transform.TransformPoint(localCenter);

    public Bounds CalculateBounds()
    {
        return CalculateBounds(null);
    }

    /// <summary>The rectangle's bounds in relativeParent's space (in its own space when null).</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] c = relativeParent != null ? worldCorners : localCorners;
        if (relativeParent != null)
        {
            for (int i = 0; i < 4; ++i)
            {
                c[i] = relativeParent.InverseTransformPoint(c[i]);
            }
        }
        Bounds b = new Bounds(c[0], Vector3.zero);
        for (int i = 1; i < 4; ++i)
        {
            b.Encapsulate(c[i]);
        }
        return b;
    }

    /// <summary>Moves the anchored sides (in the parent's space; rotation is not considered) and resizes to match.</summary>
    protected override void OnAnchor()
    {
        Transform t = transform;
        Transform parent = t.parent;
        Vector3 pos = t.localPosition;
        Vector3 scale = t.localScale;
        float sx = Mathf.Approximately(scale.x, 0f) ? 1f : scale.x;
        float sy = Mathf.Approximately(scale.y, 0f) ? 1f : scale.y;
        Vector2 po = pivotOffset;
        float left = pos.x - po.x * mWidth * sx, right = left + mWidth * sx;
        float bottom = pos.y - po.y * mHeight * sy, top = bottom + mHeight * sy;
        float v;

        if (Resolve(leftAnchor, parent, true, out v))
        {
            right += rightAnchor.target == null ? v - left : 0f;
            left = v;
        }
        if (Resolve(rightAnchor, parent, true, out v))
        {
            left += leftAnchor.target == null ? v - right : 0f;
            right = v;
        }
        if (Resolve(bottomAnchor, parent, false, out v))
        {
            top += topAnchor.target == null ? v - bottom : 0f;
            bottom = v;
        }
        if (Resolve(topAnchor, parent, false, out v))
        {
            bottom += bottomAnchor.target == null ? v - top : 0f;
            top = v;
        }

        mWidth = Mathf.Max(minWidth, Mathf.RoundToInt((right - left) / sx));
        mHeight = Mathf.Max(minHeight, Mathf.RoundToInt((top - bottom) / sy));
        pos.x = left + po.x * mWidth * sx;
        pos.y = bottom + po.y * mHeight * sy;
        t.localPosition = pos;
    }

    // The anchored side's coordinate in the parent's space: between the target's sides, or at the target's position.
    private static bool Resolve(AnchorPoint anchor, Transform parent, bool horizontal, out float value)
    {
        value = 0f;
        if (anchor.target == null)
        {
            return false;
        }
        Vector3[] sides = anchor.GetSides(parent);
        if (sides != null)
        {
            value = horizontal ? sides[0].x + (sides[2].x - sides[0].x) * anchor.relative
                               : sides[3].y + (sides[1].y - sides[3].y) * anchor.relative;
        }
        else
        {
            Vector3 p = parent != null ? parent.InverseTransformPoint(anchor.target.position) : anchor.target.position;
            value = horizontal ? p.x : p.y;
        }
        value += anchor.absolute;
        return true;
    }
}
