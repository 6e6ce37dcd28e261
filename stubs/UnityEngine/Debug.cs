// Stand-in for UnityEngine.Debug: the log, printed to standard output in one ordered stream.
using System;
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message ?? "Null");
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

		public static void Assert(bool condition)
		{
			if (!condition) LogError("Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition) LogError("Assertion failed: " + message);
		}

		// Pauses the editor; a player build has no editor, so it does nothing there.
		public static void Break() { }

		// Scene-view lines: nothing renders here.
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
	}
}
