// Stand-in for Unity's Animator: parameters, the current state per layer, transitions, state behaviours and clip events, advancing with time; nothing moves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using StateData = UnityEngine.RuntimeAnimatorController.StateData;
using TransitionData = UnityEngine.RuntimeAnimatorController.TransitionData;
using BehaviourData = UnityEngine.RuntimeAnimatorController.BehaviourData;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, int tagHash, float normalizedTime, float length, float speed, bool loop)
        {
            this.fullPathHash = fullPathHash;
            this.shortNameHash = shortNameHash;
            this.tagHash = tagHash;
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.speed = speed;
            this.loop = loop;
        }

        public int fullPathHash { get; }

        public int shortNameHash { get; }

        public int nameHash => fullPathHash;

        public int tagHash { get; }

        /// <summary>Time in the state over its length; the integer part counts the times through it.</summary>
        public float normalizedTime { get; }

        public float length { get; }

        public float speed { get; }

        /// <summary>
        /// Always 1 in this stub, unlike Unity, where it gives the value of the state's speed
        /// multiplier parameter.
        /// </summary>
        public float speedMultiplier => 1f;

        public bool loop { get; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }

        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    /// <summary>
    /// Plays the states of its controller (see RuntimeAnimatorController for the asset). With no controller, or one that
    /// declares no states, any state played is taken as a 1-second state of layer 0.
    /// </summary>
    public class Animator : Behaviour
    {
        private class Layer
        {
            public StateData state;
            public int fullPathHash;
            public int shortNameHash;
            public float time;
            public bool pendingEnter;
            public StateData entered;
            public AnimatorStateInfo? pendingExit;
        }

        private class Value
        {
            public AnimatorControllerParameterType type;
            public float number;
            public bool flag;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;

        public float speed = 1f;
        public AnimatorCullingMode cullingMode;
        public bool applyRootMotion;
        /// <summary>
        /// None of these three fields is read here, so the animator never culls, never moves the
        /// root and keeps its states when disabled, unlike Unity, which goes back to the default
        /// state on disable when keepAnimatorControllerStateOnDisable is false.
        /// </summary>
        public bool keepAnimatorControllerStateOnDisable;

        [NonSerialized] private Layer[] layers;
        [NonSerialized] private Dictionary<int, Value> values;
        [NonSerialized] private Dictionary<BehaviourData, StateMachineBehaviour> behaviours;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public int layerCount => m_Controller != null ? m_Controller.LayerCount : 0;

        public AnimatorControllerParameter[] parameters => m_Controller == null ? new AnimatorControllerParameter[0]
            : (m_Controller.parameters ?? new RuntimeAnimatorController.ParameterData[0]).Where(p => p != null).Select(p => new AnimatorControllerParameter
            {
                name = p.name, type = p.type, defaultFloat = p.defaultFloat, defaultInt = p.defaultInt, defaultBool = p.defaultBool
            }).ToArray();

        public int parameterCount => parameters.Length;

        /// <summary>
        /// Always true in this stub, unlike Unity, where it stays false until the animator has been
        /// initialized, for example while it has no controller.
        /// </summary>
        public bool isInitialized => true;

        /// <summary>Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        /// <summary>Back to the default states and parameter values.</summary>
        public void Rebind()
        {
            layers = null;
            values = null;
            behaviours = null;
        }

        public bool HasState(int layerIndex, int stateID) => m_Controller != null && m_Controller.Find(layerIndex, stateID) != null;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            PlayState(StringToHash(stateName), stateName, layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            PlayState(stateNameHash, null, layer, normalizedTime);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            // The duration is ignored, and the state is entered at once as with Play, unlike
            // Unity, which blends from the current state over that duration.
            Play(stateName, layer, normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return layerIndex >= 0 && layerIndex < Layers.Length ? Info(Layers[layerIndex]) : default(AnimatorStateInfo);
        }

        /// <summary>
        /// Always false in this stub, because transitions and cross-fades switch state at once,
        /// unlike Unity, which reports true while a transition blends.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public void SetTrigger(string name) => Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f, true);

        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f, true);

        public void ResetTrigger(string name) => Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f, false);

        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f, false);

        public void SetBool(string name, bool value) => Set(StringToHash(name), AnimatorControllerParameterType.Bool, 0f, value);

        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, 0f, value);

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => Values.TryGetValue(id, out Value v) && v.flag;

        public void SetFloat(string name, float value) => Set(StringToHash(name), AnimatorControllerParameterType.Float, value, false);

        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value, false);

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => Values.TryGetValue(id, out Value v) ? v.number : 0f;

        public void SetInteger(string name, int value) => Set(StringToHash(name), AnimatorControllerParameterType.Int, value, false);

        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value, false);

        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public int GetInteger(int id) => Values.TryGetValue(id, out Value v) ? (int)v.number : 0;

        /// <summary>Evaluates the animator now: pending state changes, time, clip events, transitions.</summary>
        public void Update(float deltaTime)
        {
            for (int i = 0; i < Layers.Length; i++)
            {
                Layer layer = Layers[i];
                if (layer.fullPathHash == 0 && m_Controller != null && m_Controller.DefaultState(i) != null)
                {
                    Enter(layer, m_Controller.DefaultState(i), 0f);
                }
                if (layer.fullPathHash == 0)
                {
                    continue;
                }
                bool justEntered = layer.pendingEnter;
                Deliver(layer, i);
                float before = layer.time;
                layer.time += deltaTime * speed * (layer.state?.speed ?? 1f);
                if (layer.state != null)
                {
                    AnimatorStateInfo info = Info(layer);
                    AnimationEvents.FireBetween(gameObject, m_Controller.ClipOf(layer.state), justEntered && before == 0f ? -1e-6f : before, layer.time,
                        e => e.animatorStateInfo = info);
                    if (!justEntered)
                    {
                        ForEachBehaviour(layer.state, b => b.OnStateUpdate(this, info, i));
                    }
                    TransitionData transition = FindTransition(layer);
                    if (transition != null)
                    {
                        StateData next = m_Controller.States.First(s => s.name == transition.to && s.layer == layer.state.layer);
                        Enter(layer, next, 0f);
                        Deliver(layer, i);
                    }
                }
            }
        }

        private void LateUpdate()
        {
            Update(Time.deltaTime);
        }

        private Layer[] Layers
        {
            get
            {
                if (layers == null)
                {
                    layers = Enumerable.Range(0, Math.Max(1, layerCount)).Select(_ => new Layer()).ToArray();
                }
                return layers;
            }
        }

        private Dictionary<int, Value> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<int, Value>();
                    foreach (AnimatorControllerParameter p in parameters)
                    {
                        values[p.nameHash] = new Value
                        {
                            type = p.type,
                            number = p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultFloat,
                            flag = p.type != AnimatorControllerParameterType.Trigger && p.defaultBool
                        };
                    }
                }
                return values;
            }
        }

        private void Set(int id, AnimatorControllerParameterType type, float number, bool flag)
        {
            // An unknown id is stored as a new parameter of the given type, and a known one takes
            // the new value whatever its type. Unity instead warns that the parameter does not
            // exist, or that its type does not match, and stores nothing.
            if (!Values.TryGetValue(id, out Value value))
            {
                value = new Value { type = type };
                Values[id] = value;
            }
            value.number = number;
            value.flag = flag;
        }

        // Goes to the state now (its behaviours hear of it at the next update); replaying the current state without a time does nothing.
        private void PlayState(int hash, string stateName, int layerIndex, float normalizedTime)
        {
            StateData state = null;
            if (m_Controller != null && m_Controller.DeclaresStates)
            {
                state = m_Controller.Find(layerIndex, hash);
                if (state == null)
                {
                    Debug.LogWarning(string.Format("Animator.GotoState: State could not be found ({0}) on '{1}'", stateName ?? hash.ToString(), name));
                    return;
                }
                layerIndex = state.layer;
            }
            Layer layer = Layers[Math.Max(0, Math.Min(layerIndex, Layers.Length - 1))];
            bool same = layer.fullPathHash != 0 && (state != null ? layer.state == state : hash == layer.shortNameHash || hash == layer.fullPathHash);
            float time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            if (same && float.IsNegativeInfinity(normalizedTime))
            {
                return;
            }
            if (state != null)
            {
                Enter(layer, state, time);
            }
            else if (same)
            {
                Enter(layer, null, layer.shortNameHash, layer.fullPathHash, time);
            }
            else
            {
                Enter(layer, null, hash, stateName != null ? StringToHash("Base Layer." + stateName) : hash, time);
            }
        }

        private void Enter(Layer layer, StateData state, float normalizedTime)
        {
            Enter(layer, state, StringToHash(state.name), m_Controller.FullPathHash(state), normalizedTime);
        }

        private void Enter(Layer layer, StateData state, int shortNameHash, int fullPathHash, float normalizedTime)
        {
            if (layer.entered != null && layer.pendingExit == null)
            {
                layer.pendingExit = Info(layer);
            }
            layer.state = state;
            layer.shortNameHash = shortNameHash;
            layer.fullPathHash = fullPathHash;
            layer.time = normalizedTime * (state?.length ?? 1f);
            layer.pendingEnter = true;
        }

        // Tells the behaviours that the layer left its entered state and entered the current one.
        private void Deliver(Layer layer, int index)
        {
            if (!layer.pendingEnter)
            {
                return;
            }
            layer.pendingEnter = false;
            StateData exited = layer.entered;
            AnimatorStateInfo? exitInfo = layer.pendingExit;
            layer.entered = layer.state;
            layer.pendingExit = null;
            if (exited != null && exitInfo.HasValue)
            {
                ForEachBehaviour(exited, b => b.OnStateExit(this, exitInfo.Value, index));
            }
            if (layer.state != null)
            {
                AnimatorStateInfo info = Info(layer);
                ForEachBehaviour(layer.state, b => b.OnStateEnter(this, info, index));
            }
        }

        private AnimatorStateInfo Info(Layer layer)
        {
            if (layer.fullPathHash == 0)
            {
                return default(AnimatorStateInfo);
            }
            StateData s = layer.state;
            float length = s != null ? s.length : 1f;
            return new AnimatorStateInfo(layer.fullPathHash, layer.shortNameHash, StringToHash(s?.tag ?? string.Empty),
                length > 0f ? layer.time / length : 1f, length, s?.speed ?? 1f, s != null && s.loop);
        }

        private TransitionData FindTransition(Layer layer)
        {
            float normalized = Info(layer).normalizedTime;
            IEnumerable<TransitionData> candidates = (m_Controller.anyStateTransitions ?? new TransitionData[0])
                .Where(t => t != null && t.to != layer.state.name)
                .Concat(layer.state.transitions ?? new TransitionData[0]);
            foreach (TransitionData t in candidates.Where(t => t != null && m_Controller.States.Any(s => s.name == t.to && s.layer == layer.state.layer)))
            {
                var conditions = t.conditions ?? new RuntimeAnimatorController.ConditionData[0];
                if ((t.hasExitTime && normalized < t.exitTime) || (!t.hasExitTime && conditions.Length == 0) || !conditions.All(Holds))
                {
                    continue;
                }
                foreach (var c in conditions)
                {
                    if (Values.TryGetValue(StringToHash(c.parameter), out Value v) && v.type == AnimatorControllerParameterType.Trigger)
                    {
                        v.flag = false;
                    }
                }
                return t;
            }
            return null;
        }

        private bool Holds(RuntimeAnimatorController.ConditionData condition)
        {
            Values.TryGetValue(StringToHash(condition.parameter), out Value v);
            float number = v?.number ?? 0f;
            switch (condition.mode)
            {
                case "If": return v != null && v.flag;
                case "IfNot": return v == null || !v.flag;
                case "Greater": return number > condition.threshold;
                case "Less": return number < condition.threshold;
                case "Equals": return Math.Abs(number - condition.threshold) < 1e-6f;
                case "NotEqual": return Math.Abs(number - condition.threshold) >= 1e-6f;
                default: return false;
            }
        }

        private void ForEachBehaviour(StateData state, Action<StateMachineBehaviour> call)
        {
            behaviours = behaviours ?? new Dictionary<BehaviourData, StateMachineBehaviour>();
            foreach (BehaviourData data in m_Controller.BehavioursOf(state))
            {
                if (!behaviours.TryGetValue(data, out StateMachineBehaviour behaviour))
                {
                    behaviour = m_Controller.CreateBehaviour(data);
                    behaviours[data] = behaviour;
                }
                if (behaviour != null)
                {
                    try
                    {
                        call(behaviour);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
