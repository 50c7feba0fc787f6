// Stand-in for LeanTween's LTSpline: a Catmull-Rom spline through pts[1..n-2] (pts[0] and pts[n-1] are control points), walked at
// constant speed: point(ratio) is the point at that share of the spline's length.
using UnityEngine;

public class LTSpline
{
    private const int SAMPLES_PER_SECTION = 32;

    public Vector3[] pts;
    /// <summary>Length of the spline.</summary>
    public float distance;

    private readonly Vector3[] controls;
    private readonly Vector3[] samples;
    private readonly float[] lengths;

    public LTSpline(params Vector3[] pts)
    {
        this.pts = pts ?? new Vector3[0];
        controls = ControlsFor(this.pts);

        int sections = controls.Length - 3;
        samples = new Vector3[sections * SAMPLES_PER_SECTION + 1];
        lengths = new float[samples.Length];
        for (int k = 0; k < samples.Length; k++)
        {
            samples[k] = interp((float)k / (samples.Length - 1));
            if (k > 0)
            {
                lengths[k] = lengths[k - 1] + Vector3.Distance(samples[k - 1], samples[k]);
            }
        }
        distance = lengths[lengths.Length - 1];
    }

    /// <summary>The point at that share (0..1) of the spline's length.</summary>
    public Vector3 point(float ratio)
    {
        if (distance <= 0f)
        {
            return samples[0];
        }
        float target = Mathf.Clamp01(ratio) * distance;
        int lo = 0;
        int hi = lengths.Length - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (lengths[mid] < target)
            {
                lo = mid;
            }
            else
            {
                hi = mid;
            }
        }
        float span = lengths[hi] - lengths[lo];
        return Vector3.Lerp(samples[lo], samples[hi], span > 0f ? (target - lengths[lo]) / span : 0f);
    }

    /// <summary>The point at parameter t (0..1) of the curve, without constant-speed correction.</summary>
    public Vector3 interp(float t)
    {
        int sections = controls.Length - 3;
        t = Mathf.Clamp01(t);
        int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        float u = t * sections - current;
        Vector3 a = controls[current];
        Vector3 b = controls[current + 1];
        Vector3 c = controls[current + 2];
        Vector3 d = controls[current + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
            + (2f * a - 5f * b + 4f * c - d) * (u * u)
            + (-a + c) * u
            + 2f * b);
    }

    /// <summary>The share of the spline's length at the spline point nearest to pt.</summary>
    public float ratioAtPoint(Vector3 pt)
    {
        int nearest = 0;
        float best = float.MaxValue;
        for (int k = 0; k < samples.Length; k++)
        {
            float d = (samples[k] - pt).sqrMagnitude;
            if (d < best)
            {
                best = d;
                nearest = k;
            }
        }
        return distance > 0f ? lengths[nearest] / distance : 0f;
    }

    public void place(Transform transform, float ratio)
    {
        transform.position = point(ratio);
    }

    public void placeLocal(Transform transform, float ratio)
    {
        transform.localPosition = point(ratio);
    }

    /// <summary>At least four control points: with fewer, the end points are repeated as their own controls.</summary>
    private static Vector3[] ControlsFor(Vector3[] pts)
    {
        if (pts.Length >= 4)
        {
            return pts;
        }
        if (pts.Length == 0)
        {
            return new Vector3[4];
        }
        Vector3 first = pts[0];
        Vector3 last = pts[pts.Length - 1];
        if (pts.Length == 3)
        {
            return new[] { first, first, pts[1], last, last };
        }
        return new[] { first, first, last, last };
    }
}
