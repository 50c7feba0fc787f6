/*
 * Sets animator parameters to values chosen in the inspector when a state is entered or exited.
 * Each of the two lists holds arrays of trigger, bool, float and int entries. Applying a list
 * walks those arrays in that order, and each entry writes its own value under its own name. A
 * trigger entry sets the trigger when its value is true and resets it when false.
 */
using UnityEngine;
using System.Linq;

namespace Kitty
{
	namespace AnimationNS
	{
		public class ParameterReset : StateMachineBehaviour
		{

			[SerializeField] private ParameterList onEnter;
			[SerializeField] private ParameterList onExit;

			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				// Either list may be unassigned, in which case that phase does nothing.
				if (onEnter != null)
					onEnter.Apply(animator);
			}

			public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				if (onExit != null)
					onExit.Apply(animator);
			}

			[System.Serializable]
			public class ParameterList
			{
				[SerializeField] private TriggerParameter[] triggers;
				[SerializeField] private BoolParameter[] bools;
				[SerializeField] private FloatParameter[] floats;
				[SerializeField] private IntParameter[] ints;

				public void Apply(Animator animator)
				{
					// Array covariance lets each typed array act as an IAnimatorApplicable array,
					// so the four are concatenated with triggers first and ints last.
					var all = new IAnimatorApplicable[][] { triggers, bools, floats, ints }
						.SelectMany(x => x);

					foreach (var app in all)
						app.Apply(animator);
				}

				public interface IAnimatorApplicable
				{
					void Apply(Animator animator);
				}

				[System.Serializable]
				public class TriggerParameter 
					: Parameter<bool>
				{
					public override void Apply(Animator animator)
					{
						if (Value)
							animator.SetTrigger(Name);
						else
							animator.ResetTrigger(Name);
					}
				}

				/// <summary>
				/// Holds the serialized name and value that each subclass writes with the matching
				/// Animator setter; the base is abstract and generic, so only the concrete
				/// subclasses carry the Serializable attribute.
				/// </summary>
				public abstract class Parameter<T> : IAnimatorApplicable
				{
					[SerializeField] private string name;
					[SerializeField] private T val;

					protected string Name { get { return name; } }
					protected T Value { get { return val; } }

					public abstract void Apply(Animator animator);
				}

				[System.Serializable]
				public class FloatParameter
					: Parameter<float>
				{
					public override void Apply(Animator animator)
					{
						animator.SetFloat(Name, Value);
					}
				}

				[System.Serializable]
				public class IntParameter
					: Parameter<int>
				{
					public override void Apply(Animator animator)
					{
						animator.SetInteger(Name, Value);
					}
				}

				[System.Serializable]
				public class BoolParameter
					: Parameter<bool>
				{
					public override void Apply(Animator animator)
					{
						animator.SetBool(Name, Value);
					}
				}
			}
		}
	}
}
