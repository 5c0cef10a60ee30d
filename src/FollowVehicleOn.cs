/*
 * A camera state that places the camera at a point in the vehicle's local frame and aims it at a
 * second local point, both converted to world space each frame. Holding X swaps in a second pair
 * of points with negative y.
 */
using UnityEngine;

public class FollowVehicleOn : FiniteStateMachine.StateBase
{
	public VehiclePhysics vehicle;
	public Vector3 source = new Vector3( 0.0f, 0.9f, 0.65f );
	public Vector3 target = new Vector3( 0.0f, 2.0f, 0.45f );

	public override void OnEnter( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleOn.OnEnter" );

		self.GameObject.camera.fov = 60.0f;
	}

	public override void OnExec( FiniteStateMachine.ObjectBase self, float time )
	{
		if ( null == vehicle )
			return;

		bool reverse = false;

		if ( Input.GetKey( KeyCode.X ) )
			reverse = true;

		// Each run overwrites source and target, so values assigned to these public fields from
		// outside are replaced on the first run that has a vehicle.
		if ( reverse )
		{
			source = new Vector3( 0.0f, -2.4f, 0.7f );
			target = new Vector3( 0.0f, -6.0f, 0.23f );
		}
		else
		{
			source = new Vector3( 0.0f, 0.9f, 0.65f );
			target = new Vector3( 0.0f, 2.0f, 0.45f );
		}

		// TransformPoint applies the vehicle's position, rotation and scale, so the camera moves
		// and turns with the vehicle.
		self.GameObject.transform.position = vehicle.transform.TransformPoint( source );
		self.GameObject.transform.LookAt( vehicle.transform.TransformPoint( target ), MathUtils.Vector3Up );
	}

	public override void OnExit( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleOn.OnExit" );
	}
}
