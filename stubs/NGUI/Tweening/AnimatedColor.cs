// Stand-in for NGUI's AnimatedColor: an animatable color copied to the object's widget every LateUpdate.
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class AnimatedColor : MonoBehaviour
{
    public Color color = Color.white;

    protected virtual void LateUpdate()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = color;
        }
    }
}
