using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The championship's rules. Pilot ids are team * 2, plus 1 for the second pilot; team 1 is Glory,
/// team 2 Flowers.
/// </summary>
public class OffgameRules
{
	static readonly int[] points = { 12, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0, 0 };

	/// <summary>Ends the race with these pilots first, in this order, then the others by id.</summary>
	static void Finish(params int[] first)
	{
		List<int> order = new List<int>(first);
		for (int id = 0; id < ElbetiaOffgame.NumPilots; ++id)
			if (!order.Contains(id))
				order.Add(id);
		for (int place = 0; place < order.Count; ++place)
			Level.Behind(Level.Car(order[place]), 20.0f + 10.0f * place);
		Host.Run(0.1f);
		Assert.Equal(order.ToArray(), Array.ConvertAll(TestGame.Instance.VehiclesManager.VehiclesByPosition, v => v.pilotId));
		ElbetiaOffgame.Instance.OnRaceEnded();
	}

	[Fact]
	public void RaceEndGivesPointsByPlaceAndRanksThePlayerFirstOnEqualPoints()
	{
		ElbetiaOffgame game = Level.Championship(0, true);
		int[] order = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 };
		Finish(order);
		for (int place = 0; place < order.Length; ++place)
			Assert.Equal(points[place], game.GetPilot(order[place]).points);
		Assert.Same(game.GetPilot(11), game.GetPilotByChampionshipRank(1));
		Assert.Same(game.GetPilot(2), game.GetPilotByChampionshipRank(10));
		// the player came last, level on points with pilot 1
		Assert.Same(game.PlayerPilot, game.GetPilotByChampionshipRank(11));
		Assert.Same(game.GetPilot(1), game.GetPilotByChampionshipRank(12));
	}

	[Fact]
	public void TeamSponsorPaysWhenEquippedOnceAvailableAndItsPlaceIsReached()
	{
		ElbetiaOffgame game = Level.Championship(1, true);
		// Western pays 10000 for 6th or better; locked, it only becomes available this race
		game.GetTeamSponsor(2).available = false;
		game.PlayerPilot.teamSponsor = 2;
		game.PlayerPilot.personalSponsor = 1;
		Finish(4, 5, 0, 1, 3, 2);
		Assert.True(game.GetTeamSponsor(2).available);
		Assert.Equal(0, game.TeamSponsorCash);

		Finish(4, 5, 0, 1, 3, 2);
		Assert.Equal(10000, game.TeamSponsorCash);
		Assert.Equal(0, game.PrevAvailableCash);
		Assert.Equal(10000, game.AvailableCash);

		// an upgrade (the engine's, 8000) is paid for at the race's end, before the prizes
		game.EquipPowerUp(9);
		Assert.Equal(2000, game.AvailableCash);
		Finish(4, 5, 0, 1, 3, 6, 2);
		Assert.Equal(0, game.TeamSponsorCash);
		Assert.Equal(2000, game.PrevAvailableCash);
		Assert.Equal(2000, game.AvailableCash);
	}

	[Fact]
	public void PersonalSponsorPaysForFinishingAheadOfTheFirstCarOfItsTeam()
	{
		ElbetiaOffgame game = Level.Championship(1, true);
		// Indemity's team is the player's own (Glory): only the teammate, pilot 3, counts
		game.PlayerPilot.personalSponsor = 0;
		Finish(4, 5, 0, 2, 3);
		Assert.Equal(10000, game.PersonalSponsorCash);

		// Workshop's team is Flowers, pilots 4 and 5
		game.PlayerPilot.personalSponsor = 1;
		Finish(0, 1, 4, 2, 3, 6, 7, 5);
		Assert.Equal(0, game.PersonalSponsorCash);
		Finish(0, 2, 4, 3, 6, 7, 5);
		Assert.Equal(10000, game.PersonalSponsorCash);
	}

	[Fact]
	public void PowerUpsOfAGroupReplaceEachOtherAndOthersStackWithinTheCash()
	{
		Play.Start();
		PlayerPrefs.SetInt("availableCash", 9000);
		Play.Restart();
		ElbetiaOffgame game = ElbetiaOffgame.Instance;
		// grip, speed and robust tires (6000 each) are one group; gasoline (5000), coolant and fan
		// (3000 each) stack
		game.EquipPowerUp(2);
		Assert.Equal(3000, game.AvailableCash);
		Assert.True(game.CanAffordPowerUp(3));
		game.EquipPowerUp(3);
		Assert.False(game.GetPowerUp(2).equipped);
		Assert.Equal(3000, game.AvailableCash);

		Assert.False(game.CanAffordPowerUp(5));
		game.EquipPowerUp(6);
		Assert.Equal(0, game.AvailableCash);
		Assert.False(game.CanAffordPowerUp(7));
		game.UnEquipPowerUp(3);
		Assert.Equal(6000, game.AvailableCash);
		Assert.True(game.GetPowerUp(6).equipped);

		// they last one race: back at the menu they are dropped
		game.Run();
		Assert.False(game.GetPowerUp(6).equipped);
		Assert.Equal(9000, game.AvailableCash);
	}

	[Fact]
	public void SeasonEndUnlocksTheTeamsWithinThePlayersTeamDifficultyAndKeepsTheBestRank()
	{
		Play.Start();
		PlayerPrefs.SetInt("currentRace", 11);
		PlayerPrefs.SetInt("playerId", 2);
		PlayerPrefs.SetInt("pilot_1_0_points", 100);
		PlayerPrefs.SetInt("pilot_1_0_bestChampRank", 3);
		PlayerPrefs.SetInt("pilot_5_1_points", 200);
		Play.Restart();
		ElbetiaOffgame game = Level.Race();
		Finish();

		Assert.Equal(-1, game.CurrentRace);
		Assert.Equal(11, game.PrevCurrentRace);
		// Glory's difficulty is 1: Stonefire and Tread (1) open, Patriots and Corsair (2) stay locked
		Assert.True(game.NewTeamAvailable);
		Assert.Equal(new[] { 3, 5 }, game.NewTeamIds);
		Assert.False(game.GetTeamAvailable(0));
		Assert.False(game.GetTeamAvailable(4));
		Assert.Equal(2, game.PlayerPilot.bestChampRank);
	}

	[Theory]
	[InlineData("110719", 15, "07/26/2011")]
	[InlineData("110601", 12, "07/05/2011")]
	[InlineData("110927", 13, "10/04/2011")]
	public void RaceOfTheWeekIsTheWeekSinceTheBeginDateOnTwelveSlots(string today, int level, string next)
	{
		Play.Start("beginDate=110628", "todayDate=" + today);
		ElbetiaOffgame game = ElbetiaOffgame.Instance;
		string date;
		game.GetNextROTWDate(out date);
		Assert.Equal(next, date);
		game.BeginRaceOfTheWeek();
		Assert.Equal(level, game.CurrentRace);
	}

	[Fact]
	public void RaceOfTheWeekResultIsKeptInItsWeekAndClearedWhenTheSlotComesRoundAgain()
	{
		Play.Start();
		PlayerPrefs.SetInt("rotwPlayed1", 1);
		PlayerPrefs.SetInt("rotwAbsWeek1", 1);
		PlayerPrefs.SetInt("rotwBestPlacement1", 3);
		int placement;
		float lapTime;

		Play.Restart("beginDate=110628", "todayDate=110705");
		Assert.True(ElbetiaOffgame.Instance.GetROTWPlayed(out placement, out lapTime));
		Assert.Equal(3, placement);
		// week 13 uses the same slot
		Play.Restart("beginDate=110628", "todayDate=110927");
		Assert.False(ElbetiaOffgame.Instance.GetROTWPlayed(out placement, out lapTime));
		Assert.Equal(-1, placement);
		// a result earned in week 13 in a slot never played stays through a restart in that week
		Play.Start("beginDate=110628", "todayDate=110927");
		ElbetiaOffgame.Instance.SaveAll();
		PlayerPrefs.SetInt("rotwPlayed1", 1);
		Play.Restart("beginDate=110628", "todayDate=110927");
		Assert.True(ElbetiaOffgame.Instance.GetROTWPlayed(out placement, out lapTime));
	}

	[Fact]
	public void RaceOfTheWeekFlagsOnlyTheLastPilotChosenAndHandsTheFlagBackAfter()
	{
		Play.Start();
		ElbetiaOffgame game = ElbetiaOffgame.Instance;
		game.NewChampionship();
		game.SelectPlayer(0, true);
		Func<int[]> players = () => Enumerable.Range(0, ElbetiaOffgame.NumPilots).Where(id => game.GetPilot(id).isPlayer).ToArray();
		game.BeginRaceOfTheWeek();
		game.SelectPlayer(1, true);
		game.SelectPlayer(2, false);
		Assert.Equal(new[] { 5 }, players());
		game.EndRaceOfTheWeek();
		Assert.Equal(new[] { 0 }, players());
	}

	[Fact]
	public void RaceOfTheWeekQualifiesItsPilotFromTheFrontAndKeepsTheBestPlaceOfTheWeek()
	{
		Play.Start("beginDate=110628", "todayDate=110705");
		ElbetiaOffgame game = ElbetiaOffgame.Instance;
		game.NewChampionship();
		game.SelectPlayer(0, true);
		int placement;
		float lapTime;
		// won first, then run again and finished last
		foreach (bool win in new[] { true, false })
		{
			game.BeginRaceOfTheWeek();
			game.SelectPlayer(2, false);
			Level.Race();
			Assert.Equal(ElbetiaOffgame.NumPilots - 1, game.GetPilot(5).gridPosition);
			if (win)
				Finish(5);
			else
				Finish(0, 1, 2, 3, 4, 6, 7, 8, 9, 10, 11);
			game.EndRaceOfTheWeek();
			game.Run();
			Assert.True(game.GetROTWPlayed(out placement, out lapTime));
			Assert.Equal(1, placement);
		}
	}

	[Fact]
	public void QualifyingPutsTheFastestAtTheFrontOfTheGrid()
	{
		ElbetiaOffgame game = Level.Championship(0, true);
		// going to qualify puts the player at the front and the others behind in turn from the next id
		Host.Drawn go = Host.Screen.Find(d => d.Style == "GO");
		Host.Click(go.Rect.x + 10.0f, go.Rect.y + 10.0f);
		Host.Run(0.1f);
		Assert.Equal(11, game.PlayerPilot.gridPosition);
		Assert.Equal(10, game.GetPilot(1).gridPosition);
		Assert.Equal(0, game.GetPilot(11).gridPosition);

		// Patriots' difficulty is 3: the others lap the first race in 83 +- 2 s
		game.EndQualifications(84.0f);
		for (int rank = 1; rank <= ElbetiaOffgame.NumPilots; ++rank)
		{
			ElbetiaOffgame.Pilot pilot = game.GetPilotByQualifications(rank);
			Assert.Equal(ElbetiaOffgame.NumPilots - rank, pilot.gridPosition);
			if (rank > 1)
				Assert.True(game.GetPilotByQualifications(rank - 1).lapTime <= pilot.lapTime);
			if (!pilot.isPlayer)
				Assert.InRange(pilot.lapTime, 81.0f, 85.0f);
		}
	}
}
