// Stand-in for Unity's RuntimeAnimatorController (an asset: parameters, states, transitions, behaviours), its parameters and StateMachineBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }

        public int nameHash => Animator.StringToHash(name);

        public AnimatorControllerParameterType type { get; set; }

        public float defaultFloat { get; set; }

        public int defaultInt { get; set; }

        public bool defaultBool { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SharedBetweenAnimatorsAttribute : Attribute
    {
    }

    /// <summary>Script on an animator state: told when the state is entered, updated and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }

    /// <summary>
    /// An animator controller asset (a .asset file: {"type": "UnityEngine.RuntimeAnimatorController", "fields": {...}}):
    /// { "layers": ["Base Layer"], "parameters": [{"name","type","defaultFloat","defaultInt","defaultBool"}],
    ///   "states": [{"name","tag","layer","length","speed","loop","clip","events":[{"time","functionName","stringParameter",...}],
    ///               "transitions":[{"to","hasExitTime","exitTime","conditions":[{"parameter","mode","threshold"}]}],
    ///               "behaviours":[{"type": "Full.Type.Name", "fields": {"fieldName": value}}]}],
    ///   "anyStateTransitions": [...], "behaviours": [...] (on every state) }.
    /// The first state of a layer is its default state; lengths are in seconds (1 unless given).
    /// Condition modes: If, IfNot, Greater, Less, Equals, NotEqual.
    /// </summary>
    public class RuntimeAnimatorController : ScriptableObject
    {
        [Serializable]
        public class ParameterData
        {
            public string name;
            public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
            public float defaultFloat;
            public int defaultInt;
            public bool defaultBool;
        }

        [Serializable]
        public class ConditionData
        {
            public string parameter;
            public string mode = "If";
            public float threshold;
        }

        [Serializable]
        public class TransitionData
        {
            public string to;
            public bool hasExitTime;
            public float exitTime = 1f;
            public ConditionData[] conditions = new ConditionData[0];
        }

        [Serializable]
        public class BehaviourData
        {
            public string type;
            public string fields = string.Empty;
        }

        [Serializable]
        public class StateData
        {
            public string name;
            public string tag = string.Empty;
            public int layer;
            public float length = 1f;
            public float speed = 1f;
            public bool loop;
            public string clip;
            public AnimationEvent[] events = new AnimationEvent[0];
            public TransitionData[] transitions = new TransitionData[0];
            public BehaviourData[] behaviours = new BehaviourData[0];
        }

        public string[] layers = { "Base Layer" };
        public ParameterData[] parameters = new ParameterData[0];
        public StateData[] states = new StateData[0];
        public TransitionData[] anyStateTransitions = new TransitionData[0];
        public BehaviourData[] behaviours = new BehaviourData[0];

        [NonSerialized] private Dictionary<StateData, AnimationClip> clips;
        [NonSerialized] private readonly Dictionary<BehaviourData, StateMachineBehaviour> shared = new Dictionary<BehaviourData, StateMachineBehaviour>();

        /// <summary>
        /// Unity lists the clips the controller asset references; here each state gets a clip built
        /// by ClipOf from its own data, so states naming the same clip share one instance, and a
        /// state with no clip name gets a clip named after the state.
        /// </summary>
        public AnimationClip[] animationClips => States.Select(ClipOf).Distinct().ToArray();

        internal int LayerCount => Math.Max(1, Math.Max(layers?.Length ?? 0, States.Select(s => s.layer + 1).DefaultIfEmpty(0).Max()));

        internal IEnumerable<StateData> States => (states ?? new StateData[0]).Where(s => s != null && !string.IsNullOrEmpty(s.name));

        internal bool DeclaresStates => States.Any();

        internal string LayerName(int layer) => layers != null && layer < layers.Length ? layers[layer] : (layer == 0 ? "Base Layer" : "Layer " + layer);

        internal int FullPathHash(StateData state) => Animator.StringToHash(LayerName(state.layer) + "." + state.name);

        internal StateData Find(int layer, int hash)
        {
            return States.FirstOrDefault(s => (layer < 0 || s.layer == layer) && (Animator.StringToHash(s.name) == hash || FullPathHash(s) == hash));
        }

        internal StateData DefaultState(int layer) => States.FirstOrDefault(s => s.layer == layer);

        /// <summary>The clip a state plays (one per clip name), carrying the state's length, loop flag and events.</summary>
        internal AnimationClip ClipOf(StateData state)
        {
            clips = clips ?? new Dictionary<StateData, AnimationClip>();
            if (!clips.TryGetValue(state, out AnimationClip clip))
            {
                string clipName = string.IsNullOrEmpty(state.clip) ? state.name : state.clip;
                clip = clips.Values.FirstOrDefault(c => c.name == clipName)
                    ?? new AnimationClip(clipName, state.length, state.loop, state.events);
                clips[state] = clip;
            }
            return clip;
        }

        /// <summary>The behaviours of a state (its own, then the controller-wide ones), made per animator unless shared.</summary>
        internal IEnumerable<BehaviourData> BehavioursOf(StateData state)
        {
            return (state.behaviours ?? new BehaviourData[0]).Concat(behaviours ?? new BehaviourData[0]).Where(b => b != null && !string.IsNullOrEmpty(b.type));
        }

        internal StateMachineBehaviour CreateBehaviour(BehaviourData data)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(data.type, false)).FirstOrDefault(t => t != null)
                ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.Name == data.type);
            if (type == null || !typeof(StateMachineBehaviour).IsAssignableFrom(type))
            {
                Debug.LogWarning("Animator controller '" + name + "': no StateMachineBehaviour type " + data.type);
                return null;
            }
            // Unity makes one instance of a SharedBetweenAnimators behaviour for all Animators;
            // here the one instance is kept per behaviour entry of this controller asset, so a
            // controller-wide entry, which BehavioursOf adds to every state, gives the same object
            // on each of them.
            bool isShared = type.IsDefined(typeof(SharedBetweenAnimatorsAttribute), true);
            if (isShared && shared.TryGetValue(data, out StateMachineBehaviour existing))
            {
                return existing;
            }
            var behaviour = (StateMachineBehaviour)CreateInstance(type);
            if (!string.IsNullOrWhiteSpace(data.fields))
            {
                // Unity gives a behaviour its serialized values before Awake and OnEnable; here
                // CreateInstance has already run both, so they see default field values. The JSON
                // fields arrive afterwards, matched by name up the base types, public or not.
                foreach (Newtonsoft.Json.Linq.JProperty field in Newtonsoft.Json.Linq.JObject.Parse(data.fields).Properties())
                {
                    SetField(behaviour, field.Name, field.Value);
                }
            }
            if (isShared)
            {
                shared[data] = behaviour;
            }
            return behaviour;
        }

        private static IEnumerable<Type> SafeTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static void SetField(object target, string fieldName, Newtonsoft.Json.Linq.JToken value)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo field = type.GetField(fieldName, flags);
                if (field != null)
                {
                    field.SetValue(target, value.ToObject(field.FieldType));
                    return;
                }
            }
        }
    }
}
