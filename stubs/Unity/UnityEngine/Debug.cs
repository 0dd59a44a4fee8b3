// Stand-in for UnityEngine.Debug and LogType (Unity engine): log lines go to standard output; DrawLine does nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Error: ", exception); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }

		static void Write(string prefix, object message)
		{
			Console.Out.WriteLine(prefix + (message != null ? message.ToString() : "Null"));
		}
	}
}
