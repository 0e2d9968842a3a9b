using System;

namespace pellavel
{
	/// <summary>
	/// The project's log, written through the engine's Debug output.
	/// </summary>
	public static class LOG
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void Warning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		/// <summary>
		/// The parts are joined without separators; null parts are left out.
		/// </summary>
		public static void Error(params object[] parts)
		{
			UnityEngine.Debug.LogError(string.Concat(parts));
		}

		public static void ErrorF(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(string.Format(format, args));
		}

		public static void Exception(string tag, Exception e)
		{
			UnityEngine.Debug.LogError(tag + ": " + e);
		}

		public static void ExceptionF(Exception e, string format, params object[] args)
		{
			UnityEngine.Debug.LogError(string.Format(format, args) + ": " + e);
		}

		/// <summary>
		/// Logs an error and stops in an attached debugger.
		/// </summary>
		public static void Break(string format, params object[] args)
		{
			ErrorF(format, args);
			if (System.Diagnostics.Debugger.IsAttached)
				System.Diagnostics.Debugger.Break();
		}
	}
}
