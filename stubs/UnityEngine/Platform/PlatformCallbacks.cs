// Stand-in plumbing for Unity's platform services: runs their callbacks on the main thread at the next frame, as Unity's services do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PlatformCallbacks
    {
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static PlatformCallbackRunner runner;

        /// <summary>Queues a callback for the next frame (from the main thread).</summary>
        public static void Post(Action callback)
        {
            lock (queue)
            {
                queue.Enqueue(callback);
            }
            if (runner == null)
            {
                runner = new GameObject("PlatformCallbacks").AddComponent<PlatformCallbackRunner>();
            }
        }

        internal static void RunPending()
        {
            while (true)
            {
                Action callback;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        return;
                    }
                    callback = queue.Dequeue();
                }
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal sealed class PlatformCallbackRunner : MonoBehaviour
    {
        private void Update()
        {
            PlatformCallbacks.RunPending();
        }
    }
}
