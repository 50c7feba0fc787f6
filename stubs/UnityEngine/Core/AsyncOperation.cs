// Stand-in for Unity's UnityEngine.AsyncOperation and ResourceRequest: work that completes at the start of the next frame.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private readonly Action m_Work;
        private bool m_IsDone;

        internal AsyncOperation(Action work)
        {
            m_Work = work;
            Host.QueueOperation(this);
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_IsDone ? 1f : 0f; }
        }

        /// <summary>Does the work (once) and marks the operation done.</summary>
        internal void Complete()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            try
            {
                DoWork();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal virtual void DoWork()
        {
            if (m_Work != null)
            {
                m_Work();
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        private readonly string m_Path;
        private readonly Type m_Type;
        private Object m_Asset;

        internal ResourceRequest(string path, Type type) : base(null)
        {
            m_Path = path;
            m_Type = type;
        }

        /// <summary>The loaded asset; reading it before the request is done finishes the load at once, as in Unity.</summary>
        public Object asset
        {
            get
            {
                Complete();
                return m_Asset;
            }
        }

        internal override void DoWork()
        {
            m_Asset = Resources.Load(m_Path, m_Type);
        }
    }
}
