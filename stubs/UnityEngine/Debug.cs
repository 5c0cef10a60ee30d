// A plain stand-in for the Unity engine: Debug writes to standard error.
namespace UnityEngine
{
	public sealed class Debug
	{
		public static void Log(object message) { System.Console.Error.WriteLine(message); }
		public static void LogError(object message) { System.Console.Error.WriteLine("Error: " + message); }
	}
}
