// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget or panel on the same object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private UIRect mRect;

    public float value
    {
        get { return Rect != null ? Rect.alpha : 1f; }
        set
        {
            if (Rect != null)
            {
                Rect.alpha = value;
            }
        }
    }

    private UIRect Rect
    {
        get
        {
            if (mRect == null)
            {
                mRect = GetComponent<UIRect>();
            }
            return mRect;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
