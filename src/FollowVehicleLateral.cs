using UnityEngine;

/// <summary>
/// The side camera, beside the car on its left.
/// </summary>
public class FollowVehicleLateral : FollowVehicleSimple
{
	public FollowVehicleLateral()
	{
		sourceOffset = new Vector3( -5.0f, 0.0f, 1.2f );
		targetOffset = new Vector3( 0.0f, 0.0f, 0.35f );
	}
}
