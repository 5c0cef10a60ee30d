using UnityEngine;

/// <summary>
/// The race camera: a chase view, and while X is held the rear view, from in front of the car
/// looking back over it.
/// </summary>
public class FollowVehicleClassic2 : FollowVehicleSimple
{
	public Vector3 rearSourceOffset = new Vector3( 0.0f, 4.8f, 1.65f );
	public Vector3 rearTargetOffset = new Vector3( 0.0f, -2.0f, 0.35f );

	public FollowVehicleClassic2()
	{
		sourceOffset = new Vector3( 0.0f, -4.4f, 1.5f );
		targetOffset = new Vector3( 0.0f, 1.5f, 0.45f );
	}

	public override void OnExec( FiniteStateMachine.ObjectBase self, float time )
	{
		if ( !Input.GetKey( KeyCode.X ) )
		{
			base.OnExec( self, time );
			return;
		}

		if ( null == vehicle )
			return;

		self.GameObject.transform.position = vehicle.transform.TransformPoint( rearSourceOffset );
		self.GameObject.transform.LookAt( vehicle.transform.TransformPoint( rearTargetOffset ), MathUtils.Vector3Up );
	}
}
