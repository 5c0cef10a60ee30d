using UnityEngine;

/// <summary>
/// The chase camera looking past the car down the track.
/// </summary>
public class FollowVehicleClassic : FollowVehicleSimple
{
	public FollowVehicleClassic()
	{
		sourceOffset = new Vector3( 0.0f, -5.4f, 1.9f );
		targetOffset = new Vector3( 0.0f, 2.0f, 0.5f );
	}
}
