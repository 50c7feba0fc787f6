// Stand-in for Unity's UnityEngine.Time: game time advanced by the host's frames.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_RealTime;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;

        /// <summary>Game time at the start of this frame, in seconds.</summary>
        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        /// <summary>There is no time scale: the same as deltaTime.</summary>
        public static float unscaledDeltaTime
        {
            get { return s_DeltaTime; }
        }

        /// <summary>There is no separate physics step: the same as time.</summary>
        public static float fixedTime
        {
            get { return (float)s_Time; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        internal static void BeginFrame(float deltaTime)
        {
            s_FrameCount++;
            s_DeltaTime = deltaTime;
            s_Time += deltaTime;
            s_RealTime += deltaTime;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_RealTime = 0;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
        }
    }
}
