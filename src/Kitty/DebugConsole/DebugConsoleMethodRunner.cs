/*
 * Scans its own assembly on first use by MethodNames, Has or Run for static methods, public or
 * not, that carry DebugConsoleMethodAttribute, and keeps them by console name. Run looks the name
 * up, logs it to the logger and the in-game console, then invokes the method with no target. An
 * empty or unknown name is logged as an error, and Run returns false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// Runs the debug console's methods by their console name: the static methods marked [DebugConsoleMethod("name")]
	/// in the game. A method taking a string gets the given parameter.
	/// </summary>
	public static class DebugConsoleMethodRunner
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.DebugConsole.DebugConsoleMethodRunner");

		/// <summary>
		/// Stays null until Methods first fills it; later reads reuse the same table.
		/// </summary>
		private static Dictionary<string, MethodInfo> methods;

		public static ICollection<string> MethodNames
		{
			get { return Methods.Keys; }
		}

		public static bool Has(string methodName)
		{
			return !string.IsNullOrEmpty(methodName) && Methods.ContainsKey(methodName);
		}

		public static bool Run(string methodName, string parameter = null)
		{
			MethodInfo method;
			if (string.IsNullOrEmpty(methodName) || !Methods.TryGetValue(methodName, out method))
			{
				logger.Error("No debug console method '{0}'", methodName);
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			// A method taking a string gets an empty string when no parameter is given. A method
			// with no parameters gets an empty array, and any parameter is dropped.
			object[] args = parameters.Length == 0 ? new object[0] : new object[] { parameter ?? string.Empty };
			logger.Info("Running debug console method '{0}'", methodName);
			Core.DALVEROConsole.Log("Running " + methodName + (string.IsNullOrEmpty(parameter) ? string.Empty : " " + parameter));
			method.Invoke(null, args);
			return true;
		}

		private static Dictionary<string, MethodInfo> Methods
		{
			get
			{
				if (methods == null)
				{
					methods = new Dictionary<string, MethodInfo>();
					foreach (Type type in typeof(DebugConsoleMethodRunner).Assembly.GetTypes())
					{
						foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
						{
							DebugConsoleMethodAttribute attribute = method.GetCustomAttribute<DebugConsoleMethodAttribute>();
							if (attribute == null)
							{
								continue;
							}
							ParameterInfo[] parameters = method.GetParameters();
							// Only methods taking nothing or a single string fit the two argument
							// arrays that Run builds.
							if (parameters.Length > 1 || (parameters.Length == 1 && parameters[0].ParameterType != typeof(string)))
							{
								logger.Warn("Debug console method {0}.{1} takes parameters the console cannot give", type.Name, method.Name);
								continue;
							}
							// If two methods share a console name, the one found later replaces
							// the earlier one.
							methods[attribute.DebugConsoleMethod] = method;
						}
					}
				}
				return methods;
			}
		}
	}
}
