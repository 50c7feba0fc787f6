// Stand-in for Unity's UnityEngine.MonoBehaviour: the base of scripts, with coroutines.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Starts a coroutine: its first step runs now, the rest as it yields (see Coroutines.cs).</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return CoroutineScheduler.Start(this, routine, null);
        }

        /// <summary>Starts the IEnumerator method of that name on this script (with no argument or one).</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindCoroutineMethod(GetType(), methodName, value != null);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
            IEnumerator routine;
            try
            {
                routine = (IEnumerator)method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
            return CoroutineScheduler.Start(this, routine, methodName);
        }

        private static MethodInfo FindCoroutineMethod(Type type, string methodName, bool withArgument)
        {
            MethodInfo fallback = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == (withArgument ? 1 : 0))
                    {
                        return m;
                    }
                    if (count <= 1 && fallback == null)
                    {
                        fallback = m;
                    }
                }
            }
            return fallback;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            CoroutineScheduler.Stop(this, routine, null, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            CoroutineScheduler.Stop(this, null, routine, null);
        }

        public void StopCoroutine(string methodName)
        {
            CoroutineScheduler.Stop(this, null, null, methodName);
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }
    }
}
