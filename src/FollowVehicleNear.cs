using UnityEngine;

/// <summary>
/// The chase camera close behind the car.
/// </summary>
public class FollowVehicleNear : FollowVehicleSimple
{
	public FollowVehicleNear()
	{
		sourceOffset = new Vector3( 0.0f, -3.4f, 1.2f );
		targetOffset = new Vector3( 0.0f, 0.5f, 0.4f );
	}
}
