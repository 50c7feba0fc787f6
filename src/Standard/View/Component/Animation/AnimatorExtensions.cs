using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Provides extension methods for <see cref="Animator"/>.
	/// </summary>
	public static class AnimationUtils
	{
		/// <summary>
		/// Helper class used to track animations and when they end.
		/// </summary>
		public class AnimationInfo
		{
			/// <summary>
			/// The animation to track
			/// </summary>
			public readonly string AnimationName;

			/// <summary>Callback executed when the animation ends.</summary>
			public Action<string> AnimationEndCallback;

			public AnimationInfo(string animationName, Action<string> animationEndCallback)
			{
				AnimationName = animationName;
				AnimationEndCallback = animationEndCallback;
			}
		}

		/// <summary>
		/// Indicates whether the <see cref="Animator"/> has the given state.
		/// </summary>
		public static bool HasState(this Animator animator, string name)
		{
			// Names are compared by hash, so a state found on any layer counts.
			int hash = Animator.StringToHash(name);
			return Enumerable.Range(0, animator.layerCount).Any(i => animator.HasState(i, hash));
		}

		/// <summary>
		/// Indicates whether the given animator has a <see cref="bool"/> parameter
		/// with the given name.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		public static bool HasBoolParameter(this Animator animator, string name)
		{
			return HasParameter(animator, name, AnimatorControllerParameterType.Bool);
		}

		/// <summary>
		/// Indicates whether the given animator has a <see cref="float"/> parameter
		/// with the given name.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		public static bool HasFloatParameter(this Animator animator, string name)
		{
			return HasParameter(animator, name, AnimatorControllerParameterType.Float);
		}

		/// <summary>
		/// Indicates whether the given animator has a <see cref="int"/> parameter
		/// with the given name.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		public static bool HasIntParameter(this Animator animator, string name)
		{
			return HasParameter(animator, name, AnimatorControllerParameterType.Int);
		}

		/// <summary>
		/// Indicates whether the given animator has a <see cref="AnimatorControllerParameterType.Trigger"/> parameter
		/// with the given name.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		public static bool HasTriggerParameter(this Animator animator, string name)
		{
			return HasParameter(animator, name, AnimatorControllerParameterType.Trigger);
		}

		/// <summary>
		/// Indicates whether the given animator has a parameter of the given type
		/// with the given name.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public static bool HasParameter(this Animator animator, string name, AnimatorControllerParameterType type)
		{
			// Both type and name must match. A Float named "x" does not satisfy a Bool lookup for
			// "x".
			return animator.parameters.Any(p => p.type == type && p.name == name);
		}

		/// <summary>
		/// Sets all <see cref="Animator"/> <see cref="bool"/> parameters to <see langword="true"/> or <see langword="false"/>,
		/// depending upon the results of the two given functions which select
		/// parameters and whether or not the corresponding <see cref="Animator"/>
		/// parameter should be set to <see langword="true"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="parameterSelector"></param>
		/// <param name="matchSelector"></param>
		public static bool SetBoolParameters(this Animator animator, Func<AnimatorControllerParameter, bool> parameterSelector, Func<AnimatorControllerParameter, bool> matchSelector)
		{
			// The Bool type filter is always applied; a null parameterSelector then selects every
			// bool.
			return animator.SetParameters(parameterSelector: p => p.type == AnimatorControllerParameterType.Bool && (parameterSelector == null || parameterSelector(p)), matchSelector: matchSelector, setAction: (p, v) => animator.SetBool(p.name, v));
		}

		/// <summary>
		/// Sets all <see cref="Animator"/> <see cref="AnimatorControllerParameterType.Trigger"/> parameters to <see langword="true"/> or <see langword="false"/>,
		/// depending upon the results of the two given functions which select
		/// parameters and whether or not the corresponding <see cref="Animator"/>
		/// parameter should be set to <see langword="true"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="parameterSelector"></param>
		/// <param name="matchSelector"></param>
		public static bool SetTriggerParameters(this Animator animator, Func<AnimatorControllerParameter, bool> parameterSelector, Func<AnimatorControllerParameter, bool> matchSelector)
		{
			// True sets the trigger and false resets it, so unmatched triggers are also cleared.
			return animator.SetParameters(parameterSelector: p => p.type == AnimatorControllerParameterType.Trigger && (parameterSelector == null || parameterSelector(p)), matchSelector: matchSelector,
				setAction: (p, v) =>
				{
					if (v)
					{
						animator.SetTrigger(p.name);
					}
					else
					{
						animator.ResetTrigger(p.name);
					}
				});
		}

		/// <summary>
		/// Sets all <see cref="Animator"/> parameters to <see langword="true"/> or <see langword="false"/>,
		/// depending upon the results of the two given functions which select
		/// parameters and whether or not the corresponding <see cref="Animator"/>
		/// parameter should be set to <see langword="true"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="parameterSelector"></param>
		/// <param name="matchSelector"></param>
		/// <param name="setAction"></param>
		public static bool SetParameters(this Animator animator, Func<AnimatorControllerParameter, bool> parameterSelector, Func<AnimatorControllerParameter, bool> matchSelector, Action<AnimatorControllerParameter, bool> setAction)
		{
			// SetParameters is called directly on the animator, so a null animator is rejected
			// here before parameters is read.
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			bool didSet = false;

			foreach (AnimatorControllerParameter parameter in animator.parameters)
			{
				// A null parameterSelector selects every parameter.
				if (parameterSelector != null && !parameterSelector(parameter))
				{
					continue;
				}

				// Every selected parameter is written, and the non-matching ones get false. A null
				// matchSelector therefore sets every selected parameter to false.
				bool match = matchSelector != null && matchSelector(parameter);
				setAction(parameter, match);
				// The result is true only if at least one parameter was set to true.
				didSet |= match;
			}

			return didSet;
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given trigger parameter defined,
		/// the trigger will be set and this method will return <see langword="true"/>;
		/// otherwise, this method will return <see langword="false"/>
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="triggerName"></param>
		/// <returns></returns>
		public static bool TrySetTrigger(this Animator animator, string triggerName)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// Checking first avoids setting a trigger the controller does not define. Type and
			// name must both match.
			if (Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Trigger && x.name == triggerName))
			{
				animator.SetTrigger(triggerName);
				return true;
			}
			return false;
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given trigger parameter defined,
		/// the trigger will be reset and this method will return <see langword="true"/>;
		/// otherwise, this method will return <see langword="false"/>
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="triggerName"></param>
		/// <returns></returns>
		public static bool TryResetTrigger(this Animator animator, string triggerName)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// Same check as TrySetTrigger, so only defined trigger parameters are reset.
			if (Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Trigger && x.name == triggerName))
			{
				animator.ResetTrigger(triggerName);
				return true;
			}
			return false;
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="bool"/> parameter defined,
		/// the value of that parameter will be returned;
		/// otherwise, <paramref name="defaultValue"/> will be returned.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="defaultValue">Default is <see langword="false"/>.</param>
		/// <returns></returns>
		public static bool TryGetBool(this Animator animator, string name, bool defaultValue = false)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// A missing or differently typed parameter returns defaultValue instead of calling
			// GetBool.
			return !Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Bool && x.name == name) ? defaultValue : animator.GetBool(name);
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="bool"/> parameter defined,
		/// the value of that parameter will be set and this method will return <see langword="true"/>;
		/// otherwise, this method will return <see langword="false"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool TrySetBool(this Animator animator, string name, bool value)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			if (Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Bool && x.name == name))
			{
				animator.SetBool(name, value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="int"/> parameter defined,
		/// the value of that parameter will be returned;
		/// otherwise, <paramref name="defaultValue"/> will be returned.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="defaultValue">Default is 0.</param>
		/// <returns></returns>
		public static int TryGetInteger(this Animator animator, string name, int defaultValue = 0)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// A missing or differently typed parameter returns defaultValue instead of calling
			// GetInteger.
			return !Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Int && x.name == name) ? defaultValue : animator.GetInteger(name);
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="int"/> parameter defined,
		/// the value of that parameter will be set and this method will return <see langword="true"/>;
		/// otherwise, this method will return <see langword="false"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool TrySetInteger(this Animator animator, string name, int value)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// Only an Int parameter with this name is written; a Float of the same name is left
			// alone.
			if (Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Int && x.name == name))
			{
				animator.SetInteger(name, value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="float"/> parameter defined,
		/// the value of that parameter will be returned;
		/// otherwise, <paramref name="defaultValue"/> will be returned.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="defaultValue">Default is 0.0f.</param>
		/// <returns></returns>
		public static float TryGetFloat(this Animator animator, string name, float defaultValue = 0F)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// A missing or differently typed parameter returns defaultValue instead of calling
			// GetFloat.
			return !Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Float && x.name == name) ? defaultValue : animator.GetFloat(name);
		}

		/// <summary>
		/// If the given <see cref="Animator"/> has the given <see cref="float"/> parameter defined,
		/// the value of that parameter will be set and this method will return <see langword="true"/>;
		/// otherwise, this method will return <see langword="false"/>.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool TrySetFloat(this Animator animator, string name, float value)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// Only a Float parameter with this name is written; an Int of the same name is left
			// alone.
			if (Enumerable.Any(animator.parameters, x => x.type == AnimatorControllerParameterType.Float && x.name == name))
			{
				animator.SetFloat(name, value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restarts the state of the <see cref="Animator"/> on the given layers by reading the
		/// current state from the <see cref="Animator"/>, playing it from the beginning.
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="layerIndices">Specific layers to start. Pass <see langword="null"/> to start every layer.</param>
		public static void RestartCurrentStates(this Animator animator, IEnumerable<int> layerIndices = null, float normalizedTime = 0F)
		{
			if (animator == null)
			{
				throw new ArgumentNullException("animator");
			}

			// A null layerIndices means every layer from 0 to layerCount - 1.
			layerIndices = layerIndices ?? Enumerable.Range(0, animator.layerCount);
			foreach (int layerIndex in layerIndices)
			{
				var state = animator.GetCurrentAnimatorStateInfo(layerIndex);
				// fullPathHash identifies the state even when short names repeat across sub-state
				// machines. A normalizedTime of 0 plays from the start.
				animator.Play(state.fullPathHash, layerIndex, normalizedTime);
				// Applies the replayed state immediately, without advancing time, before the next
				// layer is handled.
				animator.Update(0);
			}
		}
	}
}
