// Stand-in for Unity's UnityEngine.Random: a seedable xorshift128 generator whose state can be saved and restored.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>The generator's whole state; restoring it replays the same sequence.</summary>
        [Serializable]
        public struct State
        {
            [JsonProperty] private uint s0;
            [JsonProperty] private uint s1;
            [JsonProperty] private uint s2;
            [JsonProperty] private uint s3;

            internal State(uint s0, uint s1, uint s2, uint s3)
            {
                this.s0 = s0;
                this.s1 = s1;
                this.s2 = s2;
                this.s3 = s3;
            }

            internal uint Next()
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        private static State current;

        static Random()
        {
            InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
        }

        public static State state
        {
            get { return current; }
            set { current = value; }
        }

        public static void InitState(int seed)
        {
            // Spread the seed over the four words (the multiplier is the one of Knuth's classic initialiser).
            uint s0 = (uint)seed;
            uint s1 = s0 * 1812433253u + 1u;
            uint s2 = s1 * 1812433253u + 1u;
            uint s3 = s2 * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0u)
            {
                s3 = 1u;
            }
            current = new State(s0, s1, s2, s3);
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (current.Next() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int in [min, max): max excluded (min when they are equal).</summary>
        public static int Range(int min, int max)
        {
            long span = (long)max - min;
            if (span == 0)
            {
                return min;
            }
            uint r = current.Next();
            if (span > 0)
            {
                return (int)(min + (long)(r % (ulong)span));
            }
            return (int)(min - (long)(r % (ulong)(-span)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                // Each try draws three values and may repeat, so one call advances the state by a
                // varying number of steps; results after a given seed need not match Unity's.
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqr = v.sqrMagnitude;
                    if (sqr > 1e-6f && sqr <= 1f)
                    {
                        return v / (float)Math.Sqrt(sqr);
                    }
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * Math.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }
}
