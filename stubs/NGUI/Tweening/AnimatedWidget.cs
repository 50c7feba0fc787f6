// Stand-in for NGUI's AnimatedWidget: an animatable width and height copied to the object's widget every LateUpdate.
using UnityEngine;

public class AnimatedWidget : MonoBehaviour
{
    public float width = 1f;
    public float height = 1f;

    protected virtual void LateUpdate()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.width = Mathf.RoundToInt(width);
            widget.height = Mathf.RoundToInt(height);
        }
    }
}
