// Stand-in for LeanTween's static API: tweens of values, positions, scale, alpha and splines that run over game time (Time.deltaTime)
// and reach their end values. A hidden "~LeanTween" object, created on first use, advances them in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween runner;
    private static int lastId;

    /// <summary>Number of tweens that are running or waiting for their delay.</summary>
    public static int tweensRunning { get { return tweens.Count; } }

    // ---- creating tweens

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Value, time);
        d.from = new Vector3(from, 0f, 0f);
        d.to = new Vector3(to, 0f, 0f);
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Move, time);
        d.to = to;
        return d;
    }

    /// <summary>Moves to a transform's position, following it if it moves during the tween.</summary>
    public static LTDescr move(GameObject gameObject, Transform to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.MoveToTransform, time);
        d.toTransform = to;
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.MoveLocal, time);
        d.to = to;
        return d;
    }

    /// <summary>Moves along an <see cref="LTSpline"/> through the points (the first and last points are its control points).</summary>
    public static LTDescr moveSpline(GameObject gameObject, Vector3[] path, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Spline, time);
        d.spline = new LTSpline(path);
        return d;
    }

    public static LTDescr moveSplineLocal(GameObject gameObject, Vector3[] path, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.SplineLocal, time);
        d.spline = new LTSpline(path);
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Scale, time);
        d.to = to;
        return d;
    }

    /// <summary>Fades the alpha of the renderers' colours (sprite colours, or material colours) on the object and its children.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Alpha, time);
        d.to = new Vector3(to, 0f, 0f);
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.DelayedCall, delayTime);
        d.setOnComplete(callback);
        return d;
    }

    // ---- cancelling

    /// <summary>Stops every tween on the object without calling their onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (gameObject == null)
        {
            return;
        }
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.hasTarget && d.gameObject == gameObject)
            {
                Remove(d);
                if (callOnComplete)
                {
                    d.CallOnComplete();
                }
            }
        }
    }

    public static void cancel(GameObject gameObject, int uniqueId)
    {
        LTDescr d = tweens.Find(t => t.uniqueId == uniqueId);
        if (d != null && d.gameObject == gameObject)
        {
            Remove(d);
        }
    }

    /// <summary>Stops the tween with that id, if it is still running.</summary>
    public static void cancel(int uniqueId)
    {
        LTDescr d = tweens.Find(t => t.uniqueId == uniqueId);
        if (d != null)
        {
            Remove(d);
        }
    }

    // ---- running

    private static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, float time)
    {
        if (runner == null)
        {
            var host = new GameObject("~LeanTween");
            DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTween>();
        }
        var d = new LTDescr(++lastId, kind, gameObject, time);
        tweens.Add(d);
        return d;
    }

    private static void Remove(LTDescr d)
    {
        d.removed = true;
        tweens.Remove(d);
    }

    private void Update()
    {
        if (runner != this)
        {
            return;
        }
        float dt = Time.deltaTime;
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.removed)
            {
                continue;
            }
            if (d.hasTarget && d.gameObject == null)
            {
                Remove(d);
                continue;
            }
            if (d.Step(dt))
            {
                Remove(d);
                d.CallOnComplete();
            }
        }
    }

    private void OnDestroy()
    {
        if (runner == this)
        {
            runner = null;
            tweens.Clear();
        }
    }
}
