using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds one car's race resources (gas, nitro, tires, damage, engine temperature) and its
/// speed-trap times. It has no Update of its own: ElbetiaVehiclesMng.Update calls its per-frame
/// methods in a fixed order.
/// </summary>
public class ElbetiaVehicle : MonoBehaviour {
	/// <summary>
	/// One timing point for one lap. lap is 1-based and index selects one of the positions set in
	/// Start. time stays -1 and valid stays false until CheckSpeedTraps sees the car pass trackPos.
	/// </summary>
	public class SpeedTrapSample {
		public bool valid;
		public int  lap;
		public int  index;
		public float trackPos;
		public float time;
		
		public SpeedTrapSample(int _lap, int _index, float _trackPos) {
			valid = false;
			lap = _lap;
			index = _index;
			trackPos = _trackPos;
			time = -1.0f;
		}
	};

	protected LevelObject		levelObject;
	protected VehiclePhysics	physics;
	
	/// <summary>
	/// -1 means there is no earlier pit-lane sample yet. CheckPitlane compares this with the
	/// current position to detect a service point being crossed between two frames.
	/// </summary>
	protected float previousPitPos = -1.0f;
	
	protected VehicleTrackData	trackData;
	protected VehicleRaceData	raceData;
	
	/// <summary>
	/// Start builds this as [laps][3]. currentSpeedTrapLap and currentSpeedTrapIndex point at the
	/// next unrecorded sample, which is filled strictly in lap and index order.
	/// </summary>
	protected SpeedTrapSample[][] speedTrapSamples = null;
	protected int currentSpeedTrapLap = 0;
	protected int currentSpeedTrapIndex = 0;
	
	/// <summary>
	/// Next pit service to perform: 0 gas, 1 damage, 2 tires, 3 nitro. It returns to 0 whenever the
	/// car leaves the pit lane, so every visit services the car again.
	/// </summary>
	protected int currentPitIndex = 0;
	
	public VehiclePhysics Physics {
		get {
			return physics;
		}
		
		set {
			physics = value;
		}
	}

	public VehicleRaceData RaceData {
		get {
			return raceData;
		}
	}
	
	public int pilotId = 0;
	
	
	/// <summary>
	/// gas, nitro and tires run from 1 (full) down to 0. damage runs from 0 up to 1.
	/// </summary>
	public float gas = 1.0f, nitro = 1.0f, tires = 1.0f, damage = 0.0f;
	
	public float prevGas = 1.0f;

	public float gripBase = 0.0f;
	
	/// <summary>
	/// Seconds needed to use up a full resource. Gas and tires only drain while moving faster than
	/// 1, so 370 means a full tank lasts 370 seconds of driving. nitroDuration counts seconds of
	/// holding the nitro key.
	/// </summary>
	public float tiresDuration = 3.7f * 100.0f, gasDuration = 3.7f * 100.0f, nitroDuration = 15.0f;
	
	public float tempDuration = 3.0f;
	public float temperature = 0.0f;
	public bool  prevSlipstream = false;
	public bool  slipstream = false;
	public float lastSlipstreamDist = 0.0f;
	public bool  engineOverheated = false;
	public float engineOverheatedTime = 0.0f;
	
	public float nitroValue = 0.5f;
	public float nitroPower = 0.0f;
	
