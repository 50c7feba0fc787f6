// Stand-in for LeanTween's LTDescr (one tween and its fluent settings) and LeanTweenType (the easing curves and loop kinds).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks one tween's settings and advances it each frame: Step waits out the delay, takes start
/// values in Begin, eases the ratio and applies it, then ends the tween, restarts it or reverses it
/// by its loop settings. LeanTweenType here has fewer values than LeanTween's, which also has
/// curves such as easeOutBack, easeOutElastic, easeOutBounce and punch; Ease treats any value it
/// lacks, and notUsed, once, clamp and pingPong, as linear.
/// </summary>
public enum LeanTweenType
{
    notUsed,
    linear,
    easeOutQuad,
    easeInQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeInExpo,
    easeOutExpo,
    easeInOutExpo,
    once,
    clamp,
    pingPong
}

public class LTDescr
{
    internal enum Kind
    {
        Value,
        Move,
        MoveLocal,
        MoveToTransform,
        Scale,
        Alpha,
        Spline,
        SplineLocal,
        DelayedCall
    }

    internal readonly Kind kind;
    internal readonly bool hasTarget;
    internal Vector3 from;
    internal Vector3 to;
    internal Transform toTransform;
    internal LTSpline spline;
    internal bool removed;

    private readonly List<Renderer> alphaRenderers = new List<Renderer>();
    private bool started;
    private float passed;
    private bool reversed;
    private Action onStart;
    private Action<float> onUpdateFloat;
    private Action onComplete;
    private Action<object> onCompleteObject;
    private object onCompleteParam;

    internal LTDescr(int id, Kind kind, GameObject gameObject, float time)
    {
        this.id = id;
        this.kind = kind;
        this.gameObject = gameObject;
        hasTarget = gameObject != null;
        trans = hasTarget ? gameObject.transform : null;
        this.time = time;
        tweenType = LeanTweenType.linear;
        loopType = LeanTweenType.once;
    }

    public int id { get; private set; }

    /// <summary>The id that <see cref="LeanTween.cancel(int)"/> takes.</summary>
    public int uniqueId { get { return id; } }

    public GameObject gameObject { get; private set; }
    public Transform trans { get; private set; }
    public float time { get; private set; }
    public float delay { get; private set; }
    public LeanTweenType tweenType { get; private set; }
    public LeanTweenType loopType { get; private set; }
    /// <summary>Plays left (counting the current one); negative means for ever, 0 means once.</summary>
    public int loopCount { get; private set; }
    public bool onCompleteOnRepeat { get; private set; }

    // ---- fluent settings

    public LTDescr setEase(LeanTweenType easeType)
    {
        tweenType = easeType;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setTime(float time)
    {
        this.time = time;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        onCompleteObject = null;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        return setOnComplete(onComplete, null);
    }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam)
    {
        onCompleteObject = onComplete;
        this.onCompleteParam = onCompleteParam;
        this.onComplete = null;
        return this;
    }

    public LTDescr setOnCompleteParam(object onCompleteParam)
    {
        this.onCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnCompleteOnRepeat(bool isOn)
    {
        onCompleteOnRepeat = isOn;
        return this;
    }

    /// <summary>Restarts from the beginning each time the end is reached, for ever.</summary>
    public LTDescr setLoopClamp()
    {
        return setLoopClamp(-1);
    }

    public LTDescr setLoopClamp(int loops)
    {
        loopType = LeanTweenType.clamp;
        loopCount = loops;
        return this;
    }

    /// <summary>Goes back and forth, for ever.</summary>
    public LTDescr setLoopPingPong()
    {
        return setLoopPingPong(-1);
    }

    /// <summary>Goes back and forth; each of the loops is there and back.</summary>
    public LTDescr setLoopPingPong(int loops)
    {
        loopType = LeanTweenType.pingPong;
        loopCount = loops < 0 ? -1 : loops * 2;
        return this;
    }

    public LTDescr setLoopOnce()
    {
        loopType = LeanTweenType.once;
        loopCount = 0;
        return this;
    }

    public LTDescr setRepeat(int repeat)
    {
        loopCount = repeat;
        if (loopType == LeanTweenType.once)
        {
            loopType = LeanTweenType.clamp;
        }
        return this;
    }

    // ---- running (called by LeanTween's Update)

    /// <summary>Advances the tween; true when it has finished.</summary>
    internal bool Step(float dt)
    {
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f)
            {
                return false;
            }
            dt = -delay;
            delay = 0f;
        }
        if (!started)
        {
            started = true;
            Begin();
            if (onStart != null)
            {
                onStart();
            }
            if (removed)
            {
                return false;
            }
        }

