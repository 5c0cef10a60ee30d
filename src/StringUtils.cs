using UnityEngine;

public static class StringUtils
{
	/// <summary>
	/// A time as "mm:ss:cc" (minutes, seconds, hundredths), the hundredths cut, not rounded.
	/// inSeconds tells that t is in seconds rather than milliseconds: 85.43 seconds gives
	/// "01:25:43".
	/// </summary>
	public static string MillisecondsToTime( float t, bool inSeconds )
	{
		int ms = Mathf.RoundToInt( inSeconds ? t * 1000.0f : t );
		return string.Format( "{0:00}:{1:00}:{2:00}", ms / 60000, ms / 1000 % 60, ms / 10 % 100 );
	}
}