	public float slipstreamValue = 1.0f;
	public float slipstreamPower = 0.0f;

	
	/// <summary>
	/// Restores the defaults. Then, only for the car whose pilotId matches the local PlayerId, it
	/// applies each equipped power-up on top of them.
	/// </summary>
	public void ResetData() {
		damage = 0.0f;
		gas = 1.0f;
		nitro = 1.0f;
		tires = 1.0f;
		prevGas = 1.0f;
		gripBase = 0.0f;
		tiresDuration = 3.7f * 100.0f;
		gasDuration = 3.7f * 100.0f;
		nitroDuration = 15.0f;
		tempDuration = 3.5f;
		temperature = 0.0f;
		prevSlipstream = false;		
		slipstream = false;
		lastSlipstreamDist = 0.0f;
		engineOverheated = false;
		engineOverheatedTime = 0.0f;
		
		nitroValue = 0.5f;
		nitroPower = 0.0f;
		
		slipstreamValue = 1.0f;
		slipstreamPower = 0.0f;
		
		if (ElbetiaOffgame.Instance == null)
		    return;
		
		if (ElbetiaOffgame.Instance.PlayerId == pilotId) {
			if (null == physics)
				physics = gameObject.GetComponent<VehiclePhysics>();
			
			// Cleared first because the three engine power-ups add onto this value; without the
			// reset, repeated calls would keep stacking it.
			physics.EngineExtraPower = 0.0f;
		
		
			for (int i = 0; i < ElbetiaOffgame.NumPowerUps; i++) {
				ElbetiaOffgame.PowerUp p = ElbetiaOffgame.Instance.GetPowerUp(i);
				Debug.Log("powerUp: " + i + " eq: " + p.equipped);
				if (false == p.equipped)
					continue;
			
				switch (i) {
				case ElbetiaOffgame.PowerUp.NITRO_DURATION:	
					// The expression evaluates to 18 seconds of nitro instead of 15.
					nitroDuration = p.equipped? 15.0f + 18.0f - 15.0f : 15.0f;
					break;
				case ElbetiaOffgame.PowerUp.NITRO_POWER:
					nitroValue = p.equipped? 0.58f : 0.5f;
					break;
				case ElbetiaOffgame.PowerUp.GRIP:
					gripBase = p.equipped? 0.2f : 0.0f;
					break;
				case ElbetiaOffgame.PowerUp.ENGINE_POWER_1:
					physics.EngineExtraPower += p.equipped? 0.04f : 0.0f;
					break;
				case ElbetiaOffgame.PowerUp.TIRES_DURATION:
					tiresDuration = p.equipped? 500f : 370f;
					break;
				case ElbetiaOffgame.PowerUp.ENGINE_POWER_2:
					physics.EngineExtraPower += p.equipped? 0.05f : 0.0f;
					break;
				case ElbetiaOffgame.PowerUp.TANK_TEMPERATURE_1:
					// Each tank upgrade adds one second, so with both equipped tempDuration
					// becomes 3.5 + 2 = 5.5, and heat builds more slowly in UpdateSlipstream.
					tempDuration += p.equipped? 1.0f : 0.0f;
					break;
				case ElbetiaOffgame.PowerUp.TANK_TEMPERATURE_2:
					tempDuration += p.equipped? 1.0f : 0.0f;
					break;
				case ElbetiaOffgame.PowerUp.SLIPSTREAM:
					slipstreamValue = p.equipped? 1.2f : 1f;
					break;
				case ElbetiaOffgame.PowerUp.ENGINE_POWER_3:
					physics.EngineExtraPower += p.equipped? 0.06f : 0.0f;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// lap is 1-based here. A lap of 0, or a lap above RacingGame.laps, indexes outside the array.
	/// </summary>
	public bool IsSpeedTrapTimeValid(int lap, int index) {
		if (speedTrapSamples[lap-1][index].valid)
			return true;
		else
			return false;
	}
	

	public float GetSpeedTrapTime(int lap, int index) {
		return speedTrapSamples[lap-1][index].time;
	}
	
	/// <summary>
	/// Outside qualifications, caps speed at 77 in the pit lane. Services happen in a fixed order
	/// at branch distances 145, 190, 230 and 270. Each service fires only when pitPos moves from
	/// below its mark to at or above it between consecutive calls, and only after the earlier
	/// services are done.
	/// </summary>
	public void CheckPitlane() {
		float speed = physics.Velocity.magnitude;
		
		DebugUtils.AddWatch(new Rect(0, 80, 600, 100), "speedMph: {0} speedKmh: {1}", speed * VehicleUtils.ToMph, speed * VehicleUtils.ToKmh);
		ElbetiaUI ui = (ElbetiaUI)RacingGame.Instance.UI;
		
		if (ui.Qualifications)
			return;
		
		bool inPitLane = false;
		
		TrackBranch branch = null;
		if (trackData != null) {
			branch = trackData.TrackBranch;
			if ((branch != null) &&
			    (trackData.Token != null) &&
			    (branch.Mask == (int)(Track.BranchFlags.BoxFinish))) {
				inPitLane = true;
			}
		}
		
		if (inPitLane) {
			physics.LimitSpeed = 77.0f;
			
			// Distance travelled along the pit branch, measured from the branch start.
			float pitPos = trackData.TrackBranch.GetTrackPosition(trackData.Token, trackData.Longitudinal) - branch.StartLength;
			DebugUtils.AddWatch(new Rect(0, 120, 600, 100), "pitPos: {0}", pitPos);
			float raceDistance = RacingGame.Instance.Track.Length * RacingGame.Instance.laps;
			float remainingDistance = raceDistance - raceData.RaceTrackPosition;
			// Popups and sounds need more than half a lap left. Example: track 1000 and 3 laps
			// give a race of 3000; at race position 2600, 400 remains, which is under 500, so the
			// service is silent but still applied.
			bool soundFlag = remainingDistance > RacingGame.Instance.Track.Length * 0.5f;
			
			// On the first frame in the pit lane this only records the position, so a car entering
			// past a mark does not trigger it.
			if (previousPitPos != -1.0f) {
				switch (currentPitIndex) {
				case 0:
					if (previousPitPos < 145.0f && pitPos >= 145.0f) {
						if (raceData.NotifyChanges) {
							if (soundFlag) {
								ui.ShowPitPopup("Gas level restored");
								Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndBox);
							}
						}
						gas = 1.0f;
						currentPitIndex++;
					}				
					break;
				case 1:
					if (previousPitPos < 190.0f && pitPos >= 190.0f) {
						if (raceData.NotifyChanges) {
							if (soundFlag) {
								ui.ShowPitPopup("Car damage repaired");
								Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndBox);
							}
						}
						damage = 0.0f;
						currentPitIndex++;
					}
					break;
				case 2:
					if (previousPitPos < 230.0f && pitPos >= 230.0f) {
						if (raceData.NotifyChanges) {
							if (soundFlag) {
								ui.ShowPitPopup("New tires installed");
								Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndBox);
							}
						}
						tires = 1.0f;
						currentPitIndex++;
					}					
					break;
				case 3:
					if (previousPitPos < 270.0f && pitPos >= 270.0f) {
						if (raceData.NotifyChanges) {
							if (soundFlag) {
								ui.ShowPitPopup("Nitro tank filled up");
								Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndBox);
							}
						}
						nitro = 1.0f;
						currentPitIndex++;
					}	
					break;
				}
			}
			
			previousPitPos = pitPos;
		} else {
			// Floor means level 8 is reached only at damage 1.0. UpdateSlipstream rounds instead,
			// so damage 0.95 gives 7 here but 8 there.
			int damageLevel = Mathf.FloorToInt (damage * 8);
			// Outside the pit lane, an empty tank caps speed at 90; otherwise full damage caps it
			// at 145. -1 means no cap. Caps apply only to NotifyChanges cars, and any active cap
			// also blocks nitro in UpdateNitro.
			physics.LimitSpeed = ((gas <= 0.0f)&&(raceData.NotifyChanges))? 90.0f : -1.0f;
			if (physics.LimitSpeed == -1.0f) // no gas - no damage check
				physics.LimitSpeed = (damageLevel >= 8 && raceData.NotifyChanges)? 145.0f : -1.0f;
		
			currentPitIndex = 0;
			previousPitPos = -1.0f;
		}
	}

