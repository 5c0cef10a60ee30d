using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A plain planar car on the chassis: speed along the course, heading from a bicycle model, lateral
/// grip limiting how fast heading and course may turn. The state lives in the chassis Rigidbody
/// (velocity and rotation), so a reset of the body resets the car. Vehicle space: x right, y
/// forward, z up.
/// </summary>
public class VehiclePhysics : MonoBehaviour
{
	/// <summary>
	/// Picks the gear from the speed; gear 0 is neutral until the car moves.
	/// </summary>
	public class Gears
	{
		protected int gear = 0;
		protected int count = 6;
		protected float rpm = 0.0f;

		/// <summary>Engine revs within the current gear, 0..1.</summary>
		public float Rpm { get { return rpm; } }

		public Gears( int _count ) { count = _count; }

		public void ChangeGear( int _gear )
		{
			gear = _gear;
			rpm = 0.0f;
		}

		public void Update( float speedRatio )
		{
			float g = Mathf.Clamp( Mathf.Abs( speedRatio ), 0.0f, 1.0f ) * count;
			if( g < 0.01f && gear == 0 )
				return;
			gear = Mathf.Clamp( 1 + Mathf.FloorToInt( g ), 1, count );
			rpm = Mathf.Clamp01( 0.3f + 0.7f * ( g - ( gear - 1 ) ) );
		}
	}

	#region Settings from the vehicle XML
	protected float topSpeed;		// m/s
	protected float acceleration;	// m/s²
	protected float brakeDecel;		// m/s²
	protected float drag;			// m/s² while coasting
	protected float reverseSpeed;	// m/s
	protected float boost;			// share of top speed gained per unit of extra or nitro power
	protected float damagedFactor;	// top speed factor while damaged
	protected float maxSteer;		// radians at full key
	protected float steerRate;		// radians per second
	protected float lateralGrip;	// m/s² at Grip 1
	protected float frontGrip;
	protected float rearGrip;
	protected float slideBias;		// weight of the per-car tyre slide offsets
	protected float maxSlide;		// radians
	protected float slideDrag;
	protected float wheelBase;
	protected float wheelRadius;
	protected float height;			// of the chassis origin over the road
	protected Vector3[] wheels = new Vector3[4];
	#endregion

	protected bool initialized = false;
	protected Gears gearBox = null;
	protected VehicleAI vehicleAI = null;
	protected VehicleTrackData trackData = null;
	protected FiniteStateMachine cameraFsm = null;
	protected Transform chassisGraphics = null;

	protected float limitSpeed = -1.0f;
	protected float dynamicStart = -1.0f;
	protected float engineExtraPower = 0.0f;
	protected float engineNitroPower = 0.0f;
	protected float grip = 1.0f;
	protected bool damaged = false;
	protected float frontTyreSlideBiasOffs = 0.0f;
	protected float rearTyreSlideBiasOffs = 0.0f;
	// Frozen: the race is not running, the AI rolls the car (at DynamicStart when set).
	protected bool frozen = true;

	protected float steerAngle = 0.0f;
	protected float wheelSpin = 0.0f;

	#region Properties
	public bool Initialized { get { return initialized; } }
	public Gears GearBox { get { return gearBox; } }

	public VehicleAI VehicleAI
	{
		get { return vehicleAI; }
		set { vehicleAI = value; }
	}

	public XmlDocument VehicleXml
	{
		set
		{
			ReadXml( value.DocumentElement );
			initialized = true;
		}
	}

	/// <summary>km/h, -1 for none.</summary>
	public float LimitSpeed
	{
		get { return limitSpeed; }
		set { limitSpeed = value; }
	}

	/// <summary>Rolling-start speed in km/h, -1 for none.</summary>
	public float DynamicStart
	{
		get { return dynamicStart; }
		set { dynamicStart = value; }
	}

	public float EngineExtraPower
	{
		get { return engineExtraPower; }
		set { engineExtraPower = value; }
	}

	public float EngineNitroPower
	{
		get { return engineNitroPower; }
		set { engineNitroPower = value; }
	}

	public float Grip
	{
		get { return grip; }
		set { grip = value; }
	}

	public bool Damaged
	{
		get { return damaged; }
		set { damaged = value; }
	}

	public float FrontTyreSlideBiasOffs
	{
		get { return frontTyreSlideBiasOffs; }
		set { frontTyreSlideBiasOffs = value; }
	}

	public float RearTyreSlideBiasOffs
	{
		get { return rearTyreSlideBiasOffs; }
		set { rearTyreSlideBiasOffs = value; }
	}

	public float Speed { get { return rigidbody.velocity.magnitude; } }
	public Vector3 Velocity { get { return rigidbody.velocity; } }
	public Vector3 ForwardVector { get { return transform.TransformDirection( MathUtils.Vector3Forward ); } }

