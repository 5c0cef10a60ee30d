using UnityEngine;

/// <summary>
/// Laps, times and place of one car. The car whose NotifyChanges is set (the player's) tells the
/// Game of its lap and place changes through OnRaceLapChanged and OnRacePosChanged. Times are
/// seconds of physics time while the race runs.
/// </summary>
public class VehicleRaceData : MonoBehaviour
{
	protected bool notifyChanges = false;
	protected int lap = 0;
	// Passed by ref to RacingGame.CheckFinishLine.
	protected int finishLineCounter = 0;
	protected int position = 0;
	protected float raceTime = 0.0f;
	protected float lapStartTime = 0.0f;
	protected float lastLapTime = 0.0f;
	protected bool raceRunning = false;
	protected bool raceEnded = false;
	protected VehicleTrackData trackData;

	#region Properties
	public bool NotifyChanges { get { return notifyChanges; } }
	public int Lap { get { return lap; } }
	public int FinishLineCounter { get { return finishLineCounter; } }
	/// <summary>1-based place, 1 is the leader.</summary>
	public int Position { get { return position; } }
	public float RaceTime { get { return raceTime; } }
	public float LastLapTime { get { return lastLapTime; } }
	public float CurrentLapTime { get { return raceTime - lapStartTime; } }
	public bool RaceEnded { get { return raceEnded; } }

	/// <summary>Distance covered from the start line, negative before the first crossing.</summary>
	public float RaceTrackPosition
	{
		get { return ( finishLineCounter - 1 ) * RacingGame.Instance.Track.Length + trackData.TrackPosition; }
	}
	#endregion

	#region Public methods
	public void Initialize( bool notify )
	{
		notifyChanges = notify;
		lap = 0;
		finishLineCounter = 0;
		position = 0;
		raceTime = lapStartTime = lastLapTime = 0.0f;
		raceRunning = false;
		raceEnded = false;
	}

	public void NextLap( int laps )
	{
		// A finished car keeps its laps and time, and sends nothing more.
		if( raceEnded )
			return;

		++lap;
		if( lap > 1 )
			lastLapTime = raceTime - lapStartTime;
		lapStartTime = raceTime;

		if( lap > laps )
		{
			raceEnded = true;
			raceRunning = false;
		}

		if( notifyChanges )
			RacingGame.Instance.SendMessage( "OnRaceLapChanged", this, SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// Places the car among all race cars: finished cars first by time, then by distance covered.
	/// </summary>
	public void UpdatePosition()
	{
		int place = 1;
		bool before = true;
		foreach( VehicleRaceData other in RacingGame.Instance.VehicleRaceDatas )
		{
			if( other == this )
			{
				before = false;
				continue;
			}
			bool ahead;
			if( other.raceEnded != raceEnded )
				ahead = other.raceEnded;
			else if( raceEnded )
				ahead = other.raceTime < raceTime || ( other.raceTime == raceTime && before );
			else
				ahead = other.RaceTrackPosition > RaceTrackPosition || ( other.RaceTrackPosition == RaceTrackPosition && before );
			if( ahead )
				++place;
		}

		if( place != position )
		{
			position = place;
			if( notifyChanges )
				RacingGame.Instance.SendMessage( "OnRacePosChanged", this, SendMessageOptions.DontRequireReceiver );
		}
	}
	#endregion

	#region Messages
	void Freeze( bool resetVelocities )
	{
		raceRunning = false;
		// While frozen the AI drives every car, the player's too.
		GetComponent<VehicleAI>().enabled = true;
	}

	void Unfreeze()
	{
		// The player takes the wheel.
		if( notifyChanges )
			GetComponent<VehicleAI>().enabled = false;
	}

	void OnStartRace()
	{
		if( !raceEnded )
			raceRunning = true;
	}

	/// <summary>
	/// The player has finished: this car ends too, its time estimated from its average speed over
	/// the distance it has left.
	/// </summary>
	void ForceRaceEnd( VehicleRaceData playerData )
	{
		if( raceEnded )
			return;

		float distance = RacingGame.Instance.Track.Length * RacingGame.Instance.laps;
		float covered = RaceTrackPosition;
		float averageSpeed = ( covered > 0.0f && raceTime > 0.0f ) ? covered / raceTime : distance / playerData.RaceTime;
		raceTime += Mathf.Max( 0.0f, distance - covered ) / averageSpeed;
		raceEnded = true;
		raceRunning = false;
	}

	void OnCheckLine( ChecklinesManager.Message msg )
	{
		RacingGame.Instance.CheckFinishLine( this, msg, ref finishLineCounter );
	}
	#endregion

	#region Unity callbacks
	void Awake()
	{
		trackData = GetComponent<VehicleTrackData>();
	}

	void OnEnable()
	{
		RacingGame.Instance.AddRaceVehicle( this );
	}

	void OnDisable()
	{
		if( Singleton<Game>.IsValid )
			RacingGame.Instance.RemoveRaceVehicle( this );
	}

	void FixedUpdate()
	{
		if( raceRunning )
			raceTime += Time.fixedDeltaTime;
	}

	void Update()
	{
		UpdatePosition();
	}
	#endregion
}
