using UnityEngine;

namespace gs.tween
{
    /// <summary>
    /// A value that moves from a start value to an end value over Duration seconds of game time (Time.time), along an
    /// ease function. SetEndValue starts a new move from the current value (or jumps there when setStart is true, or
    /// when the duration is 0); Value is where the move is now.
    /// </summary>
    public abstract class TweenValue<T>
    {
        /// <summary>The value at progress t (0 to 1) of a move from start to end.</summary>
        public delegate T EaseFunctionDelegate(T start, T end, float t);

        private T startValue;
        private T endValue;
        private float startTime;

        protected TweenValue()
        {
            EaseFunction = Linear;
        }

        /// <summary>The length of a move, in seconds.</summary>
        public float Duration { get; set; }

        public EaseFunctionDelegate EaseFunction { get; set; }

        /// <summary>How far the current move is, from 0 to 1.</summary>
        public float Progress
        {
            get
            {
                if (Duration <= 0f)
                {
                    return 1f;
                }
                return Mathf.Clamp01((Time.time - startTime) / Duration);
            }
        }

        public T Value
        {
            get
            {
                float t = Progress;
                if (t >= 1f)
                {
                    return endValue;
                }
                EaseFunctionDelegate ease = EaseFunction ?? Linear;
                return ease(startValue, endValue, t);
            }
        }

        public void SetEndValue(T value, bool setStart = false)
        {
            startValue = setStart ? value : Value;
            endValue = value;
            startTime = Time.time;
        }

        public abstract T Linear(T start, T end, float t);
    }
}
