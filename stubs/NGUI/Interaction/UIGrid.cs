// Stand-in for NGUI's UIGrid: lays its children out in cells of cellWidth x cellHeight, in rows or columns of maxPerLine.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Arrangement arrangement = Arrangement.Horizontal;

    /// <summary>Cells per row (Horizontal) or column (Vertical); 0 puts every child on one line.</summary>
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>Where the laid-out block sits relative to the grid's origin.</summary>
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

    /// <summary>Inactive children take no cell (true by default here).</summary>
    public bool hideInactive = true;

    /// <summary>Asks for a Reposition in the grid's next Update.</summary>
    public bool repositionNow
    {
        set
        {
            if (value)
            {
                enabled = true;
            }
        }
    }

    /// <summary>The children that take cells, in sibling order.</summary>
    public List<Transform> GetChildList()
    {
        var children = new List<Transform>();
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }
        return children;
    }

    public int GetIndex(Transform trans)
    {
        return GetChildList().IndexOf(trans);
    }

    /// <summary>Places each child in its cell: along x then down (Horizontal), or down then along x (Vertical); z is kept.</summary>
    public virtual void Reposition()
    {
        List<Transform> children = GetChildList();
        int x = 0, y = 0, maxX = 0, maxY = 0;
        foreach (Transform child in children)
        {
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }

        if (pivot != UIWidget.Pivot.TopLeft)
        {
            Vector2 po = NGUIMath.GetPivotOffset(pivot);
            float w = (arrangement == Arrangement.Horizontal ? maxX : maxY) * cellWidth;
            float h = (arrangement == Arrangement.Horizontal ? maxY : maxX) * cellHeight;
            Vector3 shift = new Vector3(w * po.x, h * (po.y - 1f), 0f);
            foreach (Transform child in children)
            {
                child.localPosition -= shift;
            }
        }
    }

    protected virtual void Start()
    {
        Reposition();
        enabled = false;
    }

    protected virtual void Update()
    {
        Reposition();
        enabled = false;
    }
}
