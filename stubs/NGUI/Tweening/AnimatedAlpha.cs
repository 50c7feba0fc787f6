// Stand-in for NGUI's AnimatedAlpha: an animatable alpha copied to the object's widget or panel every LateUpdate.
using UnityEngine;

public class AnimatedAlpha : MonoBehaviour
{
    public float alpha = 1f;

    protected virtual void LateUpdate()
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = alpha;
        }
    }
}
