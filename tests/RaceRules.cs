using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Ways into a level for the rule tests, and cars held still where a test puts them.
/// </summary>
static class Level
{
	/// <summary>The level on its own, without the menu: TestGame starts a race at once.</summary>
	public static void Alone()
	{
		Play.Start();
		// the menu object keeps its sounds manager
		Object.DestroyImmediate(ElbetiaOffgame.Instance);
		Application.LoadLevel("level1_florida_city");
		Host.Run(0.05f);
		Hold();
	}

	/// <summary>A new player's first race with this pilot, at its briefing, every car on the track.</summary>
	public static ElbetiaOffgame Championship(int team, bool first)
	{
		Play.Start();
		ElbetiaOffgame.Instance.NewChampionship();
		ElbetiaOffgame.Instance.SelectPlayer(team, first);
		return Race();
	}

	/// <summary>The championship's next race, at its briefing, every car on the track.</summary>
	public static ElbetiaOffgame Race()
	{
		ElbetiaOffgame.Instance.StartLevel();
		Host.Run(0.1f);
		Hold();
		return ElbetiaOffgame.Instance;
	}

	/// <summary>Every car on the track and kinematic, so it stays where it is put.</summary>
	static void Hold()
	{
		foreach (GameObject car in RacingGame.Instance.Vehicles)
			RacingGame.Instance.EnableVehicle(car);
		RacingGame.Instance.LockVehicles();
		Host.Run(0.05f);
	}

	public static GameObject Car(int pilotId)
	{
		return RacingGame.Instance.Vehicles[pilotId];
	}

	/// <summary>Puts the car on the branch's centre line, branchPos metres into it.</summary>
	public static void Put(GameObject car, TrackBranch branch, float branchPos)
	{
		Vector3 position, tangent;
		branch.EvaluateAt(branchPos, 0.0f, out position, out tangent);
		car.rigidbody.position = position;
		Host.Run(0.05f);
	}

	/// <summary>Puts the car on the start straight, this far behind the start line.</summary>
	public static void Behind(GameObject car, float metres)
	{
		car.rigidbody.position = new Vector3(0.0f, -metres, 0.0f);
	}

	/// <summary>The level's token whose name starts so (tok_pit120 is on the pit lane's straight).</summary>
	public static Token Token(string name)
	{
		foreach (Token token in RacingGame.Instance.TokensManager.Tokens.Values)
			if (token.name.StartsWith(name))
				return token;
		return null;
	}
}

public class RaceRules
{
	static ChecklinesManager.Message Cross(string line, bool front)
	{
		return new ChecklinesManager.Message(ChecklinesManager.Checklines.Find(c => c.name == line), front);
	}

	[Fact]
	public void FinishLineCountsALapOnlyPastTheLapRecorded()
	{
		Level.Alone();
		VehicleRaceData car = Level.Car(3).GetComponent<VehicleRaceData>();
		int counter = 0;

		RacingGame.Instance.CheckFinishLine(car, Cross("chl_finish2", false), ref counter);
		Assert.Equal(0, counter);
		RacingGame.Instance.CheckFinishLine(car, Cross("chl_finish1", true), ref counter);
		Assert.Equal(1, car.Lap);
		RacingGame.Instance.CheckFinishLine(car, Cross("chl_finish1", false), ref counter);
		RacingGame.Instance.CheckFinishLine(car, Cross("chl_finish1", true), ref counter);
		Assert.Equal(1, counter);
		Assert.Equal(1, car.Lap);
		// the pit lane's line counts as the finish too
		RacingGame.Instance.CheckFinishLine(car, Cross("chl_finish2", true), ref counter);
		Assert.Equal(2, car.Lap);

		new GameObject("chl_other", typeof(CheckLine));
		RacingGame.Instance.CheckFinishLine(car, Cross("chl_other", true), ref counter);
		Assert.Equal(2, counter);
		Assert.Equal(2, car.Lap);
	}

	/// <summary>An AI car out of gas, nitro and tires, and wrecked.</summary>
	static ElbetiaVehicle SpentCar()
	{
		Level.Alone();
		GameObject car = Level.Car(3);
		car.rigidbody.velocity = Vector3.zero;
		ElbetiaVehicle vehicle = car.GetComponent<ElbetiaVehicle>();
		vehicle.gas = vehicle.tires = vehicle.nitro = 0.0f;
		vehicle.damage = 1.0f;
		return vehicle;
	}

