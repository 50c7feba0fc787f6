// Stand-in for NGUI's UISlider: a progress bar the player sets: a press or a drag on its collider sets the value at the
// pointer's point along its foreground widget, from 0 at its left edge to 1 at its right edge (no thumb is moved).
using UnityEngine;

public class UISlider : UIProgressBar
{
    private void OnPress(bool pressed)
    {
        if (pressed)
        {
            SetFromScreen(UICamera.lastEventPosition);
        }
    }

    private void OnDrag(Vector2 delta)
    {
        SetFromScreen(UICamera.lastEventPosition);
    }

    private void SetFromScreen(Vector2 point)
    {
        UIWidget fg = foregroundWidget;
        Camera cam = UICamera.currentCamera;
        if (fg == null || cam == null)
        {
            return;
        }
        Vector3[] corners = fg.worldCorners;
        float left = cam.WorldToScreenPoint(corners[0]).x;
        float right = cam.WorldToScreenPoint(corners[2]).x;
        if (right > left)
        {
            value = (point.x - left) / (right - left);
        }
    }
}