	/// <summary>
	/// Only NotifyChanges cars use nitro. Holding Z after lap 0 with no speed cap drains a full
	/// tank in nitroDuration seconds, e.g. 15. Power drops to 0 once the tank is empty.
	/// </summary>
	public void UpdateNitro(float dt) {
		if (raceData.NotifyChanges) {
			if ((Input.GetKey(KeyCode.Z))&&
			    ((raceData.Lap > 0)&&(physics.LimitSpeed == -1.0f))) {
				nitro = Mathf.Max(0.0f, nitro - dt * 1.0f/nitroDuration);			
				if (nitro > 0.0f)
					nitroPower = nitroValue;
				else
					nitroPower = 0.0f;
			} else
				nitroPower = 0.0f;
		}
	}

	/// <summary>
	/// Tires wear only while moving faster than 1. Because grip uses min(tires, 0.5), it stays
	/// constant until tires fall below half. Example with tires at 0.2 and no grip bonus: a
	/// NotifyChanges car gets 0.7, any other car gets 0.85.
	/// </summary>
	public void UpdateTires(float dt, float linVel) {
		if (linVel > 1.0f)
			tires = Mathf.Max(0.0f, tires - dt * 1.0f/tiresDuration);
		
		if (raceData.NotifyChanges)
			physics.Grip = 0.5f + Math.Min(tires, 0.5f) + gripBase;
		else
			physics.Grip = 0.75f + Math.Min(tires, 0.5f)*0.5f + gripBase;
	}

	
	/// <summary>
	/// Marks the cars that gain slipstream from this one; the flag is read later by each marked
	/// car's UpdateSlipstream. Returns early when this car's speed is under 0.1.
	/// </summary>
	public void CheckSlipstream() {
		Vector3 vehicleDir = physics.Velocity;
		float velocitySq = Vector3.Dot(vehicleDir, vehicleDir);
		
		if (velocitySq < 0.01f)
			return;
		
		vehicleDir /= Mathf.Sqrt(velocitySq);
		
		float maxSlipstreamDist = 80.0f;
		
		LevelObject[] objects = Singleton<LevelRoot>.Instance.Query("vehicles");
		
		float mTrasversal = trackData.Trasversal;
		float mTrackPosition = trackData.TrackPosition;
		
		foreach (LevelObject o in objects) {
			if (levelObject == o)
				continue;
			
			VehicleTrackData otherTrackData = o.GetComponent<VehicleTrackData>();
			
			Vector3 point = transform.worldToLocalMatrix.MultiplyPoint(o.transform.position);
			
			float trackGap = Mathf.Abs(otherTrackData.TrackPosition - mTrackPosition);
			
			// This marks the other car, not this one: a car gets slipstream when someone is ahead of
			// it within 80 track units and 0.2 lateral.
			if ((point.y < 0.0f)&&(Mathf.Abs(otherTrackData.Trasversal - mTrasversal) < 0.2f)&&(trackGap < maxSlipstreamDist)&&(!o.GetComponent<ElbetiaVehicle>().engineOverheated)) {
				o.GetComponent<ElbetiaVehicle>().slipstream = true;
				
				// Keeps the gap to the closest car ahead; Update resets this to 1000 each frame before
				// the checks run.
				if (trackGap < o.GetComponent<ElbetiaVehicle>().lastSlipstreamDist)
					o.GetComponent<ElbetiaVehicle>().lastSlipstreamDist = trackGap;
			}
		}
	}
		
