// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent<T0>.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A list of listeners called in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEvent<T0>
    {
        private UnityAction<T0> m_Calls;

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls += call;
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls -= call;
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0> calls = m_Calls;
            if (calls != null)
            {
                calls(arg0);
            }
        }
    }
}
