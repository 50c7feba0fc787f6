// Stand-in for NGUI's UIProgressBar: a 0..1 value shown on its foreground widget; onChange runs when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    /// <summary>The bar whose onChange delegates are running.</summary>
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>The foreground widget that shows the value (a view sets "mFG").</summary>
    [SerializeField] protected Object mFG;
    [SerializeField] protected float mValue = 1f;

    public UIWidget foregroundWidget
    {
        get { return NGUITools.ComponentOf<UIWidget>(mFG); }
        set { mFG = value; }
    }

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v)
            {
                return;
            }
            mValue = v;
            ForceUpdate();
            UIProgressBar before = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = before;
            }
        }
    }

    /// <summary>Shows the value, filling left to right: a Filled sprite's fill amount, else the widget's drawn region.</summary>
    public void ForceUpdate()
    {
        UIWidget fg = foregroundWidget;
        if (fg == null)
        {
            return;
        }
        UIBasicSprite sprite = fg as UIBasicSprite;
        if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
        {
            sprite.fillAmount = mValue;
        }
        else
        {
            fg.drawRegion = new Vector4(0f, 0f, mValue, 1f);
        }
    }

    protected virtual void Start()
    {
        ForceUpdate();
    }
}
