using UnityEngine;

public static class DebugUtils
{
	public static void Assert( bool condition )
	{
		Assert( condition, "Assertion failed" );
	}

	/// <summary>
	/// Logs the formatted message as an error when the condition is false; execution goes on.
	/// </summary>
	public static void Assert( bool condition, string format, params object[] args )
	{
		if (!condition)
			Debug.LogError( string.Format( format, args ) );
	}

	/// <summary>
	/// An on-screen debug readout at rect, set again every frame. Shown only in development
	/// builds; this build shows none.
	/// </summary>
	public static void AddWatch( Rect rect, string format, params object[] args )
	{
	}
}