	/// <summary>Top speed in m/s with the current engine power and damage.</summary>
	public float TopSpeed
	{
		get { return topSpeed * ( 1.0f + boost * ( engineExtraPower + engineNitroPower ) ) * ( damaged ? damagedFactor : 1.0f ); }
	}

	/// <summary>The speed the car is held to in m/s (LimitSpeed, or DynamicStart while frozen).</summary>
	public float SpeedLimit
	{
		get
		{
			float limit = float.MaxValue;
			if( limitSpeed >= 0.0f )
				limit = limitSpeed / VehicleUtils.ToKmh;
			if( frozen && dynamicStart >= 0.0f )
				limit = Mathf.Min( limit, dynamicStart / VehicleUtils.ToKmh );
			return limit;
		}
	}

	public float BrakeDecel { get { return brakeDecel; } }
	public float MaxSteer { get { return maxSteer; } }
	public float WheelBase { get { return wheelBase; } }

	/// <summary>Lateral acceleration the weaker axle holds, m/s².</summary>
	public float CorneringGrip { get { return lateralGrip * grip * Mathf.Min( FrontFactor, RearFactor ); } }

	protected float FrontFactor { get { return frontGrip + frontTyreSlideBiasOffs * slideBias; } }
	protected float RearFactor { get { return rearGrip + rearTyreSlideBiasOffs * slideBias; } }
	#endregion

	#region Public methods
	public Vector3 VehicleToWorld( Vector3 point )
	{
		return transform.TransformPoint( point );
	}

	public Vector3 WorldToVehicle( Vector3 point )
	{
		return transform.InverseTransformPoint( point );
	}

	public void resetWheels()
	{
		steerAngle = 0.0f;
		wheelSpin = 0.0f;
	}

	public void SetCamera( FiniteStateMachine fsm )
	{
		cameraFsm = fsm;
	}

	public void SetChassisGraphics( Transform gfx )
	{
		chassisGraphics = gfx;
	}

	public Transform GetChassisGraphics()
	{
		return chassisGraphics;
	}

	public void PlaceWheel( Transform wheel, int index )
	{
		wheel.position = transform.TransformPoint( wheels[index] );
		// Right steer turns the front wheels clockwise about up; forward roll turns them about -x.
		float steer = index < 2 ? -steerAngle * Mathf.Rad2Deg : 0.0f;
		wheel.rotation = transform.rotation * Quaternion.AngleAxis( steer, MathUtils.Vector3Up ) * Quaternion.AngleAxis( -wheelSpin * Mathf.Rad2Deg, MathUtils.Vector3Right );
	}
	#endregion

	#region Messages
	void Freeze( bool resetVelocities )
	{
		frozen = true;
		if( resetVelocities )
			rigidbody.velocity = Vector3.zero;
	}

	void Unfreeze()
	{
		frozen = false;
	}
	#endregion

	#region Unity callbacks
	void Awake()
	{
		trackData = GetComponent<VehicleTrackData>();
	}