	/// <summary>
	/// Sends messages only when slipstream switches on or off. delta is capped at 1/16 so a long
	/// frame cannot jump the temperature.
	/// </summary>
	public void UpdateSlipstream() {
		if ((prevSlipstream == false)&&(slipstream == true))
			SendMessageUpwards("SlipstreamActive", SendMessageOptions.DontRequireReceiver);
		if ((prevSlipstream == true)&&(slipstream == false))
			SendMessageUpwards("SlipstreamInactive", SendMessageOptions.DontRequireReceiver);
		
		float delta = Mathf.Min(Singleton<Game>.Instance.TimeSource.DeltaTime, 1f/16f);

		if (slipstream) {
			// Power shrinks as the gap grows. A gap of 30 gives 0.35, a gap of 80 gives 0.1, and
			// any gap of 20 or less hits the 0.4 cap.
			slipstreamPower = Mathf.Clamp((100.0f - lastSlipstreamDist)/200.0f, 0.05f, 0.4f);
			
			if (temperature >= 0.4f) {
				if (Input.GetAxis("Vertical") > 0.5f) {
					// Lerp(0, 1, x) is x clamped to 0..1. Heat rises by power*0.75/tempDuration
					// per second; power 0.35 with tempDuration 3.5 gives 0.075 per second.
					temperature = Mathf.Lerp(0.0f, 1.0f, temperature + (slipstreamPower * 0.75f) * delta * 1f/tempDuration);
				} else {
					// This Lerp reduces to temperature - delta/9, so the temperature cools 1/9 per
					// second and never drops below 0.4.
					temperature = Mathf.Lerp(1.0f, 0.0f, 1.0f - (temperature - delta * 1.0f/9.0f));
					if (temperature < 0.4f)
						temperature = 0.4f;
				}
			} else {
				// Below 0.4 the temperature always creeps up at 1/150 per second, whether or not
				// the car is in slipstream.
				temperature = Mathf.Max(0.0f, temperature + delta * 1f/150f);
			}
			
			// Scaled after the heat step, so the slipstream power-up adds thrust without making
			// the engine heat faster.
			slipstreamPower*=slipstreamValue;
		} else {
			slipstreamPower = 0.0f;
			
			if (temperature >= 0.4f) {
				temperature = Mathf.Lerp(1.0f, 0.0f, 1.0f - (temperature - delta * 1.0f/9.0f));
				if (temperature < 0.4f)
					temperature = 0.4f;
			} else {
				temperature = Mathf.Max(0.0f, temperature + delta * 1f/150f);
			}
		}
		
		if (raceData.NotifyChanges) {
			// The car overheats after more than 3 seconds spent above 0.75. It recovers only below
			// 0.5, and between the two the timer is held. An overheated car also stops receiving
			// slipstream in CheckSlipstream.
			if (temperature > 0.75f) {
				if (!engineOverheated) {
					engineOverheatedTime += delta;
					
					if (engineOverheatedTime > 3.0f) {
						engineOverheated = true;
						engineOverheatedTime = 0.0f;
					}
				}
			}
			else if (temperature < 0.5f) {
				engineOverheated = false;
				engineOverheatedTime = 0.0f;
			}
		
			if (engineOverheated) {
				physics.EngineNitroPower = -0.7f;
			} else {
				physics.EngineNitroPower = slipstreamPower + nitroPower;
			}
		} else {
			// Cars without NotifyChanges get slipstream thrust only, with no nitro and no
			// overheating.
			physics.EngineNitroPower = slipstreamPower;
		}
		
		if (raceData.NotifyChanges) {
			ElbetiaUI ui = (ElbetiaUI)RacingGame.Instance.UI;
			
			ui.SetTemperature(temperature);
			ui.SetTires(tires);
			ui.SetGas(gas);
			ui.SetNitro(nitro);
			ui.SetDamage(damage);
			
			int damageLevel = Mathf.RoundToInt (damage * 8);
		
			physics.Damaged = (damageLevel >= 8);
		}
	}
	
