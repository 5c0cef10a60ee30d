// A plain stand-in for the Unity engine: Application.
namespace UnityEngine
{
	public sealed class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		// The player's data folder: "Data" in the working folder.
		public static string dataPath { get { return System.Environment.CurrentDirectory.Replace('\\', '/') + "/Data"; } }

		// The page's query string, "?a=1&b=2"; the start sets it from the program's name=value words.
		public static string srcValue { get; set; } = "";

		public static string loadedLevelName { get; internal set; } = "";

		// At the end of the frame (at once outside a frame): every object not kept by DontDestroyOnLoad
		// is destroyed, then Host.LevelBuilder builds the level.
		public static void LoadLevel(string name) { Host.LoadLevel(name); }
	}
}