        passed += dt;
        float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        Apply(Ease(tweenType, reversed ? 1f - ratio : ratio));
        if (ratio < 1f || removed)
        {
            return false;
        }

        if (loopType == LeanTweenType.once || loopCount == 0 || loopCount == 1)
        {
            return true;
        }
        if (loopCount > 0)
        {
            loopCount--;
        }
        passed = 0f;
        if (loopType == LeanTweenType.pingPong)
        {
            reversed = !reversed;
        }
        if (onCompleteOnRepeat)
        {
            CallOnComplete();
        }
        return false;
    }

    internal void CallOnComplete()
    {
        if (onComplete != null)
        {
            onComplete();
        }
        else if (onCompleteObject != null)
        {
            onCompleteObject(onCompleteParam);
        }
    }

    /// <summary>Takes the start values when the tween starts (after its delay).</summary>
    private void Begin()
    {
        switch (kind)
        {
            case Kind.Move:
            case Kind.MoveToTransform:
                from = trans.position;
                break;
            case Kind.MoveLocal:
                from = trans.localPosition;
                break;
            case Kind.Scale:
                from = trans.localScale;
                break;
            case Kind.Alpha:
                alphaRenderers.AddRange(gameObject.GetComponentsInChildren<Renderer>());
                from = new Vector3(alphaRenderers.Count > 0 ? GetAlpha(alphaRenderers[0]) : 1f, 0f, 0f);
                break;
        }
    }

    private void Apply(float t)
    {
        switch (kind)
        {
            case Kind.Value:
                if (onUpdateFloat != null)
                {
                    onUpdateFloat(from.x + (to.x - from.x) * t);
                }
                return;
            case Kind.Move:
                trans.position = Vector3.LerpUnclamped(from, to, t);
                break;
            case Kind.MoveToTransform:
                if (toTransform != null)
                {
                    to = toTransform.position;
                }
                trans.position = Vector3.LerpUnclamped(from, to, t);
                break;
            case Kind.MoveLocal:
                trans.localPosition = Vector3.LerpUnclamped(from, to, t);
                break;
            case Kind.Scale:
                trans.localScale = Vector3.LerpUnclamped(from, to, t);
                break;
            case Kind.Alpha:
                float a = from.x + (to.x - from.x) * t;
                foreach (Renderer r in alphaRenderers)
                {
                    if (r != null)
                    {
                        SetAlpha(r, a);
                    }
                }
                break;
            case Kind.Spline:
                trans.position = spline.point(t);
                break;
            case Kind.SplineLocal:
                trans.localPosition = spline.point(t);
                break;
        }
        if (onUpdateFloat != null)
        {
            onUpdateFloat(t);
        }
    }

    private static float GetAlpha(Renderer r)
    {
        var sprite = r as SpriteRenderer;
        return sprite != null ? sprite.color.a : r.material.color.a;
    }

    private static void SetAlpha(Renderer r, float a)
    {
        var sprite = r as SpriteRenderer;
        if (sprite != null)
        {
            Color c = sprite.color;
            c.a = a;
            sprite.color = c;
        }
        else
        {
            Color c = r.material.color;
            c.a = a;
            r.material.color = c;
        }
    }

    /// <summary>The eased ratio for a linear ratio t in [0, 1].</summary>
    internal static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad:
                return t * t;
            case LeanTweenType.easeOutQuad:
                return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeInCubic:
                return t * t * t;
            case LeanTweenType.easeOutCubic:
                return 1f - Mathf.Pow(1f - t, 3f);
            case LeanTweenType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - 4f * Mathf.Pow(1f - t, 3f);
            case LeanTweenType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine:
                return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            case LeanTweenType.easeInExpo:
                return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case LeanTweenType.easeOutExpo:
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            default:
                return t;
        }
    }
}
