// A plain stand-in for the Unity engine: Time, advanced by Host.Frame (frames of 1/60 s).
namespace UnityEngine
{
	public sealed class Time
	{
		internal static float frameDelta;
		internal static double frameTime, fixedTime;
		internal static bool inFixed;

		// In FixedUpdate these give the fixed step and its time, as in Unity.
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
		public static float time { get { return (float)(inFixed ? fixedTime : frameTime); } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
	}
}
