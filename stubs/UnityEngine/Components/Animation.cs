// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and AnimationEvent: clips play for their length and fire their events; nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    /// <summary>A call made at a time of a clip: functionName is sent to the object's scripts.</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.DontRequireReceiver;

        public AnimationState animationState { get; internal set; }

        public AnimatorStateInfo animatorStateInfo { get; internal set; }

        internal AnimationEvent Copy() => (AnimationEvent)MemberwiseClone();
    }

    /// <summary>A clip: a length (1 second unless set) and events; its curves are not kept.</summary>
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private AnimationEvent[] m_Events = new AnimationEvent[0];

        public bool legacy = true;
        public WrapMode wrapMode;
        public float frameRate = 60f;

        public AnimationClip()
        {
        }

        internal AnimationClip(string name, float length, bool loop, AnimationEvent[] events)
        {
            this.name = name;
            m_Length = length;
            m_Loop = loop;
            m_Events = events ?? new AnimationEvent[0];
        }

        public float length => m_Length;

        public bool isLooping => m_Loop || wrapMode == WrapMode.Loop;

        public AnimationEvent[] events
        {
            get { return m_Events.Select(e => e.Copy()).ToArray(); }
            set { m_Events = (value ?? new AnimationEvent[0]).Select(e => e.Copy()).ToArray(); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events = m_Events.Concat(new[] { evt.Copy() }).ToArray();
        }

        /// <summary>Poses the object at that time in Unity: there is no pose to set here.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }

        internal AnimationEvent[] RawEvents => m_Events;
    }

    public class AnimationState
    {
        public float time;
        public float speed = 1f;
        /// <summary>
        /// Weight is kept but never read, since nothing is blended in this stub, unlike Unity,
        /// where it sets how much the state adds to the pose.
        /// </summary>
        public float weight = 1f;
        public bool enabled;
        public int layer;
        public WrapMode wrapMode;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public string name { get; set; }

        public AnimationClip clip { get; }

        public float length => clip.length;

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        [NonSerialized] private List<AnimationState> states;

        public bool playAutomatically = true;
        public WrapMode wrapMode;

        public AnimationClip clip
        {
            get { return m_Animation; }
            set { m_Animation = value; }
        }

        public bool isPlaying => States.Any(s => s.enabled);

        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);

        public bool IsPlaying(string name) => this[name] != null && this[name].enabled;

        public bool Play(PlayMode mode = PlayMode.StopSameLayer)
        {
            return m_Animation != null && Play(m_Animation.name, mode);
        }

        /// <summary>Starts the clip of that name and stops the others; a clip already playing goes on from where it is.</summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in States.Where(s => s != state && (mode == PlayMode.StopAll || s.layer == state.layer)))
            {
                other.enabled = false;
                other.time = 0f;
            }
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in States)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Rewind()
        {
            States.ForEach(s => s.time = 0f);
        }

        public void Rewind(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.time = 0f;
            }
        }

        /// <summary>Poses the object in Unity: there is no pose to set here.</summary>
        public void Sample()
        {
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            RemoveClip(newName);
            States.Add(new AnimationState(newName, clip));
        }

        public void RemoveClip(AnimationClip clip)
        {
            States.RemoveAll(s => s.clip == clip);
        }

        public void RemoveClip(string clipName)
        {
            States.RemoveAll(s => s.name == clipName);
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public int GetClipCount() => States.Count;

        public IEnumerator GetEnumerator() => States.ToList().GetEnumerator();

        private List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    foreach (AnimationClip c in m_Animations.Concat(new[] { m_Animation }).Where(c => c != null).Distinct())
                    {
                        states.Add(new AnimationState(c.name, c));
                    }
                }
                return states;
            }
        }

        private void OnEnable()
        {
            if (playAutomatically && m_Animation != null)
            {
                Play();
            }
        }

        private void Update()
        {
            foreach (AnimationState state in States.Where(s => s.enabled).ToList())
            {
                float before = state.time;
                state.time += Time.deltaTime * state.speed;
                AnimationEvents.FireBetween(gameObject, state.clip, before, state.time, e => e.animationState = state);
                WrapMode mode = state.wrapMode != WrapMode.Default ? state.wrapMode : state.clip.wrapMode != WrapMode.Default ? state.clip.wrapMode : wrapMode;
                if (state.time < state.length || state.length <= 0f && state.time <= 0f)
                {
                    continue;
                }
                if (mode == WrapMode.Loop)
                {
                    state.time = state.length > 0f ? state.time % state.length : 0f;
                }
                else if (mode == WrapMode.ClampForever)
                {
                    state.time = state.length;
                }
                else if (mode != WrapMode.PingPong)
                {
                    state.enabled = false;
                    state.time = 0f;
                }
            }
        }
    }

    // Sends a clip's events to the scripts of an object, as Unity does with the method's parameter type deciding the argument.
    internal static class AnimationEvents
    {
        /// <summary>Fires the events whose clip time lies in (from, to], counting loops for a looping clip.</summary>
        public static void FireBetween(GameObject target, AnimationClip clip, float from, float to, Action<AnimationEvent> prepare)
        {
            if (clip == null || to <= from)
            {
                return;
            }
            float length = clip.length;
            foreach (AnimationEvent evt in clip.RawEvents)
            {
                if (evt == null || string.IsNullOrEmpty(evt.functionName))
                {
                    continue;
                }
                bool loop = clip.isLooping && length > 0f;
                float start = loop && from > evt.time ? evt.time + (float)Math.Floor((from - evt.time) / length) * length : evt.time;
                for (float t = start; t <= to; t += length)
                {
                    if (t > from || (from == 0f && t == 0f))
                    {
                        AnimationEvent copy = evt.Copy();
                        prepare?.Invoke(copy);
                        Send(target, copy);
                    }
                    if (!loop)
                    {
                        break;
                    }
                }
            }
        }

        public static void Send(GameObject target, AnimationEvent evt)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == evt.functionName && m.GetParameters().Length <= 1);
                    if (method != null)
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        try
                        {
                            method.Invoke(behaviour, parameters.Length == 0 ? new object[0] : new[] { Argument(parameters[0].ParameterType, evt) });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException ?? e);
                        }
                        received = true;
                        break;
                    }
                }
            }
            if (!received && evt.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("AnimationEvent '{0}' on object '{1}' has no receiver!", evt.functionName, target.name));
            }
        }

        private static object Argument(Type type, AnimationEvent evt)
        {
            return type == typeof(AnimationEvent) ? evt
                : type == typeof(string) ? evt.stringParameter
                : type == typeof(float) ? evt.floatParameter
                : type == typeof(int) ? evt.intParameter
                : type.IsEnum ? Enum.ToObject(type, evt.intParameter)
                : (object)evt.objectReferenceParameter;
        }
    }
}
