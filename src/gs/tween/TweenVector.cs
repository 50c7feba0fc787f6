using UnityEngine;

namespace gs.tween
{
    /// <summary>A tweened Vector3, with the usual ease functions.</summary>
    public class TweenVector : TweenValue<Vector3>
    {
        public override Vector3 Linear(Vector3 start, Vector3 end, float t)
        {
            return start + (end - start) * t;
        }

        /// <summary>Fast at first, slowing to the end (quadratic).</summary>
        public Vector3 EaseOutQuad(Vector3 start, Vector3 end, float t)
        {
            return Linear(start, end, 1f - (1f - t) * (1f - t));
        }

        /// <summary>Fast at first, slowing to the end (quartic).</summary>
        public Vector3 EastOutQrt(Vector3 start, Vector3 end, float t)
        {
            float u = 1f - t;
            return Linear(start, end, 1f - u * u * u * u);
        }
    }
}
