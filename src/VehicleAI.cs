using UnityEngine;

/// <summary>
/// Drives a car along the track on its own lane. RacingGame.FixedUpdate calls UpdateAI while the AI
/// is enabled, and VehiclePhysics takes Throttle and Steering from it then. The skill sets the
/// pace: the share of the car's top speed and cornering grip the AI uses.
/// </summary>
public class VehicleAI : MonoBehaviour
{
	protected const float SampleStep = 20.0f;

	protected VehiclePhysics physics;
	protected VehicleTrackData trackData;
	protected float skill = 0.5f;
	protected float lane = 0.0f;
	protected float throttle = 0.0f;
	protected float steering = 0.0f;

	public float Skill
	{
		get { return skill; }
		set { skill = value; }
	}

	/// <summary>-1 full brake .. 1 full throttle.</summary>
	public float Throttle { get { return throttle; } }
	/// <summary>-1 full left .. 1 full right.</summary>
	public float Steering { get { return steering; } }

	public void Initialize( VehiclePhysics _physics, VehicleTrackData _trackData, float _skill )
	{
		physics = _physics;
		trackData = _trackData;
		skill = _skill;
		lane = Random.Range( -0.4f, 0.4f );
	}

	public void UpdateAI()
	{
		if( null == physics || !physics.Initialized || null == trackData.Token )
		{
			throttle = steering = 0.0f;
			return;
		}

		Track track = RacingGame.Instance.Track;
		TrackBranch branch = trackData.TrackBranch;
		int mask = trackData.BranchesMask;
		float trackPos = trackData.TrackPosition;
		float speed = physics.Speed;
		float pace = Mathf.Clamp01( 0.75f + 0.35f * skill );
		Vector3 point, tangent, prevTangent;

		// Positions count from the car's branch, as TrackPosition does (the box line on the box branch).
		// Steering: pure pursuit of a point on the lane ahead, as a bicycle steering angle.
		track.EvaluateAt( branch, trackPos + 6.0f + speed * 0.5f, lane, mask, out point, out tangent );
		Vector3 local = physics.WorldToVehicle( point );
		float angle = Mathf.Atan( 2.0f * physics.WheelBase * local.x / Mathf.Max( 1.0f, local.x * local.x + local.y * local.y ) );
		steering = Mathf.Clamp( angle / physics.MaxSteer, -1.0f, 1.0f );

		// Speed: no faster than the bends ahead allow once braked for, nor than the pace.
		float grip = physics.CorneringGrip * pace;
		float brake = physics.BrakeDecel * 0.8f;
		float target = Mathf.Min( physics.TopSpeed * pace, physics.SpeedLimit );
		float reach = speed * speed / ( 2.0f * brake ) + 2.0f * SampleStep;
		track.EvaluateAt( branch, trackPos, lane, mask, out point, out prevTangent );
		for( float d = SampleStep; d <= reach; d += SampleStep )
		{
			track.EvaluateAt( branch, trackPos + d, lane, mask, out point, out tangent );
			float curvature = Vector3.Angle( prevTangent, tangent ) * Mathf.Deg2Rad / SampleStep;
			prevTangent = tangent;
			if( curvature > 0.0001f )
				target = Mathf.Min( target, Mathf.Sqrt( grip / curvature + 2.0f * brake * ( d - SampleStep ) ) );
		}

		throttle = Mathf.Clamp( ( target - speed ) * 0.5f, -1.0f, 1.0f );
	}
}
