// Stand-in for NGUI's UIToggle: a checkbox or radio button; clicks flip it, a group keeps one on, onChange runs on changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static readonly List<UIToggle> list = new List<UIToggle>();

    /// <summary>The toggle whose onChange delegates are running.</summary>
    public static UIToggle current;

    /// <summary>Toggles sharing a non-zero group are radio buttons.</summary>
    public int group;
    /// <summary>Shown (alpha 1) while the toggle is on; a view sets "mActiveSprite".</summary>
    [SerializeField] private Object mActiveSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool mIsActive;
    private bool mStarted;

    public UIWidget activeSprite
    {
        get { return NGUITools.ComponentOf<UIWidget>(mActiveSprite); }
        set { mActiveSprite = value; }
    }

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted)
            {
                startsActive = value;
            }
            else if (group == 0 || value || optionCanBeNone)
            {
                Set(value, true);
            }
        }
    }

    public void Start()
    {
        if (mStarted)
        {
            return;
        }
        mStarted = true;
        mIsActive = startsActive;
        ShowState();
    }

    public void Set(bool state, bool notify = true)
    {
        if (!mStarted)
        {
            startsActive = state;
            mIsActive = state;
            ShowState();
            return;
        }
        if (mIsActive == state)
        {
            return;
        }
        if (group != 0 && state)
        {
            foreach (UIToggle other in list.ToArray())
            {
                if (other != this && other.group == group)
                {
                    other.Set(false, notify);
                }
            }
        }
        mIsActive = state;
        ShowState();
        if (notify)
        {
            UIToggle before = current;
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

    protected virtual void OnEnable()
    {
        list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }

    protected virtual void OnClick()
    {
        if (enabled && UICamera.currentTouchID != -2)
        {
            value = !value;
        }
    }

    private void ShowState()
    {
        UIWidget sprite = activeSprite;
        if (sprite != null)
        {
            // The alpha is set at once in this stub, whereas NGUI fades the active sprite with a
            // short TweenAlpha unless instantTween is set or the toggle is inactive.
            sprite.alpha = mIsActive ? 1f : 0f;
        }
    }
}
