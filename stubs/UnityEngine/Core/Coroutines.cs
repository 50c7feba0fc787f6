// Stand-in for Unity's coroutines: YieldInstruction, Coroutine, the Wait* instructions and the scheduler that resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine at the first frame whose game time has passed the given seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Resumes the coroutine after LateUpdate, in the same frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>There is no physics step: resumes the coroutine on the next frame.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that holds the coroutine while keepWaiting is true (checked each frame after Update).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits for unscaled time (the sum of the frame times the host runs).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Seconds;
        private double m_Until = -1;

        public WaitForSecondsRealtime(float time)
        {
            m_Seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0)
                {
                    // The deadline is measured against the summed host frame times, so it moves
                    // only while Frame runs; Unity measures realtimeSinceStartup, which keeps
                    // advancing with the wall clock between frames.
                    m_Until = Time.s_RealTime + m_Seconds;
                }
                if (Time.s_RealTime < m_Until)
                {
                    return true;
                }
                m_Until = -1;
                return false;
            }
        }
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        internal StandIn.CoroutineScheduler.WaitKind m_Kind;
        internal object m_WaitObject;
        internal int m_YieldFrame;
        internal long m_Serial;
        internal double m_Until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Runs coroutines: the first step when started, then after Update (null, WaitForSeconds, custom instructions,
    /// async operations) or at the end of the frame (WaitForEndOfFrame). A nested IEnumerator runs as its own coroutine
    /// and the parent resumes as soon as it ends. A coroutine stops when its script is destroyed or its GameObject
    /// leaves the active hierarchy; an exception in a step is logged and ends that coroutine.</summary>
    internal static class CoroutineScheduler
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Child,
            Custom,
            Async
        }

        private static readonly List<Coroutine> s_Active = new List<Coroutine>();
        private static long s_Serial;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!Object.IsAlive(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the script has been destroyed.");
                return null;
            }
            if (!owner.m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine, methodName);
            s_Active.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static bool OwnerRunning(Coroutine c)
        {
            return Object.IsAlive(c.m_Owner) && c.m_Owner.m_GameObject.IsLive;
        }

        private static void Step(Coroutine c)
        {
            if (c.m_Done)
            {
                return;
            }
            if (!OwnerRunning(c))
            {
                Finish(c, false);
                return;
            }
            object current;
            try
            {
                if (!c.m_Routine.MoveNext())
                {
                    Finish(c, true);
                    return;
                }
                current = c.m_Routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e, c.m_Owner);
                Finish(c, true);
                return;
            }
            Wait(c, current);
        }

        private static void Wait(Coroutine c, object current)
        {
            c.m_YieldFrame = Time.s_FrameCount;
            c.m_Serial = ++s_Serial;
            c.m_WaitObject = current;
            if (current == null)
            {
                c.m_Kind = WaitKind.NextFrame;
            }
            else if (current is WaitForSeconds seconds)
            {
                c.m_Kind = WaitKind.Seconds;
                c.m_Until = Time.s_Time + seconds.m_Seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                c.m_Kind = WaitKind.EndOfFrame;
            }
            else if (current is CustomYieldInstruction)
            {
                c.m_Kind = WaitKind.Custom;
            }
            else if (current is AsyncOperation)
            {
                c.m_Kind = WaitKind.Async;
            }
            else if (current is Coroutine || current is IEnumerator)
            {
                Coroutine child = current as Coroutine ?? Start(c.m_Owner, (IEnumerator)current, null);
                c.m_WaitObject = child;
                if (child == null || child.m_Done)
                {
                    c.m_Kind = WaitKind.NextFrame;
                }
                else
                {
                    c.m_Kind = WaitKind.Child;
                    child.m_Waiters.Add(c);
                }
            }
            else
            {
                // Any other yielded object, WaitForFixedUpdate included, waits one frame here;
                // Unity resumes WaitForFixedUpdate after the next physics step instead.
                c.m_Kind = WaitKind.NextFrame;
            }
        }

        private static void Finish(Coroutine c, bool resumeWaiters)
        {
            c.m_Done = true;
            c.m_Kind = WaitKind.None;
            c.m_WaitObject = null;
            Coroutine[] waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            if (!resumeWaiters)
            {
                return;
            }
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.m_Done && waiter.m_Kind == WaitKind.Child && ReferenceEquals(waiter.m_WaitObject, c))
                {
                    Step(waiter);
                }
            }
        }

        /// <summary>Resumes the coroutines whose wait is over; called after Update.</summary>
        internal static void ResumeAfterUpdate()
        {
            int frame = Time.s_FrameCount;
            foreach (Coroutine c in s_Active.ToArray())
            {
                if (c.m_Done || c.m_Kind == WaitKind.EndOfFrame)
                {
                    continue;
                }
                if (!OwnerRunning(c))
                {
                    Finish(c, false);
                    continue;
                }
                if (IsReady(c, frame))
                {
                    Step(c);
                }
            }
            s_Active.RemoveAll(c => c.m_Done);
        }

        private static bool IsReady(Coroutine c, int frame)
        {
            switch (c.m_Kind)
            {
                case WaitKind.NextFrame:
                    return c.m_YieldFrame < frame;
                case WaitKind.Seconds:
                    return c.m_YieldFrame < frame && Time.s_Time >= c.m_Until;
                case WaitKind.Child:
                    return ((Coroutine)c.m_WaitObject).m_Done;
                case WaitKind.Async:
                    return c.m_YieldFrame < frame && ((AsyncOperation)c.m_WaitObject).isDone;
                case WaitKind.Custom:
                    if (c.m_YieldFrame >= frame)
                    {
                        return false;
                    }
                    try
                    {
                        return !((CustomYieldInstruction)c.m_WaitObject).keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c.m_Owner);
                        Finish(c, true);
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>Resumes the coroutines that yielded WaitForEndOfFrame before this point; called after LateUpdate.</summary>
        internal static void ResumeEndOfFrame()
        {
            long phaseStart = s_Serial;
            foreach (Coroutine c in s_Active.ToArray())
            {
                if (!c.m_Done && c.m_Kind == WaitKind.EndOfFrame && c.m_Serial <= phaseStart)
                {
                    Step(c);
                }
            }
            s_Active.RemoveAll(c => c.m_Done);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine, string methodName)
        {
            foreach (Coroutine c in s_Active)
            {
                if (!ReferenceEquals(c.m_Owner, owner) || c.m_Done)
                {
                    continue;
                }
                if ((routine != null && ReferenceEquals(c.m_Routine, routine))
                    || (coroutine != null && ReferenceEquals(c, coroutine))
                    || (methodName != null && c.m_MethodName == methodName))
                {
                    c.m_Done = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Active)
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    c.m_Done = true;
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_Active)
            {
                c.m_Done = true;
            }
            s_Active.Clear();
        }
    }
}