	/// <summary>
	/// Fetches its components on the first call; if any is missing it returns and tries again on
	/// the next call. It records at most one sample per call, and only for laps the car has already
	/// started, since the lap index must stay below FinishLineCounter.
	/// </summary>
	public void CheckSpeedTraps() {
		if (null == levelObject) {
			levelObject = gameObject.GetComponent<LevelObject>();
			if (null == physics)
				physics = gameObject.GetComponent<VehiclePhysics>();
			
			trackData = gameObject.GetComponent<VehicleTrackData>();
			raceData = gameObject.GetComponent<VehicleRaceData>();
			
			if ((null == levelObject)||(null == physics)||(null == trackData)||(null == raceData))
				return;
		}
		
		if (RacingState.Instance.qualifications)
			return;
		
		if ((raceData.FinishLineCounter < 0)||(raceData.FinishLineCounter > RacingGame.Instance.laps))
			return;
		
		float trackPos = trackData.TrackPosition;
		
		if ((speedTrapSamples != null) &&
		    ((speedTrapSamples.Length != currentSpeedTrapLap) &&
		    (currentSpeedTrapLap < raceData.FinishLineCounter))) {
			
			SpeedTrapSample spSample = speedTrapSamples[currentSpeedTrapLap][currentSpeedTrapIndex];
			
			if (trackPos > spSample.trackPos) {
				spSample.time = raceData.RaceTime;
				spSample.valid = true;
				
				if (raceData.NotifyChanges && raceData.FinishLineCounter > 0) {
					ElbetiaUI ui = (ElbetiaUI)RacingGame.Instance.UI;
					ui.ShowSpeedTrap(spSample.lap, spSample.index);
				}
				
				++currentSpeedTrapIndex;
				if (speedTrapSamples[currentSpeedTrapLap].Length == currentSpeedTrapIndex) {
					currentSpeedTrapIndex = 0;
					++currentSpeedTrapLap;
				}
			}
		}
    }
	
