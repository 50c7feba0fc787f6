/*
 * Static logging helpers over Unity's Debug console. Plain messages are written only when
 * LoggingEnabled is set in a debug build. Category messages are also filtered through LoggerConfig
 * and prefixed with the category and the seconds since anchor. Error messages carry the calling
 * method, class and line, taken from the stack.
 */
using System;
using System.Diagnostics;
using StackTrace = System.Diagnostics.StackTrace;

namespace Core
{
	public static class Logger {

		/// <summary>
		/// Set when the class is first used; FormatLog measures elapsed time from it.
		/// </summary>
		public static DateTime anchor = DateTime.Now;
		public static bool LoggingEnabled = true;

		
		public static void Log ( string log ){
			if ( LoggingEnabled && UnityEngine.Debug.isDebugBuild){
				UnityEngine.Debug.Log(log);
			}
		}		

		public static void Log ( string category, string log ){
			if ( LoggingEnabled && UnityEngine.Debug.isDebugBuild && LoggerConfig.CanLog(category)){
				UnityEngine.Debug.Log(FormatLog(category,log));
			}
		}

		public static void LogWarning ( string log ){
			if ( LoggingEnabled && UnityEngine.Debug.isDebugBuild){
				UnityEngine.Debug.LogWarning(log);
			}
		}
		
		
		public static void LogWarning ( string category, string log ){
			if ( LoggingEnabled && LoggerConfig.CanLogWarning(category)){
				UnityEngine.Debug.LogWarning(FormatLog(category,log));
			}
		}
		
		/// <summary>
		/// Written whatever the value of LoggingEnabled or the build type. Frame 1 of a new stack
		/// trace is the method that called LogError.
		/// </summary>
		public static void LogError ( string log ){
			StackTrace stackTrace = new StackTrace();
			if (stackTrace.FrameCount > 1){
				log += " (Method : "+stackTrace.GetFrame(1).GetMethod().Name + ", Class: "+stackTrace.GetFrame(1).GetMethod().DeclaringType.Name + ", Line: "+stackTrace.GetFrame(1).GetFileLineNumber()+")";
			}
			UnityEngine.Debug.LogError(log);
		}		
		
		public static void LogError ( string category, string log ){
			if ( LoggerConfig.CanLogErrors() ){
				string tmp = FormatLog(category,log);
				StackTrace stackTrace = new StackTrace();
				if (stackTrace.FrameCount > 1){
					tmp += " (Method : "+stackTrace.GetFrame(1).GetMethod().Name + ", Class: "+stackTrace.GetFrame(1).GetMethod().DeclaringType.Name + ", Line: "+stackTrace.GetFrame(1).GetFileLineNumber()+")";
				}
				UnityEngine.Debug.LogError(tmp);
			}			
		}		


		public static void LogException (Exception exception ){
			if ( LoggerConfig.CanLogExceptions() ){
				UnityEngine.Debug.LogException(exception);
			}
		}


		
		/// <summary>
		/// Category UI with 12.3456 seconds elapsed gives "[UI,12.346s] : message". N3 rounds to
		/// three decimals and adds group separators above 999.
		/// </summary>
		private static string FormatLog ( string category,string log ){			
			var elapsed = (float)(DateTime.Now-anchor).TotalSeconds;			
			return "["+category+","+elapsed.ToString("N3")+"s] : "+log;		
		}
		
		
		/// <summary>
		/// Returns true only for a non-null object.
		/// </summary>
		public static bool CheckNull(object checkObject, string category, string failureMessage)
		{
			return checkObject != null;
		}
	}
}
