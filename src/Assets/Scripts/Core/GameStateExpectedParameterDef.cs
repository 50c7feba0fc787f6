/*
 * Describes one parameter a state expects in its data: key, type, whether it is required, and a
 * default written as text. ValidateType checks a supplied value. DefaultValueObject turns the
 * default text into a typed value by calling ValidateDefault and then UnsafeCastDefaultValue.
 */
using System;
using UnityEngine;

namespace Core
{
	[Serializable]
	public class GameStateExpectedParameterDef
	{
		public enum ParameterDataTypes
		{
			Integer,
			Boolean,
			String,
			Float,
			Object
		}

		public string Key;
		public ParameterDataTypes Type;
		public string DefaultValue; //An optional default for the variable
		public bool Required; //This parameter will not have a default set if this is true

		public GameStateExpectedParameterDef() {}

		public GameStateExpectedParameterDef(string key, ParameterDataTypes type, bool required, string defaultValue)
		{
			Key = key;
			Type = type;
			DefaultValue = defaultValue;
			Required = required;
		}

		public object DefaultValueObject
		{
			get
			{
				return ValidateDefault(Type, DefaultValue) ? 
					UnsafeCastDefaultValue(Type, DefaultValue) : null;
			}
		}

		/// <summary>
		/// Matches the exact boxed type, so 5 passes for Integer but 5L or 5.0 does not; Object
		/// accepts any non-null value.
		/// </summary>
		public static bool ValidateType(ParameterDataTypes type, object value)
		{
			if (value == null)
				return false;
			
			switch (type)
			{
				case ParameterDataTypes.Integer:
					return value is int;

				case ParameterDataTypes.Boolean:
					return value is bool;

				case ParameterDataTypes.String:
					return value is string;

				case ParameterDataTypes.Float:
					return value is float;

				case ParameterDataTypes.Object:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// An empty string is a valid default only for String. Object always fails here, so
		/// DefaultValueObject yields null for it. Numbers parse in the current culture's format.
		/// </summary>
		public static bool ValidateDefault(ParameterDataTypes type, string value)
		{
			if (value == null)
				return false;

			if (String.IsNullOrEmpty(value) && type != ParameterDataTypes.String)
				return false;
			
			switch (type)
			{
				case ParameterDataTypes.Integer:
				{
					int _;
					return Int32.TryParse(value, out _);
				} 

				case ParameterDataTypes.Boolean:
				{
					bool _;
					return Boolean.TryParse(value, out _);
				}

				case ParameterDataTypes.String:
				{
					return true; //You can always parse to a string
				}

				case ParameterDataTypes.Float:
				{
					float _;
					return Single.TryParse(value, out _);
				}

				default:
					return false;
			}
		}

		// Only call this method when you have a valid string and parameter type pair
		public static object UnsafeCastDefaultValue(ParameterDataTypes type, string value)
		{
			if (value == null)
				return null;

			// Each Parse call throws FormatException on text that its TryParse counterpart
			// rejects, which is why DefaultValueObject checks with ValidateDefault first.
			switch (type)
			{
				case ParameterDataTypes.Integer:
				{
					return Int32.Parse(value);
				}

				case ParameterDataTypes.Boolean:
				{
					return Boolean.Parse(value);
				}

				case ParameterDataTypes.String:
				{
					return value;
				}

				case ParameterDataTypes.Float:
				{
					return Single.Parse(value);
				}

				default:
					return null;
			}
		}
	}
}
