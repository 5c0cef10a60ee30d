using UnityEngine;

/// <summary>
/// A wheel is a sibling of the chassis, so it is placed from the chassis every frame.
/// Index: 0 front-left, 1 front-right, 2 rear-left, 3 rear-right.
/// </summary>
public class WheelGraphics : MonoBehaviour
{
	public VehiclePhysics vehiclePhysics;
	public int index;

	void LateUpdate()
	{
		if( vehiclePhysics != null && vehiclePhysics.Initialized )
			vehiclePhysics.PlaceWheel( transform, index );
	}
}
