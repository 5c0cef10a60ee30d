using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The race level as a player meets it: RACE OF THE WEEK leads straight to its qualifying, and
/// skipping that, over the starting grid, to the race. The car is driven with the arrow keys.
/// </summary>
public class RaceJobs
{
	#region Helpers

	static GameObject Car { get { return RacingGame.Instance.PlayerVehicle; } }
	static ElbetiaVehicle Systems { get { return Car.GetComponent<ElbetiaVehicle>(); } }
	static VehiclePhysics Physics { get { return Car.GetComponent<VehiclePhysics>(); } }
	static VehicleRaceData Data { get { return Car.GetComponent<VehicleRaceData>(); } }
	static VehicleTrackData OnTrack { get { return Car.GetComponent<VehicleTrackData>(); } }
	static string Page { get { return ElbetiaOffgame.Instance.UI.State.GetType().Name; } }

	/// <summary>Everything the screen showed while the last Drive ran.</summary>
	static readonly HashSet<string> seen = new HashSet<string>();

	/// <summary>Clicks the first-drawn button with this text or style (popups draw before the bar).</summary>
	static void Tap(string text)
	{
		Host.Drawn b = Host.Screen.Find(d => d.Kind == "button" && (d.Text == text || d.Style == text));
		Assert.True(b != null, "no button " + text + " in:\n" + Host.ScreenText());
		Host.Click(b.Rect.x + b.Rect.width / 2, b.Rect.y + b.Rect.height / 2);
		Host.Run(0.1f);
	}

