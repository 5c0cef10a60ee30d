/*
 * A top-down camera state that places the camera distance units along the vehicle's local up axis
 * each frame and points it at the vehicle's origin.
 */
using UnityEngine;

public class FollowVehicleTop : FiniteStateMachine.StateBase
{
	public VehiclePhysics vehicle;
	public float distance = 50.0f;

	public override void OnEnter( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleTop.OnEnter" );

		self.GameObject.camera.fov = 60.0f;
	}

	public override void OnExec( FiniteStateMachine.ObjectBase self, float time )
	{
		if ( null == vehicle )
			return;

		self.GameObject.transform.position = vehicle.transform.TransformPoint( MathUtils.Vector3Up * distance );
		// The view runs along the vehicle's up axis, so a forward hint, not up, sets the camera's
		// roll.
		self.GameObject.transform.LookAt( vehicle.transform.position, MathUtils.Vector3Forward );
	}

	public override void OnExit( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleTop.OnExit" );
	}
}