	void FixedUpdate()
	{
		Rigidbody body = rigidbody;
		if( !initialized || body.isKinematic )
			return;

		float dt = Time.fixedDeltaTime;
		float throttle, steer;
		if( vehicleAI != null && vehicleAI.enabled )
		{
			throttle = vehicleAI.Throttle;
			steer = vehicleAI.Steering;
		}
		else
		{
			throttle = Input.GetAxis( "Vertical" );
			steer = Input.GetAxis( "Horizontal" );
		}

		// Heading and course are angles about up from the y axis: forward = (-sin, cos, 0).
		Vector3 forward = ForwardVector;
		float heading = Mathf.Atan2( -forward.x, forward.y );
		Vector3 velocity = body.velocity;
		velocity.z = 0.0f;
		float speed = velocity.magnitude;
		float course = heading;
		if( Vector3.Dot( velocity, forward ) < 0.0f )
			speed = -speed;
		else if( speed > 0.5f )
			course = Mathf.Atan2( -velocity.x, velocity.y );

		// Rolling start: a car reset to rest while frozen starts at DynamicStart.
		if( frozen && dynamicStart >= 0.0f && Mathf.Abs( speed ) < 0.1f )
			speed = dynamicStart / VehicleUtils.ToKmh;

		if( throttle < 0.0f )
		{
			if( speed > 0.5f )
				speed = Mathf.Max( 0.0f, speed + throttle * brakeDecel * dt );
			else
				speed = Mathf.Max( -reverseSpeed, speed + throttle * acceleration * dt );
		}
		else if( speed < 0.0f )
		{
			speed = Mathf.Min( 0.0f, speed + brakeDecel * dt );
		}
		else
		{
			float power = acceleration * ( 1.0f + engineExtraPower + engineNitroPower );
			float ratio = speed / TopSpeed;
			speed = Mathf.Max( 0.0f, speed + ( throttle * power * ( 1.0f - ratio * ratio ) - ( 1.0f - throttle ) * drag ) * dt );
			// Over the limit (pit lane, no fuel, rolling start) the car brakes down to it.
			float limit = SpeedLimit;
			if( speed > limit )
				speed = Mathf.Max( limit, speed - brakeDecel * dt );
		}

		// Bicycle model: the steered angle sets the turn radius, the front grip caps the yaw rate.
		steerAngle = Mathf.MoveTowards( steerAngle, steer * maxSteer, steerRate * dt );
		float yawRate = -speed * Mathf.Tan( steerAngle ) / wheelBase;
		if( Mathf.Abs( speed ) > 1.0f )
		{
			float maxYaw = lateralGrip * grip * FrontFactor / Mathf.Abs( speed );
			yawRate = Mathf.Clamp( yawRate, -maxYaw, maxYaw );
		}
		heading += yawRate * dt;

		// The rear grip caps how fast the course follows the heading; past it the tail slides out,
		// up to maxSlide, and the slide scrubs speed.
		if( speed > 0.5f )
		{
			float turn = lateralGrip * grip * RearFactor / speed * dt;
			course += Mathf.Clamp( Mathf.DeltaAngle( course * Mathf.Rad2Deg, heading * Mathf.Rad2Deg ) * Mathf.Deg2Rad, -turn, turn );
			float slip = Mathf.Clamp( Mathf.DeltaAngle( course * Mathf.Rad2Deg, heading * Mathf.Rad2Deg ) * Mathf.Deg2Rad, -maxSlide, maxSlide );
			heading = course + slip;
			speed -= slideDrag * Mathf.Abs( Mathf.Sin( slip ) ) * speed * dt;
		}
		else
		{
			course = heading;
		}

		body.rotation = Quaternion.AngleAxis( heading * Mathf.Rad2Deg, MathUtils.Vector3Up );
		body.velocity = new Vector3( -Mathf.Sin( course ), Mathf.Cos( course ), 0.0f ) * speed;

		// The chassis rides at its height over the track surface under it.
		if( trackData != null && trackData.Token != null )
		{
			Vector3 position = body.position;
			position.z = trackData.Ground.z + height;
			body.position = position;
		}

		wheelSpin = Mathf.Repeat( wheelSpin + speed / wheelRadius * dt, Mathf.PI * 2.0f );
		gearBox.Update( speed / topSpeed );
	}

	void LateUpdate()
	{
		if( chassisGraphics != null )
		{
			chassisGraphics.position = transform.position;
			chassisGraphics.rotation = transform.rotation;
		}
	}
	#endregion

	#region XML
	protected static float Attr( XmlNode node, string name )
	{
		return float.Parse( node.Attributes[name].Value, CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// The schema: Vehicle with Engine, Steering, Tyres, Wheels and Body elements; see the shipped
	/// vehicle XML files for the attributes and their units.
	/// </summary>
	protected void ReadXml( XmlNode root )
	{
		XmlNode node = root.SelectSingleNode( "Engine" );
		topSpeed = Attr( node, "topSpeed" ) / VehicleUtils.ToKmh;
		acceleration = Attr( node, "acceleration" );
		brakeDecel = Attr( node, "brake" );
		drag = Attr( node, "drag" );
		reverseSpeed = Attr( node, "reverseSpeed" ) / VehicleUtils.ToKmh;
		boost = Attr( node, "boost" );
		damagedFactor = Attr( node, "damaged" );
		gearBox = new Gears( (int)Attr( node, "gears" ) );

		node = root.SelectSingleNode( "Steering" );
		maxSteer = Attr( node, "maxAngle" ) * Mathf.Deg2Rad;
		steerRate = Attr( node, "rate" ) * Mathf.Deg2Rad;

		node = root.SelectSingleNode( "Tyres" );
		lateralGrip = Attr( node, "grip" );
		frontGrip = Attr( node, "front" );
		rearGrip = Attr( node, "rear" );
		slideBias = Attr( node, "bias" );
		maxSlide = Attr( node, "maxSlide" ) * Mathf.Deg2Rad;
		slideDrag = Attr( node, "slideDrag" );

		// Wheel centres: front and rear axle y, track is half the axle width, z under the origin.
		node = root.SelectSingleNode( "Wheels" );
		float front = Attr( node, "front" ), rear = Attr( node, "rear" );
		float track = Attr( node, "track" ), z = Attr( node, "z" );
		wheelRadius = Attr( node, "radius" );
		wheelBase = front - rear;
		wheels[0] = new Vector3( -track, front, z );
		wheels[1] = new Vector3( track, front, z );
		wheels[2] = new Vector3( -track, rear, z );
		wheels[3] = new Vector3( track, rear, z );

		height = Attr( root.SelectSingleNode( "Body" ), "height" );
	}
	#endregion
}
