/*
 * A chase-camera state that sits the camera at a local offset behind the vehicle. It pulls the
 * camera back along the vehicle's forward axis in proportion to Speed and swings it about the
 * vehicle's up axis in proportion to sideways velocity. The camera always looks at a fixed local
 * point.
 */
using UnityEngine;

public class FollowVehicleSimple : FiniteStateMachine.StateBase
{
	public VehiclePhysics vehicle;
	public Vector3 sourceOffset = new Vector3( 0.0f, -4.8f, 1.65f );
	public Vector3 targetOffset = new Vector3( 0.0f, 0.0f, 0.35f );
	public float sideOffsetMultiplier = 0.35f;
	public float velOffsetMultiplier = 0.0015f;

	public override void OnEnter( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleSimple.OnEnter" );

		self.GameObject.camera.fov = 55.0f;
	}

	public override void OnExec( FiniteStateMachine.ObjectBase self, float time )
	{
		if ( null == vehicle )
			return;

		Transform transform = vehicle.transform;

		Vector3 worldRight = transform.TransformDirection( MathUtils.Vector3Right );
		// Sideways velocity is the part of the rigidbody's world velocity that lies along the
		// vehicle's right axis.
		float vel = Vector3.Dot( vehicle.rigidbody.velocity, worldRight );

		Vector3 worldTarget = transform.TransformPoint( targetOffset );
		Vector3 worldSource = transform.TransformPoint( sourceOffset );
		// With Speed 100 and multiplier 0.0015, the source moves back 0.15 units along the
		// vehicle's forward direction.
		worldSource -= transform.TransformDirection( MathUtils.Vector3Forward ) * vehicle.Speed * velOffsetMultiplier;

		Vector3 baseLocalSource = transform.InverseTransformPoint( worldSource );

		// At a sideways velocity of 10 and multiplier 0.35, the yaw is -3.5 degrees.
		float yaw = -vel * sideOffsetMultiplier;

		// The pulled-back offset is taken back into local space, rotated by the vehicle's rotation
		// and then the yaw, and added to the vehicle's position.
		Quaternion q = transform.rotation * Quaternion.AngleAxis( yaw, MathUtils.Vector3Up );
		worldSource = transform.position + q * baseLocalSource;

		self.GameObject.transform.position = worldSource;
		self.GameObject.transform.LookAt( worldTarget, MathUtils.Vector3Up );
	}

	public override void OnExit( FiniteStateMachine.ObjectBase self, float time )
	{
		UnityEngine.Debug.Log( self.GameObject.name + ": FollowVehicleSimple.OnExit" );
	}
}