	static void Until(Func<bool> done, float seconds, string what)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++)
			Host.Frame();
		Assert.True(done(), what + " in:\n" + Host.ScreenText());
	}

	static Host.Drawn At(float x, float y)
	{
		return Host.Screen.Find(d => d.Rect.x == x && d.Rect.y == y);
	}

	static float Heading(Vector3 v) { return Mathf.Atan2(-v.x, v.y) * Mathf.Rad2Deg; }

	/// <summary>
	/// Drives as a player watching the road: each frame the arrow toward the lane's centre (or, with
	/// pit, toward the pit lane on the right until in it), throttle up to top m/s, off it or braking
	/// when the car runs wide.
	/// </summary>
	static void Drive(float seconds, Func<bool> until = null, bool pit = false, float top = 93f)
	{
		seen.Clear();
		for (int i = 0; i < seconds * 60 && (until == null || !until()); i++)
		{
			VehicleTrackData t = OnTrack;
			float v = Physics.Speed;
			float off = t.Trasversal - (pit && !t.Token.name.Contains("pit") ? 1.5f : 0f);
			float turn = Mathf.DeltaAngle(Heading(Physics.ForwardVector), Heading(t.TokenTangent) + Mathf.Clamp(10f * off, -4f, 4f));
			Host.Release(KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow);
			if (Mathf.Abs(turn) > 1f)
				Host.Hold(turn < 0 ? KeyCode.RightArrow : KeyCode.LeftArrow);
			if ((Mathf.Abs(off) < 0.15f || v < 40f) && v < top)
				Host.Hold(KeyCode.UpArrow);
			else if (Mathf.Abs(off) > 0.4f && v > 50f)
				Host.Hold(KeyCode.DownArrow);
			Host.Frame();
			foreach (Host.Drawn d in Host.Screen)
				if (d.Text != null)
					seen.Add(d.Text);
		}
		Host.Release(KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow);
	}

	/// <summary>A new player: RACE OF THE WEEK, the first driver, and the level's qualifying.</summary>
	static void ToQualifying()
	{
		Play.Start();
		Tap("RaceWeek");
		Tap("Continue");
		Until(() => Play.Shows("GET READY TO QUALIFY"), 5f, "qualifying");
	}

	/// <summary>Qualifying skipped, the grid, the rolling start: returns as the player takes the wheel.</summary>
	static void ToRace()
	{
		ToQualifying();
		Tap("SKIP QUALIFICATION");
		Tap("YES");
		Tap("Continue");
		Until(() => !Car.GetComponent<VehicleAI>().enabled, 20f, "the player's car over the line");
	}

	static float Seconds(string time)
	{
		string[] p = time.Split(':');
		return int.Parse(p[0]) * 60 + int.Parse(p[1]) + int.Parse(p[2]) / 100f;
	}

	#endregion

	#region Qualifying and race

	[Fact]
	public void QualifyingLapTimeGoesOnTheStartingGrid()
	{
		ToQualifying();
		// The car rolls to the line on its own; there the clock starts and the player drives.
		Assert.True(Car.GetComponent<VehicleAI>().enabled);
		Until(() => !Car.GetComponent<VehicleAI>().enabled, 10f, "the line");
		Host.Frame();
		Assert.Contains(Host.Screen, d => d.Text == "START");
		Drive(10f);
		Assert.Equal(StringUtils.MillisecondsToTime(Data.RaceTime, true), At(612, 41).Text);
		Assert.Null(At(689, 72));	// no lap count in qualifying

		Drive(60f, () => Page != "RacingState");
		float lap = Data.LastLapTime;
		Assert.InRange(lap, 30f, 40f);
		Assert.Equal("EndQualifications", Page);
		Host.Frame();
		Assert.True(Play.Shows("STARTING GRID"));
		// The player's time, first on the grid, the others' slower.
		Assert.Equal("1", Host.Screen.Find(d => d.Style == "LabelOrangeRight").Text);
		Assert.Equal(StringUtils.MillisecondsToTime(lap, true), Host.Screen.Find(d => d.Style == "LabelOrange" && d.Rect.x == 160).Text);
		Assert.True(Seconds(Host.Screen.FindLast(d => d.Style == "LabelWhite" && d.Rect.x == 160).Text) > lap);
	}

	[Fact]
	public void RaceRollsToTheLineLapsAndEndsWithEveryCarPlaced()
	{
		ToQualifying();
		Tap("SKIP QUALIFICATION");
		Tap("YES");
		Assert.True(Play.Shows("STARTING GRID"));
		Tap("Continue");
		Until(() => Play.Shows("GET READY TO RACE"), 5f, "the race");
		Host.Run(1f);
		// Rolling start: every car behind the line under the AI at 100 mph; the HUD at lap 1 of 6.
		foreach (GameObject car in RacingGame.Instance.Vehicles)
		{
			Assert.True(car.GetComponent<VehicleAI>().enabled);
			Assert.InRange(car.GetComponent<VehiclePhysics>().Speed * VehicleUtils.ToMph, 95f, 100.01f);
			Assert.True(car.GetComponent<VehicleRaceData>().RaceTrackPosition < 0f);
		}
		Assert.Equal("1", At(689, 72).Text);
		Assert.Equal("/6", At(712, 74).Text);
		Assert.Equal("/12", At(639, 74).Text);

		// START as the player's car crosses the line; from there the race clock runs.
		Until(() => !Car.GetComponent<VehicleAI>().enabled, 20f, "the player's car over the line");
		Host.Frame();
		Assert.Contains(Host.Screen, d => d.Text == "START");
		Assert.Equal(1, Data.Lap);

		bool finalLap = false;
		RacingGame.TrackSkill skills = TestGame.Instance.TrackSkills[TestGame.Instance.Difficulty - 1, ElbetiaOffgame.Instance.CurrentRace];
		for (int lap = 2; lap <= 7; lap++)
		{
			Drive(60f, () => Data.Lap == lap || Page != "RacingState");
			finalLap |= seen.Contains("FINAL LAP");
			// Each car's bounds in the level follow it; the AI keeps to this race's skill range.
			foreach (GameObject car in RacingGame.Instance.Vehicles)
			{
				Assert.True(car.GetComponent<LevelObject>().Bounds.Contains(car.transform.position));
				if (car != Car)
					Assert.InRange(car.GetComponent<VehicleAI>().Skill, skills.minSkill, skills.maxSkill);
			}
			Assert.Equal(lap, Data.Lap);
			if (lap == 7)
				break;
			// The HUD: lap, place among the places 1..12, race time and best lap so far.
			List<int> places = new List<int>();
			foreach (VehicleRaceData r in RacingGame.Instance.VehicleRaceDatas)
				places.Add(r.Position);
			places.Sort();
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, places);
			Assert.Equal(lap.ToString(), At(689, 72).Text);
			Assert.Equal(Data.Position.ToString(), At(616, 72).Text);
			Assert.Equal(StringUtils.MillisecondsToTime(Data.RaceTime, true), At(612, 41).Text);
			Assert.InRange(Seconds(At(666, 20).Text), 30f, Data.LastLapTime + 0.01f);
		}
		Assert.True(finalLap);

		// The player's finish ends the race for all: each car placed by its time.
		Assert.Equal("RewardPage", Page);
		ElbetiaVehicle[] order = TestGame.Instance.VehiclesManager.VehiclesByPosition;
		Assert.Equal(12, order.Length);
		for (int i = 0; i < order.Length; i++)
		{
			Assert.True(order[i].RaceData.RaceEnded);
			Assert.Equal(i + 1, order[i].RaceData.Position);
			if (i > 0)
				Assert.True(order[i].RaceData.RaceTime >= order[i - 1].RaceData.RaceTime);
			if (order[i] != Systems)
				Assert.True(order[i].RaceData.Lap >= 6, "AI cars lap");
		}
		Host.Run(3f);
		Assert.True(Play.Shows("RACE RANK"));
		Host.Drawn me = Host.Screen.Find(d => d.Style == "LabelOrangeRight");
		Assert.Equal(Data.Position.ToString(), me.Text);
	}

	#endregion

	#region Car systems

	[Fact]
	public void FuelTyresAndDamageWearWarnAndSlowTheCar()
	{
		ToRace();
		// With nitro the car catches the field and runs into it: damage, on the HUD's bar.
		ElbetiaVehicle e = Systems;
		float gas = e.gas, tires = e.tires;
		Host.Hold(KeyCode.Z);
		Drive(4f);
		Host.Release(KeyCode.Z);
		Assert.True(e.damage > 0f);
		Assert.Equal(24 + Mathf.RoundToInt(-70 * (1 - e.damage)), Host.Screen.Find(d => d.Rect.y == 522 && d.Rect.width == 77).Rect.x);
		// Driving burns fuel and wears the tyres; the fuel bar shows the level.
		Assert.InRange(gas - e.gas, 3.9f / 370f, 4.1f / 370f);
		Assert.InRange(tires - e.tires, 3.9f / 370f, 4.1f / 370f);
		Assert.Equal(Mathf.RoundToInt(-142 * (1 - e.gas)), Host.Screen.Find(d => d.Rect.y == 577 && d.Rect.width == 142).Rect.x);

		// Low fuel, worn tyres and a wrecked car: warnings, less grip, held to 145 km/h.
		e.gas = 0.36f;
		e.tires = 0.2f;
		e.damage = 1f;
		Drive(3f);
		Assert.Contains("LOW FUEL: MAKE A PIT STOP", seen);
		Assert.Contains("WORN TIRES: MAKE A PIT STOP", seen);
		Assert.Contains("WORN\nTIRES", seen);
		Assert.Contains("CAR DAMAGED: MAKE A PIT STOP", seen);
		Assert.Equal(0.5f + e.tires, Physics.Grip, 3);
		Assert.True(Physics.Damaged);
		Assert.True(Physics.Speed <= 145f / VehicleUtils.ToKmh + 0.01f);

		// Out of fuel: held to 90 km/h.
		e.gas = 0.002f;
		Drive(3f);
		Assert.Equal(0f, e.gas);
		Assert.Contains("FUEL EXHAUSTED\nmake a pit stop", seen);
		Assert.True(Physics.Speed <= 90f / VehicleUtils.ToKmh + 0.01f);
	}

	[Fact]
	public void SlipstreamHeatsTheEngineAndNitroBoostsIt()
	{
		ToRace();
		ElbetiaVehicle e = Systems;
		// Behind the field the car runs in a slipstream, which adds engine power.
		Drive(0.5f);
		Assert.True(e.slipstream);
		Assert.True(e.slipstreamPower > 0f);
		Assert.Equal(e.slipstreamPower, Physics.EngineNitroPower);

		// A hot engine in the slipstream at full throttle overheats after 3 s over 0.75, and loses power.
		e.temperature = 0.74f;
		Drive(4f);
		Assert.True(e.engineOverheated);
		Assert.Contains("OVERHEAT\n refresh engine", seen);
		Assert.Equal(-0.7f, Physics.EngineNitroPower);
		Assert.InRange(Host.Screen.Find(d => d.Rect.x == 77 && d.Rect.width == 18).Rect.height, 16 + 65 * e.temperature, 18 + 65 * e.temperature);
		// Off the throttle it cools, and under 0.5 the engine is back.
		Drive(5.5f, null, false, 0f);
		Assert.False(e.engineOverheated);
		Assert.InRange(e.temperature, 0.4f, 0.5f);
		Assert.False(Play.Shows("OVERHEAT\n refresh engine"));

		// Nitro (Z) burns its tank in 15 s for extra power; the HUD bar shows what is left.
		Host.Hold(KeyCode.Z);
		Drive(1.5f);
		Assert.InRange(e.nitro, 0.89f, 0.91f);
		Assert.Equal(e.slipstreamPower + e.nitroValue, Physics.EngineNitroPower, 4);
		Assert.Equal(Mathf.RoundToInt(-153 * (1 - e.nitro)), Host.Screen.Find(d => d.Rect.y == 545 && d.Rect.width == 171).Rect.x);
		e.nitro = 0.02f;
		Drive(1f);
		Host.Release(KeyCode.Z);
		Assert.Equal(0f, e.nitro);
		Assert.Contains("NITRO TANK EXHAUSTED", seen);
		Assert.Equal(e.slipstreamPower, Physics.EngineNitroPower);
	}

	[Fact]
	public void PitLaneLimitsSpeedAndServicesTheCarInOrder()
	{
		ToRace();
		ElbetiaVehicle e = Systems;
		e.gas = e.tires = e.nitro = e.damage = 0.5f;
		Drive(50f, () => Data.Lap == 1 && OnTrack.TrackPosition > 2900f);

		// Into the pit lane at the end of the lap: held to 77 km/h; the lap counts on the pit's line.
		List<string> popups = new List<string>();
		float fastest = 0f;
		Drive(30f, () =>
		{
			Host.Drawn p = Host.Screen.Find(d => d.Style == "PopupLabel" && d.Rect.y == 228);
			if (p != null && !popups.Contains(p.Text))
				popups.Add(p.Text);
			if (OnTrack.Token.name.Contains("pit120"))
				fastest = Mathf.Max(fastest, Physics.Speed);
			return OnTrack.TrackBranch.Mask != 2 && popups.Count > 0;
		}, true);
		Assert.InRange(fastest * VehicleUtils.ToKmh, 70f, 77.01f);
		Assert.Equal(2, Data.Lap);
		Assert.Equal(new[] { "Gas level restored", "Car damage repaired", "New tires installed", "Nitro tank filled up" }, popups);
		Assert.InRange(e.gas, 0.95f, 1f);
		Assert.Equal(0f, e.damage);
		Assert.InRange(e.tires, 0.95f, 1f);
		Assert.Equal(1f, e.nitro);
		// Out of the lane, no limit.
		Drive(1f);
		Assert.Equal(-1f, Physics.LimitSpeed);
	}

	[Fact]
	public void SpeedTrapsTimeTheFieldAndWrongWayWarns()
	{
		ToRace();
		// The first trap, just past the line: the leader's row, then the places around the
		// player's, the player's in orange at zero, the cars that passed before him ahead by "-".
		Drive(5f, () => Host.Screen.Exists(d => d.Rect.x == 725 && d.Text == "00:00:00"));
		Assert.Equal("1", At(584, 97).Text);
		Host.Drawn me = Host.Screen.Find(d => d.Style == "LabelOrange" && d.Rect.x == 584);
		Assert.Equal(Data.Position.ToString(), me.Text);
		Assert.Equal(ElbetiaOffgame.Instance.PlayerPilot.name, At(615, me.Rect.y).Text);
		List<Host.Drawn> gaps = Host.Screen.FindAll(d => d.Rect.x == 718);
		Assert.Equal(5, gaps.Count);
		foreach (Host.Drawn gap in gaps)
			Assert.StartsWith(gap.Rect.y < me.Rect.y ? "-" : "+", gap.Text);

		// Turned round, the car faces the wrong way, and the HUD says so until it turns back.
		Host.Hold(KeyCode.DownArrow);
		Until(() => Physics.Speed < 10f, 5f, "stopping");
		Host.Release(KeyCode.DownArrow);
		Host.Hold(KeyCode.UpArrow, KeyCode.LeftArrow);
		Until(() => Vector3.Dot(OnTrack.TokenTangent, Physics.ForwardVector) < -0.5f, 10f, "turning round");
		Host.Frame();
		Assert.True(Play.Shows("WRONG WAY"));
		Until(() => Vector3.Dot(OnTrack.TokenTangent, Physics.ForwardVector) > 0.5f, 10f, "turning back");
		Host.Frame();
		Assert.False(Play.Shows("WRONG WAY"));
		Host.Release(KeyCode.UpArrow, KeyCode.LeftArrow);
	}

	#endregion

	#region Controls and cameras

	[Fact]
	public void PauseHelpSoundAndExitFromTheRace()
	{
		ToQualifying();
		Vector3 at = Car.transform.position;
		Func<bool> moving = () => { Vector3 p = Car.transform.position; Host.Run(0.5f); return Car.transform.position != p; };
		// P, Escape and the PAUSE button pause: the popup, the car stands still; P or PLAY go on.
		// Its sounds are written to standard error as they play.
		System.IO.TextWriter log = Console.Error;
		System.IO.StringWriter sounds = new System.IO.StringWriter();
		Console.SetError(sounds);
		Host.Press(KeyCode.P);
		Assert.True(Play.Shows("GAME PAUSED"));
		Assert.False(moving());
		Host.Press(KeyCode.P);
		Console.SetError(log);
		Assert.False(Play.Shows("GAME PAUSED"));
		Assert.True(moving());
		// What was off before stays off: the motion blur this machine cannot run.
		Assert.False(GameCamera.Instance.GetComponent<FSMotionBlur>().enabled);
		// The resume plays again only what loops (engines, music), no one-shot sound.
		foreach (string line in sounds.ToString().Split('\n'))
			if (line.StartsWith("sound:"))
				Assert.True(line.EndsWith("engine") || line.EndsWith("music"), line);
		Host.Press(KeyCode.Escape);
		Assert.True(Play.Shows("GAME PAUSED"));
		Tap("PLAY");
		Assert.True(moving());
		Tap("PAUSE");
		Assert.True(Play.Shows("GAME PAUSED"));
		Assert.False(moving());
		Tap("PLAY");
		Assert.True(moving());

		// HELP: the keys explained, the game paused until PLAY.
		Tap("HELP");
		Assert.Contains("Use Z key for Nitro", Play.Find("Drive with arrow keys").Text);
		Assert.False(moving());
		Tap("PLAY");
		Assert.True(moving());

		// SOUND ON/OFF switches the sounds and the cars' engines.
		Tap("SOUND ON");
		Assert.False(SoundsManager.Instance.SoundsActive);
		Assert.False(Car.GetComponent<VehicleSounds>().enabled);
		Tap("SOUND OFF");
		Assert.True(SoundsManager.Instance.SoundsActive);
		Assert.True(Car.GetComponent<VehicleSounds>().enabled);

		// EXIT asks; NO goes on racing, YES leaves for the start page with time running.
		Tap("EXIT");
		Assert.True(Play.Shows("QUIT THE RACE?"));
		Assert.False(moving());
		Tap("NO");
		Assert.True(moving());
		Tap("EXIT");
		Tap("YES");
		Host.Run(1f);
		Assert.Equal("StartPage", Page);
		Assert.NotNull(Host.Screen.Find(d => d.Style == "RaceWeek"));
		Assert.False(ElbetiaOffgame.Instance.RaceOfTheWeek);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void CameraStatesFollowThePlayersCar()
	{
		ToQualifying();
		Until(() => !Car.GetComponent<VehicleAI>().enabled, 10f, "the line");
		FiniteStateMachine camera = GameCamera.Instance.FSM;
		// C switches between the chase camera and the one on the car.
		Assert.Same(CameraStates.FollowClassic2State, camera.State);
		Host.Press(KeyCode.C);
		Assert.Same(CameraStates.OnState, camera.State);
		Host.Press(KeyCode.C);
		Assert.Same(CameraStates.FollowClassic2State, camera.State);
		// The level's opening state hands over to the chase camera once racing.
		camera.State = CameraStates.GameStartState;
		Host.Frame();
		Assert.Same(CameraStates.FollowClassic2State, camera.State);

		// Each state keeps its place by the car as it drives on, looking at it.
		Transform eye = GameCamera.Instance.transform, car = Car.transform;
		foreach (FiniteStateMachine.StateBase state in new FiniteStateMachine.StateBase[] {
			CameraStates.FollowState, CameraStates.FollowNearState, CameraStates.FollowClassicState,
			CameraStates.FollowClassic2State, CameraStates.FollowSimpleState, CameraStates.LateralState,
			CameraStates.TopState, CameraStates.OnState, CameraStates.GarageCamState, CameraStates.StartCamState })
		{
			camera.State = state;
			Drive(0.2f);
			Vector3 place = car.InverseTransformPoint(eye.position), from = car.position;
			Drive(0.5f);
			string name = state.GetType().Name;
			Assert.True((car.position - from).magnitude > 20f, name);
			Assert.True((car.InverseTransformPoint(eye.position) - place).magnitude < 1f, name + " stays by the car");
			Vector3 toCar = car.position - eye.position;
			Assert.True((toCar - eye.forward * Mathf.Max(0f, Vector3.Dot(toCar, eye.forward))).magnitude < 3f, name + " looks at the car");
		}

		// X on the chase camera: the rear view, from in front of the car looking back.
		camera.State = CameraStates.FollowClassic2State;
		Host.Hold(KeyCode.X);
		Drive(0.2f);
		Host.Release(KeyCode.X);
		Assert.True(car.InverseTransformPoint(eye.position).y > 0f);
		Assert.True(Vector3.Dot(eye.forward, Physics.ForwardVector) < 0f);
	}

	#endregion
}