	/// <summary>
	/// Speed traps sit at 2%, 33% and 66% of the track length; on a 5000 track that is 100, 1650
	/// and 3300.
	/// </summary>
	private void Start() {
		float[] speedTrapPositions = { 0.02f,0.33f,0.66f };
		
		speedTrapSamples = new SpeedTrapSample[RacingGame.Instance.laps][];
		
		for (int j=0; j<RacingGame.Instance.laps; ++j) {
			speedTrapSamples[j] = new SpeedTrapSample[speedTrapPositions.Length];
			for (int i=0; i<speedTrapPositions.Length; ++i) {
				speedTrapSamples[j][i] = new SpeedTrapSample(j+1, i, speedTrapPositions[i] * RacingGame.Instance.Track.Length);
			}
		}
		
		if (Singleton<OffGame>.IsValid)
			ElbetiaOffgame.Instance.ApplyPilotTextures(gameObject, pilotId);
	}
	
	/// <summary>
	/// Registration is what makes the manager update this car, because the car has no Update of its
	/// own.
	/// </summary>
	private void OnEnable() {
		TestGame.Instance.VehiclesManager.AddVehicle(this);
	}
	
	private void OnDisable() {
		if (Singleton<Game>.IsValid) {
			TestGame.Instance.VehiclesManager.RemoveVehicle(this);
		}
	}
	
	private void OnCollisionEnter(Collision collision) {
		for (int i=0; i<collision.contacts.Length; ++i) {
			// check if hit from above
			if (Vector3.Dot(collision.contacts[i].normal, MathUtils.Vector3Up) > 0.75f)
				return;
		}
		
		// Measures the impact along the first contact normal. Each unit above 2.5 adds 0.002
		// damage, so a hit at 12.5 adds 0.02, and 50 such hits give full damage.
		float impactSpeed = Mathf.Abs(Vector3.Dot(collision.relativeVelocity, collision.contacts[0].normal));
		
		if (impactSpeed > 2.5f) {
			damage = Mathf.Clamp01(damage + (impactSpeed - 2.5f) * 0.002f);
		}
	}
};

/// <summary>
/// Keeps the registered cars, runs their per-frame updates in the required order and exposes them
/// sorted by race position.
/// </summary>
public class ElbetiaVehiclesMng {
	protected class VehiclesComparer : IComparer<ElbetiaVehicle> {
		public VehiclesComparer() {}
		
		/// <summary>
		/// Null counts as equal, so a null car never breaks the sort.
		/// </summary>
		public int Compare(ElbetiaVehicle a, ElbetiaVehicle b) {
			if ((null == a) || (null == b))
				return 0;
			
			return a.RaceData.Position.CompareTo(b.RaceData.Position);
		}
	};

	protected ElbetiaVehicle[] vehiclesByPos = null;
	protected List<ElbetiaVehicle> vehicles = new List<ElbetiaVehicle>();
	
	protected float nextRadioSoundTime = -1.0f;
	
	public ElbetiaVehicle[] VehiclesByPosition {
		get {
			return vehiclesByPos;
		}
	}
	
