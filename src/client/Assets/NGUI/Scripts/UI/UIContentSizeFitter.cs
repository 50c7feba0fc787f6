/*
 * Resizes this object's own widget along the grid's arrangement axis so it fits the combined
 * bounds of its active child widgets, plus a buffer. Update does one pass and then disables
 * itself, and ResizeNow re-enables it so the next frame repeats the pass. Init fetches the grid
 * and widget on the first pass.
 */
using UnityEngine;
using System;


[AddComponentMenu("NGUI/UI/Content Size Fitter")]
[RequireComponent(typeof(UIGrid))]
[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class UIContentSizeFitter : MonoBehaviour
{
    UIGrid grid;
    protected UIWidget widget;
    /// <summary>
    /// Added on both sides: with Buffer 5 and children spanning 100 units, the fitted size becomes
    /// 110.
    /// </summary>
    public int Buffer = 0;
    protected bool initialized;

    public UIContentSizeFitter()
    {
    }

    protected virtual void Init()
    {

        grid = GetComponent<UIGrid>();
        if (grid == null) { Debug.LogError(string.Format("UIContentSizeFitter {0} is missing Grid.", name)); }

        widget = GetComponent<UIWidget>();
        if (widget == null) { Debug.LogError(string.Format("UIContentSizeFitter {0} is missing Widget.", name)); }

        initialized = true;
    }

    [ContextMenu("Execute")]
    public void Update()
    {
        // Disabling first makes each ResizeNow call produce a single pass.
        enabled = false;

        if (!NGUITools.GetActive(gameObject)) { return; }

        if (!initialized) { Init(); }


        // An empty Bounds sits at the origin, so the result always includes the local origin of
        // this transform.
        Bounds bb = new Bounds();
        UIWidget[] _widgets = GetComponentsInChildren<UIWidget>(false);

        foreach (UIWidget w in _widgets)
        {
            // Skipping its own widget keeps the current size from feeding back into the
            // measurement.
            if (widget == w) { continue; }
            bb.Encapsulate(w.CalculateBounds(transform));
        }

        // The widget's current size supplies the axis that is not being fitted.
        Bounds bOrg = widget.CalculateBounds();

        // Any other arrangement value leaves the widget's size unchanged.
        if (grid.arrangement == UIGrid.Arrangement.Horizontal)
        {
            NGUIMath.ResizeWidget(widget, widget.pivot,
                                  bb.size.x + (float)Buffer * 2,
                                  bOrg.size.y,
                                  widget.minWidth, widget.minHeight);
        }
        else if (grid.arrangement == UIGrid.Arrangement.Vertical)
        {
            NGUIMath.ResizeWidget(widget, widget.pivot,
                                  bOrg.size.x,
                                  bb.size.y + (float)Buffer * 2,
                                  widget.minWidth, widget.minHeight);
        }
    }

    public void ResizeNow()
    {
        enabled = true;
    }
}
