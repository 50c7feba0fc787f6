/*
 * Adapts callback-style API functions to async tasks, with one class for each arity from zero to
 * four leading arguments. Each constructor stores the function and its arguments. StartTask calls
 * the function with those arguments, followed by the base class's Succeed and Fail as the success
 * and error callbacks, so the wrapped call finishes the task by invoking one of them.
 */
using Kitty.Managers;
using gs;

using System.Collections.Generic;
using System;
using Core.AsyncTasks;

namespace Kitty.AsyncTasks
{
    /// <summary>
    /// The wrapped function receives only the two callbacks.
    /// </summary>
    public class GsApiTask : AsyncOpTask
    {
        readonly Action<Action<IDictionary<string, object>>, Action<APIError>> apiFunc;

        public GsApiTask(Action<Action<IDictionary<string, object>>, Action<APIError>> apiFunc)
        {
            this.apiFunc = apiFunc;
        }

        public override void StartTask()
        {
            // Arguments are read when the task starts, not when it is built, though being readonly
            // they cannot change in between.
            apiFunc(Succeed, Fail);
        }
    }

    public class GsApiTask<T1> : AsyncOpTask
    {
        readonly Action<T1, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        readonly T1 param1;

        public GsApiTask(Action<T1, Action<IDictionary<string, object>>, Action<APIError>> apiFunc, T1 param1)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
        }

        public override void StartTask()
        {
            apiFunc(param1, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2> : AsyncOpTask
    {
        readonly Action<T1, T2, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        readonly T1 param1;
        readonly T2 param2;

        public GsApiTask(Action<T1, T2, Action<IDictionary<string, object>>, Action<APIError>> apiFunc, T1 param1, T2 param2)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2, T3> : AsyncOpTask
    {
        /// <summary>
        /// Declares a nested five-parameter delegate named Action. Inside this class, a
        /// five-argument Action resolves to this nested type rather than to a System one, so
        /// apiFunc and the constructor use it. The one-argument Action callback types still resolve
        /// to System.Action&lt;T&gt;, because lookup also matches on arity.
        /// </summary>
        public delegate void Action<TA1, TA2, TA3, TA4, TA5>(TA1 p1, TA2 p2, TA3 p3, TA4 p4, TA5 p5);

        readonly Action<T1, T2, T3, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        readonly T1 param1;
        readonly T2 param2;
        readonly T3 param3;

        public GsApiTask(Action<T1, T2, T3, Action<IDictionary<string, object>>, Action<APIError>> apiFunc, T1 param1, T2 param2, T3 param3)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, param3, Succeed, Fail);
        }
    }

    public class GsApiTask<T1, T2, T3, T4> : AsyncOpTask
    {
        /// <summary>
        /// Same as in the three-argument variant, but with six parameters, for the four arguments
        /// plus the two callbacks.
        /// </summary>
        public delegate void Action<TA1, TA2, TA3, TA4, TA5, TA6>(TA1 p1, TA2 p2, TA3 p3, TA4 p4, TA5 p5, TA6 p6);

        readonly Action<T1, T2, T3, T4, Action<IDictionary<string, object>>, Action<APIError>> apiFunc;
        readonly T1 param1;
        readonly T2 param2;
        readonly T3 param3;
        readonly T4 param4;

        public GsApiTask(Action<T1, T2, T3, T4, Action<IDictionary<string, object>>, Action<APIError>> apiFunc, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            this.apiFunc = apiFunc;
            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
            this.param4 = param4;
        }

        public override void StartTask()
        {
            apiFunc(param1, param2, param3, param4, Succeed, Fail);
        }
    }
}
