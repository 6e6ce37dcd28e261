// Stand-in for UnityEngine.Debug: the log, printed to standard output in one ordered stream.
using System;
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message ?? "Null");
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
		public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
		public static void LogException(Exception exception)
		{
			ExceptionsLogged++;
			Console.WriteLine("Exception: " + exception);
		}

		// How many exceptions were logged since a test last cleared it.
		public static int ExceptionsLogged;

		// Pauses the editor; a player build has no editor, so it does nothing there.
		public static void Break() { }
	}
}
