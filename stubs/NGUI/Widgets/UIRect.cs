// Stand-in for NGUI's UIRect: the base of widgets and panels, with alpha inherited from parent rects and side anchors.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: a point between the target's two opposite sides (relative 0..1) plus a pixel offset.</summary>
    [Serializable]
    public class AnchorPoint
    {
        /// <summary>The target object (a view sets "mTarget"); see NGUITools.ComponentOf for why it is not a Transform field.</summary>
        [SerializeField] private Object mTarget;
        public float relative;
        public int absolute;

        public Transform target
        {
            get { return NGUITools.ComponentOf<Transform>(mTarget); }
            set { mTarget = value; }
        }

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }

        /// <summary>The target's sides (left, top, right, bottom) in relativeTo's space, or null when the target is a point.</summary>
        public Vector3[] GetSides(Transform relativeTo)
        {
            if (target == null)
            {
                return null;
            }
            UIRect rect = target.GetComponent<UIRect>();
            if (rect != null)
            {
                return rect.GetSides(relativeTo);
            }
            Camera cam = target.GetComponent<Camera>();
            return cam != null ? NGUITools.GetSides(cam, relativeTo) : null;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    /// <summary>This rect's alpha times the final alpha of the nearest rect above it.</summary>
    public virtual float finalAlpha
    {
        get
        {
            UIRect parent = parentRect;
            return parent != null ? alpha * parent.finalAlpha : alpha;
        }
    }

    /// <summary>World corners: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] worldCorners { get; }

    public UIRoot root => NGUITools.FindInParents<UIRoot>(gameObject);

    public bool isAnchored => leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;

    /// <summary>The nearest UIRect on an ancestor.</summary>
    public UIRect parentRect
    {
        get
        {
            Transform t = transform.parent;
            return t != null ? NGUITools.FindInParents<UIRect>(t.gameObject) : null;
        }
    }

    /// <summary>Midpoints of the left, top, right and bottom sides in relativeTo's space (world space when null).</summary>
    public virtual Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] c = worldCorners;
        Vector3[] sides =
        {
            Vector3.Lerp(c[0], c[1], 0.5f),
            Vector3.Lerp(c[1], c[2], 0.5f),
            Vector3.Lerp(c[2], c[3], 0.5f),
            Vector3.Lerp(c[3], c[0], 0.5f)
        };
        if (relativeTo != null)
        {
            for (int i = 0; i < 4; ++i)
            {
                sides[i] = relativeTo.InverseTransformPoint(sides[i]);
            }
        }
        return sides;
    }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go != null ? go.transform : null);
    }

    /// <summary>Anchors all four sides to t, keeping their relative and absolute values.</summary>
    public void SetAnchor(Transform t)
    {
        leftAnchor.target = t;
        rightAnchor.target = t;
        bottomAnchor.target = t;
        topAnchor.target = t;
        ResetAndUpdateAnchors();
    }

    /// <summary>Nothing about the anchors is cached here, so there is nothing to reset.</summary>
    public void ResetAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    public void UpdateAnchors()
    {
        if (isAnchored)
        {
            OnAnchor();
        }
    }

    protected virtual void OnAnchor()
    {
    }

    protected virtual void Awake()
    {
    }

    /// <summary>Anchors are applied once at start and whenever UpdateAnchors is called.</summary>
    protected virtual void Start()
    {
        UpdateAnchors();
    }
}
