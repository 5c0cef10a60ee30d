// A plain stand-in for the Unity engine: enums (values as in Unity).
namespace UnityEngine
{
	/// <summary>
	/// Unity's KeyCode also has Alpha0 to Alpha9, F1 to F15 and more. Those names are not in this
	/// stub.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2 }

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, LinuxPlayer = 13 }
}
