using UnityEngine;

/// <summary>
/// Speeds are metres per second; these turn them into km/h and mph.
/// </summary>
public class VehicleUtils
{
	public const float ToKmh = 3.6f;
	public const float ToMph = 2.2369363f;
}
