using UnityEngine;

/// <summary>
/// The chase camera, higher and further back than FollowVehicleSimple.
/// </summary>
public class FollowVehicle : FollowVehicleSimple
{
	public FollowVehicle()
	{
		sourceOffset = new Vector3( 0.0f, -6.0f, 2.2f );
		targetOffset = new Vector3( 0.0f, 0.0f, 0.5f );
	}
}
