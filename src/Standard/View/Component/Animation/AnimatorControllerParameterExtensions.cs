using UnityEngine;

namespace Core.Animation
{
	/// <summary>
	/// Provides extension methods for <see cref="AnimatorControllerParameter"/>
	/// </summary>
	public static class AnimatorControllerParameterExtensions
	{
		/// <summary>
		/// Gets the current <see cref="Animator"/> value of the given
		/// controller parameter.
		/// </summary>
		/// <param name="animParam"></param>
		/// <param name="animator"></param>
		/// <returns></returns>
		public static object GetValue(this AnimatorControllerParameter animParam, Animator animator)
		{
			switch (animParam.type)
			{
				case AnimatorControllerParameterType.Bool:
				// Triggers are read as bools, so a pending trigger can be captured and replayed
				// through ApplyValue.
				case AnimatorControllerParameterType.Trigger:
					return animator != null ? animator.GetBool(animParam.name) : animParam.defaultBool;
				case AnimatorControllerParameterType.Float:
					return animator != null ? animator.GetFloat(animParam.name) : animParam.defaultFloat;
				case AnimatorControllerParameterType.Int:
					return animator != null ? animator.GetInteger(animParam.name) : animParam.defaultInt;
			}

			// Other parameter types yield null.
			return default(object);
		}

		/// <summary>
		/// Applies the specified value to the specified
		/// <see cref="AnimatorControllerParameter"/> for the given
		/// <see cref="Animator"/>.
		/// 
		/// If the animator is NULL, this changes the default value
		/// </summary>
		/// <param name="animator"></param>
		/// <param name="value"></param>
		public static void ApplyValue(this AnimatorControllerParameter animParam, Animator animator, object value)
		{
			// value must be a boxed bool for Bool and Trigger, a float for Float, and an int for
			// Int, or the unboxing cast throws. The Try setters skip names the animator does not
			// define.
			switch (animParam.type)
			{
				case AnimatorControllerParameterType.Trigger:
					if (animator != null)
					{
						if ((bool)value)
						{
							animator.TrySetTrigger(animParam.name);
						}
						else
						{
							animator.TryResetTrigger(animParam.name);
						}
					}
					else
					{
						// A trigger's default is stored in defaultBool, matching how GetValue
						// reads it.
						animParam.defaultBool = (bool)value;
					}
					break;
				case AnimatorControllerParameterType.Bool:
					if (animator != null)
					{
						animator.TrySetBool(animParam.name, (bool)value);
					}
					else
					{
						animParam.defaultBool = (bool)value;
					}
					break;
				case AnimatorControllerParameterType.Float:
					if (animator != null)
					{
						animator.TrySetFloat(animParam.name, (float)value);
					}
					else
					{
						animParam.defaultFloat = (float)value;
					}
					break;
				case AnimatorControllerParameterType.Int:
					if (animator != null)
					{
						animator.TrySetInteger(animParam.name, (int)value);
					}
					else
					{
						animParam.defaultInt = (int)value;
					}
					break;
			}
		}
	}
}
