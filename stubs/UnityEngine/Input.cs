// A plain stand-in for the Unity engine: Input, fed by Host (hold, release, press).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		// "Vertical" follows the up and down arrows, "Horizontal" the right and left arrows.
		public static float GetAxis(string axisName)
		{
			if (axisName == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.DownArrow);
			if (axisName == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.LeftArrow);
			throw new UnityException("Input Axis " + axisName + " is not setup.");
		}

		static float Axis(KeyCode plus, KeyCode minus) { return (GetKey(plus) ? 1f : 0f) - (GetKey(minus) ? 1f : 0f); }
	}

	public class UnityException : System.Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
