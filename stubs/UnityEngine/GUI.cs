// A plain stand-in for the Unity engine: immediate-mode GUI that records what it draws (see Host.Screen).
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name { get; set; }

		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle GetStyle(string styleName) { return new GUIStyle { name = styleName }; }
	}

	public class GUI
	{
		public static GUISkin skin { get; set; }
		public static Color color { get; set; } = Color.white;

		// Scripts with a lower depth draw on top (Host lists the screen back to front).
		public static int depth { get; set; }

		// Maps GUI rects to the screen; recorded rects and clicks use the mapped rects.
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		internal static Rect OnScreen(Rect r)
		{
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0));
			Vector3 c = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0)), d = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
			float x0 = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), x1 = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
			float y0 = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)), y1 = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}

		public static void Label(Rect position, string text) { Label(position, text, "label"); }
		public static void Label(Rect position, string text, GUIStyle style) { Host.Record("label", position, style.name, text); }

		public static void Box(Rect position, string text) { Box(position, text, "box"); }
		public static void Box(Rect position, string text, GUIStyle style) { Host.Record("box", position, style.name, text); }

		public static bool Button(Rect position, string text) { return Button(position, text, "button"); }

		// True in the pass that follows a click inside it; the first button drawn under the click takes it.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Host.Record("button", position, style.name, text);
			return Host.TakeClick(position);
		}


		// Gives the text typed into it (at most maxLength characters), else the text it was given.
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			string typed = Host.TakeTyped(position);
			if (typed != null) text = maxLength >= 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
			Host.Record("textfield", position, style.name, text);
			return text;
		}

		public static void DrawTexture(Rect position, Texture image) { Graphics.DrawTexture(position, image); }
	}

	public sealed class Screen
	{
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}
}