	static string Served(ElbetiaVehicle car)
	{
		return (car.gas == 1.0f ? "gas " : "") + (car.damage == 0.0f ? "damage " : "") + (car.tires == 1.0f ? "tires " : "") + (car.nitro == 1.0f ? "nitro" : "");
	}

	[Fact]
	public void PitServesGasDamageTiresNitroInOrderAtTheirMarks()
	{
		ElbetiaVehicle car = SpentCar();
		TrackBranch pit = Level.Token("tok_pit120").TrackBranch;
		string[] served = { "", "gas ", "gas damage ", "gas damage tires ", "gas damage tires nitro" };
		float[] at = { 100.0f, 150.0f, 200.0f, 240.0f, 280.0f };
		for (int i = 0; i < at.Length; ++i)
		{
			Level.Put(car.gameObject, pit, at[i]);
			Assert.Equal(served[i], Served(car));
		}
	}

	[Fact]
	public void PitServesNothingAfterAMissedGasMarkAndRestartsFromGasAtTheNextStop()
	{
		ElbetiaVehicle car = SpentCar();
		TrackBranch pit = Level.Token("tok_pit120").TrackBranch;
		// entering past the gas mark: the first place in the lane only starts the count
		foreach (float at in new float[] { 150.0f, 200.0f, 240.0f, 280.0f })
			Level.Put(car.gameObject, pit, at);
		Assert.Equal("", Served(car));

		// each new stop, once the car has left the lane, starts again from gas
		for (int stop = 0; stop < 2; ++stop)
		{
			car.gas = 0.0f;
			Level.Put(car.gameObject, Level.Token("tok_straight200").TrackBranch, 100.0f);
			Level.Put(car.gameObject, pit, 100.0f);
			Level.Put(car.gameObject, pit, 150.0f);
			Assert.Equal("gas ", Served(car));
		}
	}

	[Fact]
	public void EngineOverheatsAfterThreeSecondsAboveThreeQuartersAndCoolsOnlyBelowHalf()
	{
		Level.Alone();
		ElbetiaVehicle player = RacingGame.Instance.PlayerVehicle.GetComponent<ElbetiaVehicle>();
		VehiclePhysics physics = player.GetComponent<VehiclePhysics>();
		float dt = Game.Instance.TimeSource.DeltaTime;
		Assert.True(dt > 0.0f);

		// the engine's temperature held at each value for so many seconds of updates
		Func<float, float, bool> hold = (temperature, seconds) =>
		{
			for (int i = 0; i < Mathf.RoundToInt(seconds / dt); ++i)
			{
				player.temperature = temperature;
				player.UpdateSlipstream();
			}
			return player.engineOverheated;
		};
		Assert.False(hold(0.8f, 2.0f));
		// between the thresholds the time above is neither counted nor cleared
		Assert.False(hold(0.6f, 5.0f));
		Assert.True(hold(0.8f, 1.1f));
		Assert.Equal(-0.7f, physics.EngineNitroPower);
		Assert.True(hold(0.6f, 5.0f));
		Assert.False(hold(0.45f, 0.1f));
		Assert.Equal(player.slipstreamPower + player.nitroPower, physics.EngineNitroPower);
	}

	[Fact]
	public void SpeedTrapsAreTakenInOrderAndEachLapOnlyAfterItsCrossing()
	{
		Level.Alone();
		GameObject car = Level.Car(3);
		ElbetiaVehicle vehicle = car.GetComponent<ElbetiaVehicle>();
		// the long branch from the first bend to the fork, 230 m past the start line; traps at 2%,
		// 33% and 66% of the lap
		TrackBranch lap = Level.Token("tok_bend").TrackBranch;
		float length = RacingGame.Instance.Track.Length;
		Func<string> taken = () =>
		{
			string s = "";
			for (int l = 1; l <= 2; ++l)
				for (int i = 0; i < 3; ++i)
					s += vehicle.IsSpeedTrapTimeValid(l, i) ? "x" : "-";
			return s;
		};
		Level.Put(car, lap, 0.5f * length - 230.0f);
		Assert.Equal("------", taken());
		car.SendMessage("OnCheckLine", Cross("chl_finish1", true));
		Host.Frame();
		Assert.Equal("x-----", taken());
		Host.Run(0.1f);
		Assert.Equal("xx----", taken());
		Level.Put(car, lap, 0.8f * length - 230.0f);
		Assert.Equal("xxx---", taken());
		car.SendMessage("OnCheckLine", Cross("chl_finish1", true));
		Host.Frame();
		Assert.Equal("xxxx--", taken());
	}

