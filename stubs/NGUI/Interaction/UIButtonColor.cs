// Stand-in for NGUI's UIButtonColor: tints its target's widget by state (normal, hover, pressed, disabled) as events arrive.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled
    }

    /// <summary>The object whose widget is tinted (a view sets "mTweenTarget"; this object when unset).</summary>
    [SerializeField] private Object mTweenTarget;
    public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
    public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    protected State mState = State.Normal;
    protected UIWidget mWidget;
    protected Color mDefaultColor = Color.white;
    protected bool mInitDone;

    public GameObject tweenTarget
    {
        get { return NGUITools.GameObjectOf(mTweenTarget); }
        set { mTweenTarget = value; }
    }

    public State state
    {
        get { return mState; }
        set { SetState(value, false); }
    }

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    /// <summary>Sets the state and tints the target's widget at once (the normal tint is the widget's color when first seen).</summary>
    public virtual void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        if (mWidget != null)
        {
            // In this stub, instant is ignored and the color is set at once; NGUI's UIButtonColor
            // fades to it with a TweenColor over its duration unless instant is true.
            mWidget.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
        }
    }

    protected void Init()
    {
        if (mInitDone)
        {
            return;
        }
        mInitDone = true;
        if (tweenTarget == null)
        {
            tweenTarget = gameObject;
        }
        mWidget = tweenTarget.GetComponent<UIWidget>();
        if (mWidget != null)
        {
            mDefaultColor = mWidget.color;
        }
    }

    protected virtual void OnEnable()
    {
        if (mInitDone)
        {
            SetState(State.Normal, true);
        }
    }

    protected virtual void OnDisable()
    {
        if (mInitDone)
        {
            SetState(State.Normal, true);
        }
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled)
        {
            SetState(isOver ? State.Hover : State.Normal, false);
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isEnabled)
        {
            SetState(isPressed ? State.Pressed : State.Normal, false);
        }
    }

    protected virtual void OnDragOver()
    {
        if (isEnabled && UICamera.currentTouch != null && UICamera.currentTouch.pressed == gameObject)
        {
            SetState(State.Pressed, false);
        }
    }

    protected virtual void OnDragOut()
    {
        if (isEnabled)
        {
            SetState(State.Normal, false);
        }
    }
}