	/// <summary>
	/// Rebuilds the order by insertion through binary search, ascending by Position. Cars with the
	/// same position go wherever BinarySearch finds a match. It also runs the slipstream and
	/// pit-lane checks for each enabled car.
	/// </summary>
	protected void UpdateVehiclesByPos() {
		List<ElbetiaVehicle> l = new List<ElbetiaVehicle>();
		VehiclesComparer c = new VehiclesComparer();
		
		foreach (ElbetiaVehicle vehicle in vehicles) {
			if ((null == vehicle) || (vehicle.enabled == false))
				continue;
			
			int index = l.BinarySearch(vehicle, c);

			index = index < 0 ? ~index : index;
			
			l.Insert(index, vehicle);
			
			// Slipstream flags are set here, after Update cleared them, and before
			// UpdateSlipstream reads them in the second loop.
			vehicle.CheckSlipstream();
			vehicle.CheckPitlane();
		}
		
		vehiclesByPos = l.ToArray();
	}
	
	/// <summary>
	/// The first call only schedules. After that, each due time plays one of the first three radio
	/// sounds (the int Range excludes its top value) and picks the next time 10 to 40 seconds
	/// later.
	/// </summary>
	protected void UpdateRadioSounds() {
		float totalTime = RacingGame.Instance.TimeSource.TotalTime;
		if (nextRadioSoundTime == -1.0f || (totalTime >= nextRadioSoundTime)) {
			if (nextRadioSoundTime != -1.0f) {
				Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndRadioRandom[UnityEngine.Random.Range(0, 3)]);
			}

			nextRadioSoundTime = totalTime + UnityEngine.Random.Range(10.0f, 40.0f);
		}
		
	}
	
	public void AddVehicle(ElbetiaVehicle vehicle) {
		vehicles.Add(vehicle);
	}
	
	public void RemoveVehicle(ElbetiaVehicle vehicle) {
		vehicles.Remove(vehicle);
	}
	
	/// <summary>
	/// The order matters: first speed traps, the slipstream reset and resource drain; then sorting,
	/// slipstream marking and pit checks; and only then UpdateSlipstream, which uses the fresh
	/// flags and nitroPower.
	/// </summary>
	public void Update() {
		if (!Singleton<Game>.IsValid)
			return;
		
		float dt = RacingGame.Instance.TimeSource.DeltaTime;
		
		foreach (ElbetiaVehicle vehicle in vehicles) {
			if ((null == vehicle) || (vehicle.enabled == false))
				continue;
			
			vehicle.CheckSpeedTraps();	
			
			vehicle.prevSlipstream = vehicle.slipstream;
			vehicle.slipstream = false;
			// 1000 is above the 80 slipstream range, so any valid gap found in CheckSlipstream
			// replaces it.
			vehicle.lastSlipstreamDist = 1000f;
			 
			float linVel = vehicle.rigidbody.velocity.magnitude;
			
			//fuel
			if (linVel > 1.0f)
				vehicle.gas = Mathf.Max(0.0f, vehicle.gas - dt * 1.0f/vehicle.gasDuration);
			
			vehicle.UpdateTires(dt, linVel);
			vehicle.UpdateNitro(dt);
		}
		
		UpdateVehiclesByPos();
		
		foreach (ElbetiaVehicle vehicle in vehicles) {
			if ((null == vehicle) || (vehicle.enabled == false))
				continue;
			
			vehicle.UpdateSlipstream();
		}
		
		UpdateRadioSounds();
	}
	
	public void ResetVehiclesData() {
		foreach (ElbetiaVehicle vehicle in vehicles) {
			if ((null == vehicle) || (vehicle.enabled == false))
				continue;
			
			vehicle.ResetData();
		}
	}
	
	/// <summary>
	/// Sends the player's race data to every other car, then updates each position. Cars with
	/// NotifyChanges are switched to AI control, and the order is rebuilt. Unlike Update, these
	/// loops do not skip null or disabled cars.
	/// </summary>
	public void OnRaceEnded(ElbetiaVehicle player) {
		foreach (ElbetiaVehicle vehicle in vehicles) {
			if (vehicle == player)
				continue;
			vehicle.SendMessage("ForceRaceEnd", player.RaceData, SendMessageOptions.DontRequireReceiver);
		}
		
		foreach (ElbetiaVehicle vehicle in vehicles) {
			vehicle.RaceData.UpdatePosition();
			
			if (vehicle.RaceData.NotifyChanges) {
				vehicle.GetComponent<VehicleAI>().enabled = true;
			}
		}
		
		UpdateVehiclesByPos();
	}
};
