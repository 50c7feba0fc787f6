// Stand-in for NGUI's EventDelegate: a callback, or a method named on a target MonoBehaviour (with its arguments read from
// other objects' members), kept in lists that widgets execute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>An argument of the method: the value of the field or property named "field" of "obj" (a view names an
    /// object, "#path": then of the first of its components that has that member), read when the delegate runs.</summary>
    [Serializable]
    public class Parameter
    {
        public Object obj;
        public string field;

        public object value
        {
            get
            {
                GameObject go = obj as GameObject;
                foreach (Object source in go != null ? go.GetComponents<Component>() : new[] { obj })
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    PropertyInfo property = source != null ? source.GetType().GetProperty(field, flags) : null;
                    if (property != null)
                    {
                        return property.GetValue(source);
                    }
                    FieldInfo member = source != null ? source.GetType().GetField(field, flags) : null;
                    if (member != null)
                    {
                        return member.GetValue(source);
                    }
                }
                return null;
            }
        }
    }

    // A MonoBehaviour, or (as a view file names it, "#path") the object whose script declares the method.
    [SerializeField] private Object mTarget;
    [SerializeField] private string mMethodName;
    [SerializeField] private Parameter[] mParameters;

    /// <summary>Removed from its list after it has run once.</summary>
    public bool oneShot;

    [NonSerialized] private Callback mCallback;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        Set(call);
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        Set(target, methodName);
    }

    /// <summary>The script whose method runs: the stored one, or the first script on the stored object that declares it.</summary>
    public MonoBehaviour target
    {
        get
        {
            if (mTarget == null)
            {
                return null;
            }
            if (mTarget is MonoBehaviour mb)
            {
                return mb;
            }
            GameObject go = NGUITools.GameObjectOf(mTarget);
            if (go == null || string.IsNullOrEmpty(mMethodName))
            {
                return null;
            }
            foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
            {
                if (FindMethod(script.GetType(), mMethodName, ParameterCount) != null)
                {
                    return script;
                }
            }
            return null;
        }
        set
        {
            mTarget = value;
            mCallback = null;
        }
    }

    public string methodName
    {
        get { return mMethodName; }
        set
        {
            mMethodName = value;
            mCallback = null;
        }
    }

    private int ParameterCount => mParameters != null ? mParameters.Length : 0;

    /// <summary>A callback, or a live target with a method name.</summary>
    public bool isValid => mCallback != null || target != null;

    public void Set(Callback call)
    {
        mCallback = call;
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = call != null ? call.Method.Name : null;
    }

    public void Set(MonoBehaviour target, string methodName)
    {
        mCallback = null;
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>Runs the callback, or the target's method of that name (any visibility) taking as many arguments as the
    /// delegate has parameters, with their values; false when nothing ran.</summary>
    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        MonoBehaviour script = target;
        MethodInfo method = script != null ? FindMethod(script.GetType(), mMethodName, ParameterCount) : null;
        if (method == null)
        {
            if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
            {
                Debug.LogError("EventDelegate: " + mTarget.name + " has no script with a method " + mMethodName + " of "
                    + ParameterCount + " parameters");
            }
            return false;
        }
        method.Invoke(script, ParameterCount == 0 ? null : mParameters.Select(p => p.value).ToArray());
        return true;
    }

    private static MethodInfo FindMethod(Type type, string name, int parameterCount)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj is Callback call)
        {
            return mCallback != null && mCallback.Equals(call);
        }
        EventDelegate other = obj as EventDelegate;
        if (other == null)
        {
            return false;
        }
        if (mCallback != null || other.mCallback != null)
        {
            return mCallback != null && mCallback.Equals(other.mCallback);
        }
        return mTarget == other.mTarget && mMethodName == other.mMethodName;
    }

    public override int GetHashCode()
    {
        return mMethodName != null ? mMethodName.GetHashCode() : 0;
    }

    public override string ToString()
    {
        return mTarget != null ? mTarget.GetType().Name + "/" + mMethodName : mMethodName ?? "[delegate]";
    }

    /// <summary>Runs every delegate that is still in the list when its turn comes; one-shot ones are removed first.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            int index = list.IndexOf(del);
            if (del == null || index < 0)
            {
                continue;
            }
            if (del.oneShot)
            {
                list.RemoveAt(index);
            }
            del.Execute();
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        return list != null && list.Exists(d => d != null && d.isValid);
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        EventDelegate del = new EventDelegate(callback);
        Set(list, del);
        return del;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        list.Add(del);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
        Add(list, del, oneShot);
        return del;
    }

    /// <summary>Adds del unless an equal delegate is already there.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate del, bool oneShot = false)
    {
        if (list.Contains(del))
        {
            return;
        }
        del.oneShot = oneShot;
        list.Add(del);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        int index = list.FindIndex(d => d != null && d.Equals(callback));
        if (index < 0)
        {
            return false;
        }
        list.RemoveAt(index);
        return true;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate del)
    {
        return list != null && list.Remove(del);
    }
}