	/// <summary>
	/// A group around the player, 300 m behind the line, of AI cars 1, 2... this far behind the
	/// player, each of skill 0.5.
	/// </summary>
	static GroupAI Group(params float[] behind)
	{
		Level.Alone();
		GameObject player = RacingGame.Instance.PlayerVehicle;
		Level.Behind(player, 300.0f);
		for (int i = 0; i < behind.Length; ++i)
			Level.Behind(Level.Car(i + 1), 300.0f + behind[i]);
		Host.Run(0.05f);

		GroupAI group = new GroupAI(player);
		for (int i = 0; i < behind.Length; ++i)
		{
			Level.Car(i + 1).GetComponent<VehicleAI>().Skill = 0.5f;
			group.AddVehicle(Level.Car(i + 1));
		}
		return group;
	}

	[Fact]
	public void SparksFlyWhileTheCarScrapesAnotherAndStopAfterIt()
	{
		ElbetiaOffgame game = Level.Championship(0, true);
		GameObject car = Level.Car(game.PlayerId);
		ParticleEmitter sparks = Array.Find((ParticleEmitter[])Object.FindObjectsOfType(typeof(ParticleEmitter)), e => e.name.StartsWith("Sparkle"));
		Level.Behind(Level.Car(1), 0.0f);
		Level.Behind(car, 10.0f);
		car.rigidbody.isKinematic = false;
		car.rigidbody.velocity = new Vector3(0.0f, 5.0f, 0.0f);
		// the car runs through the one held ahead of it: sparks from the first touch for as long as they touch
		for (int i = 0; i < 120 && !sparks.emit; ++i)
			Host.Frame();
		Assert.True(sparks.emit);
		Host.Run(0.4f);
		Assert.True(sparks.emit);
		// and off 0.25 s after
		Host.Run(0.8f);
		Assert.False(sparks.emit);
	}

	static float Skill(int car)
	{
		return Level.Car(car).GetComponent<VehicleAI>().Skill;
	}

	[Fact]
	public void GroupSkillRisesBehindAndFallsAheadOfThePlayerBeyondTheThreshold()
	{
		GroupAI group = Group(5.0f, -5.0f, 0.5f, 200.0f, -200.0f);
		// a drift of 9 to 11 a tick, so each change is known within 10%
		group.Setup(0.4f, 0.7f, 1.0f, 10.0f, 0.001f, 0.3f);
		group.Update(1.0f);

		Assert.InRange(Skill(1), 0.5f + 9.0f * 4.0f * 0.001f, 0.5f + 11.0f * 4.0f * 0.001f);
		Assert.InRange(Skill(2), 0.5f - 11.0f * 4.0f * 0.001f, 0.5f - 9.0f * 4.0f * 0.001f);
		Assert.Equal(0.5f, Skill(3));
		Assert.Equal(0.7f, Skill(4));
		Assert.Equal(0.4f, Skill(5));
	}

	[Fact]
	public void GroupResetEasesSkillsBackToTheirBaseThenLetsTheCarsGo()
	{
		GroupAI group = Group(5.0f);
		Level.Car(1).GetComponent<VehicleAI>().Skill = 0.9f;
		group.Reset();
		group.Update(1.0f);
		// at most 0.055 a tick
		Assert.InRange(Skill(1), 0.845f, 0.855f);
		for (int t = 2; t < 12; ++t)
			group.Update(t);
		Assert.Equal(0.5f, Skill(1), 4);
		// the group is empty now: the gap behind the player no longer lifts the car
		group.Update(12.0f);
		Assert.Equal(0.5f, Skill(1), 4);
	}

	[Theory]
	[InlineData(85.43f, true, "01:25:43")]
	[InlineData(85430.0f, false, "01:25:43")]
	[InlineData(59.999f, true, "00:59:99")]
	public void TimeIsMinutesSecondsHundredths(float t, bool inSeconds, string shown)
	{
		Assert.Equal(shown, StringUtils.MillisecondsToTime(t, inSeconds));
	}
}
