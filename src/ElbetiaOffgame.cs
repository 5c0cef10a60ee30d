/*
 * Holds the between-races state of a racing game: twelve pilots in six teams of two, sponsors,
 * power-ups, championship standing, cash and the race-of-the-week flow, all kept in PlayerPrefs.
 * Start builds the tables, loads saved values over them, works out the current week from the
 * beginDate and todayDate arguments, and calls Run to reset the menu scene. Before a race the UI
 * calls SelectPlayer, EquipPowerUp and the sponsor stepping methods, and then StartLevel.
 * Afterwards OnRaceEnded awards points and sponsor cash, re-ranks the championship and saves.
 * While rotwFlow is set, between BeginRaceOfTheWeek and EndRaceOfTheWeek, PlayerId and CurrentRace
 * read the rotw fields and pilots carry their default names.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class ElbetiaOffgame : OffGame
{
	/// <summary>
	/// Null when the shared OffGame singleton is some other subclass, because of the as-cast.
	/// </summary>
	public static ElbetiaOffgame Instance
	{
		get { return Singleton<OffGame>.Instance as ElbetiaOffgame; }
	}
	
	public ElbetiaUI UI
	{
		get { return ui; }
	}
	
	public int PlayerId
	{
		// In the race-of-the-week flow, rotwPlayerId is used, so the championship choice in
		// playerId survives the detour.
		get { return rotwFlow ? rotwPlayerId : playerId; }
	}
	
	public string PlayerTeamName
	{
		get { return teamNames[pilots[PlayerId].teamId]; }
	}
	
	public Pilot PlayerPilot
	{
		get { return pilots[PlayerId]; }
	}
	
	public int PrevCurrentRace
	{
		// Outside the weekly flow this is the race just run, since OnRaceEnded has already
		// advanced currentRace. After the final race currentRace is -1, which maps to 11, the last
		// of the 12 championship races. In the weekly flow nothing is advanced, so the current
		// special race is returned.
		get { return rotwFlow ? rotwCurrentRace : currentRace != -1 ? currentRace - 1 : 11; }
	}

	public int CurrentRace
	{
		get { return rotwFlow ? rotwCurrentRace : currentRace; }
	}
	
	public string PrevCurrentRaceName
	{
		get { return levelNames[PrevCurrentRace]; }
	}
	
	public string CurrentRaceName
	{
		get { return levelNames[rotwFlow ? rotwCurrentRace : currentRace]; }
	}
	
	public int PrevAvailableCash
	{
		get { return prevAvailableCash; }
	}
	
	public int AvailableCash
	{
		// raceCost is the price of the power-ups equipped for the next race. It is only taken out
		// of availableCash in OnRaceEnded, so this shows the cash left after that purchase.
		get { return availableCash - raceCost; }
	}
	
	public float AverageSpeed
	{
		get { return averageSpeed; }
	}
	
	public bool NewTeamAvailable
	{
		get { return newTeamAvailable; }
	}
	
	public int[] NewTeamIds
	{
		get { return newTeamIds; }
	}
	
	public int PersonalSponsorCash
	{
		get { return persSponsorCash; }
	}
	
	public int TeamSponsorCash
	{
		get { return teamSponsorCash; }
	}
	
	public bool IsLoading
	{
		get { return levelLoader.IsLoading; }
	}
	
	public int LoadingProgress
	{
		// Scales the loader's progress to a whole percentage. For example, 0.456 gives 46.
		get { return Mathf.RoundToInt(levelLoader.Progress * 100.0f); }
	}
	
	public bool LoadingDone
	{
		get { return levelLoader.IsDone; }
	}
	
	public bool MusicOn
	{
		get { return musicOn; }
		set { musicOn = value; }
	}
	
	public bool SoundOn
	{
		get { return soundsOn; }
		set { soundsOn = value; }
	}
	
	public bool RaceOfTheWeek
	{
		get { return rotwFlow; }
	}
	
	public string GetLevelName(int levelId)
	{
		return levels[levelId];
	}
	
	public string GetRaceName(int levelId)
	{
		return levelNames[levelId];
	}
	
	public string GetTeamName(int teamId)
	{
		return teamNames[teamId];
	}
	
	public PowerUp GetPowerUp(int powerUpId)
	{
		return powerups[powerUpId];
	}
	
	public Pilot GetPilot(int pilotId)
	{
		return pilots[pilotId];
	}
	
	public Sponsor GetPersonalSponsor(int sponsorId)
	{
		return personalSponsors[sponsorId];
	}
	
	public Sponsor GetTeamSponsor(int sponsorId)
	{
		return teamSponsors[sponsorId];
	}
	
	/// <summary>
	/// Picks a 37 by 30 cell of an image grid: teams run left to right from x 290, the first
	/// pilot's row is at y 251 and the second's at 281. For example, team 2's second pilot gives
	/// (364, 281).
	/// </summary>
	public Rect GetHelmetImgRect(Pilot pilot)
	{
		int x = 290 + pilot.teamId * 37;
		int y = 251 + (pilot.firstPilot ? 0 : 30);
		return new Rect(x, y, 37, 30);
	}
	
	public Rect GetHelmetImgRect(int teamId, bool firstPilot)
	{
		int x = 290 + teamId * 37;
		int y = 251 + (firstPilot ? 0 : 30);
		return new Rect(x, y, 37, 30);
	}
	
	/// <summary>
	/// placement is 1-based, so 1st gets 12 points and 11th and 12th get 0. A value outside 1..12
	/// indexes past the table and throws.
	/// </summary>
	public int GetPlacementPoints(int placement)
	{
		return champPointsByPlacement[placement - 1];
	}
	
	/// <summary>
	/// rank is 1-based. champRank holds pilot ids in standings order and is rebuilt by OnRaceEnded.
	/// </summary>
	public Pilot GetPilotByChampionshipRank(int rank)
	{
		return pilots[champRank[rank - 1]];
	}
	
	/// <summary>
	/// qualRank holds pilot ids ordered by qualifying lap time and is filled by EndQualifications.
	/// </summary>
	public Pilot GetPilotByQualifications(int rank)
	{
		return pilots[qualRank[rank - 1]];
	}
	
	public int GetPlacementPrize(int placement)
	{
		return placementPrizes[placement - 1];
	}
	
	public bool GetTeamAvailable(int teamId)
	{
		return teamsAvailable[teamId];
	}
	
	/// <summary>
	/// When the championship finishes, OnRaceEnded unlocks each locked team whose win value is at
	/// most this value for the player's team. For example, finishing with team 0 (3) unlocks any
	/// locked team, since win values go up to 2.
	/// </summary>
	public int GetTeamDiff(int teamId)
	{
		return teamsDiff[teamId];
	}
	
	public int GetTeamWinDiff(int teamId)
	{
		return teamsWinDiff[teamId];
	}
	
	/// <summary>
	/// Reads the slot of the current week. When that slot was not played, both outputs stay -1 and
	/// false is returned.
	/// </summary>
	public bool GetROTWPlayed(out int bestPlacement, out float bestLapTime)
	{
		bestPlacement = -1;
		bestLapTime = -1.0f;
		
		if (rotwPlayed[currentWeek])
		{
			bestPlacement = rotwBestPlacement[currentWeek];
			bestLapTime = rotwBestLapTime[currentWeek];
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// nextRotW is computed in Start as the start of the next seven-day period after the begin
	/// date. This method always returns true.
	/// </summary>
	public bool GetNextROTWDate(out string date)
	{
		date = nextRotW.ToString("MM/dd/yyyy"); 
		return true;
	}
	
	/// <summary>
	/// Each caller passes the field's current value as the default, so a key that was never saved
	/// leaves the in-memory value unchanged.
	/// </summary>
	protected void LoadValue(string name, out int output, int defaultValue)
	{
		output = PlayerPrefs.GetInt(name, defaultValue);
	}
	
	protected void LoadValue(string name, out float output, float defaultValue)
	{
		output = PlayerPrefs.GetFloat(name, defaultValue);
	}
	
	protected void LoadValue(string name, out string output, string defaultValue)
	{
		output = PlayerPrefs.GetString(name, defaultValue);
	}
	
	/// <summary>
	/// Booleans are stored as ints, with any non-zero value read as true.
	/// </summary>
	protected void LoadValue(string name, out bool output, bool defaultValue)
	{
		output = PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) != 0;
	}
	
	protected void SaveValue(string name, int value)
	{
		PlayerPrefs.SetInt(name, value);
	}

	protected void SaveValue(string name, float value)
	{
		PlayerPrefs.SetFloat(name, value);
	}

	protected void SaveValue(string name, string value)
	{
		PlayerPrefs.SetString(name, value);
	}

	protected void SaveValue(string name, bool value)
	{
		// Writes 1 or 0 to match the bool LoadValue.
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}
	
	public void PlayClick()
	{
		SoundsManager.Instance.PlaySound(sndClick);
	}
	
	/// <summary>
	/// Finds the "veh_gfx" object under the vehicle's parent. It sets textures on sharedMaterial,
	/// so the change reaches every renderer using that material. The textures come from
	/// Pilot.RefreshTexture.
	/// </summary>
	public void ApplyPilotTextures(GameObject vehicle, int pilotId)
	{
		Pilot pilot = pilots[pilotId];
		Renderer gfxRenderer = vehicle.transform.parent.Find("veh_gfx").GetComponent<MeshRenderer>();
		gfxRenderer.sharedMaterial.SetTexture("_MainTex", pilot.texChassis);
		gfxRenderer.sharedMaterial.SetTexture("_PSponsor", pilot.texPersonalSponsor);
		gfxRenderer.sharedMaterial.SetTexture("_TSponsor", pilot.texTeamSponsor);
	}
	
	/// <summary>
	/// Clears the player choice, points and sponsors, but, unlike NewChampionship, keeps pilot
	/// names, currentRace and cash.
	/// </summary>
	public void EndChampionship()
	{
		playerId = -1;
		
		foreach (Pilot pilot in pilots)
		{
			pilot.points = 0;
			pilot.isPlayer = false;
			pilot.personalSponsor = 0;
			pilot.teamSponsor = 0;
		}
	}
	
	/// <summary>
	/// Starts again at race 0 with no cash and no pending race cost, and gives pilots back their
	/// default names in array order. bestChampRank is kept across championships.
	/// </summary>
	public void NewChampionship()
	{
		playerId = -1;
		currentRace = 0;
		
		prevAvailableCash = availableCash = raceCost = 0;
		
		int cur = 0;
		foreach (Pilot pilot in pilots)
		{
			pilot.name = pilotNames[cur++];
			pilot.points = 0;
			pilot.isPlayer = false;
			pilot.personalSponsor = 0;
			pilot.teamSponsor = 0;
		}
	}
	
	/// <summary>
	/// The pilot id is teamId * 2 plus 1 for the second seat; for example, team 3's second pilot is
	/// 7. In the weekly flow the championship pilot's flag is also cleared, so only the weekly pick
	/// counts as the player until EndRaceOfTheWeek hands the flag back. A championship pick also
	/// resets that pilot's sponsors to 0.
	/// </summary>
	public void SelectPlayer(int teamId, bool firstPilot)
	{
		if (rotwFlow)
		{
			if (rotwPlayerId > -1)
			{
				pilots[rotwPlayerId].isPlayer = false;
			}
			rotwPlayerId = teamId * 2 + (firstPilot ? 0 : 1);
			if (playerId > -1)
			{
				pilots[playerId].isPlayer = false;
			}
			pilots[rotwPlayerId].isPlayer = true;
		}
		else
		{
			if (playerId > -1)
			{
				pilots[playerId].isPlayer = false;
			}

			playerId = teamId * 2 + (firstPilot ? 0 : 1);
			pilots[playerId].isPlayer = true;
			pilots[playerId].personalSponsor = 0;
			pilots[playerId].teamSponsor = 0;
		}
	}
	
	/// <summary>
	/// Loads the level of the current race and switches the UI to the loading page, whose progress
	/// comes from IsLoading and LoadingProgress. Outside the weekly flow currentRace must not be
	/// -1, or levels[-1] throws.
	/// </summary>
	public void StartLevel()
	{
		if (rotwFlow)
		{
			levelLoader.Load(levels[rotwCurrentRace]);
			ui.State = LoadingPage.Instance;
		}
		else
		{
			levelLoader.Load(levels[currentRace]);
			ui.State = LoadingPage.Instance;
		}
	}
	
	/// <summary>
	/// Levels below NumChampionshipRaces run as a championship race and the others as a weekly
	/// race. Either way the player becomes pilot 4, or pilot 5 when drift is true, both in team 2.
	/// The weekly branch stashes current names so EndRaceOfTheWeek can restore them.
	/// </summary>
	public void ForceStartLevel(int levelId, bool drift)
	{
		if (levelId < NumChampionshipRaces)
		{
			playerId = drift ? 5 : 4;
			currentRace = levelId;
		}
		else
		{
			playerId = drift ? 5 : 4;
			rotwPlayerId = drift ? 5 : 4;
			rotwFlow = true;
			rotwCurrentRace = levelId;
			
			int cur = 0;
			foreach (Pilot pilot in pilots)
			{
				rotwPrevNames[cur] = pilot.name;
				pilot.name = pilotNames[cur++];
			}
		}
		pilots[playerId].isPlayer = true;
		
		levelLoader.Load(levels[levelId]);
		ui.State = LoadingPage.Instance;
	}

	/// <summary>
	/// A field of -1 switches off that test, and all set tests must pass. minPlacement is the worst
	/// place allowed. When called from OnRaceEnded, currentRace has already been advanced, and it
	/// is -1 after the final race.
	/// </summary>
	protected bool CheckCondition(Condition cond, int playerPlacement)
	{
		bool minRaceOK = cond.minRace == -1 || currentRace >= cond.minRace;
		bool minPlacementOK = cond.minPlacement == -1 || playerPlacement <= cond.minPlacement;
		bool beatTeamOK = -1 == cond.beatTeamId;
		
		if (!beatTeamOK)
		{
			// targetPlacement ends at the 1-based place of the first vehicle from the team to
			// beat. It is one past the field when that team has no vehicle, so any placement then
			// passes.
			int targetPlacement = 1;
			
			// When the team to beat is the player's own, the player's vehicle is skipped, so the
			// target is the teammate. The personal sponsors' alternative text covers this case.
			if (PlayerPilot.teamId == cond.beatTeamId)
			{
				foreach (ElbetiaVehicle vehicle in TestGame.Instance.VehiclesManager.VehiclesByPosition)
				{
					// pilotId >> 1 is the team id, which follows from pilot id = teamId * 2 +
					// seat.
					if (vehicle.pilotId >> 1 == cond.beatTeamId && vehicle.pilotId != PlayerId)
					{
						break;
					}

					targetPlacement++;
				}
			}
			else
			{
				foreach (ElbetiaVehicle vehicle in TestGame.Instance.VehiclesManager.VehiclesByPosition)
				{
					if (vehicle.pilotId >> 1 == cond.beatTeamId)
					{
						break;
					}
					
					targetPlacement++;
				}
			}
			
			// Strictly ahead is required. For example, if the rival finishes 3rd, the player
			// passes only in 1st or 2nd.
			beatTeamOK = playerPlacement < targetPlacement;
		}
		
		return minRaceOK && minPlacementOK && beatTeamOK;
	}
	
	/// <summary>
	/// Returns the cash paid by this sponsor for the race and also adds it to availableCash. A
	/// sponsor that is not yet available can only unlock on this call and pays nothing until a
	/// later race. An available one pays only when it is the one equipped and its prize condition
	/// holds.
	/// </summary>
	protected int CheckSponsorConditions(Sponsor s, int playerPlacement, bool isEquipped)
	{
		int res = 0;
		
		if (!s.available)
		{
			s.available = CheckCondition(s.availCondition, playerPlacement);
		}
		else
		{
			if (isEquipped)
			{
				if (CheckCondition(s.prizeCondition, playerPlacement))
				{
					availableCash += s.prize;
					res += s.prize;
				}
			}
		}
		
		return res;
	}

	public void OnRaceEnded()
	{
		int placement = 1;
		int playerPlacement = 1;
		// The race distance is track length times laps. Dividing it by the player's race time
		// gives a speed in the vehicle's native units before the mph conversion.
		float totalDist = RacingGame.Instance.Track.Length * RacingGame.Instance.laps;
		Pilot player = null;
		averageSpeed = 0.0f;
				
		// VehiclesByPosition is walked in finishing order, so placement counts up from 1. Pilots
		// without a vehicle in the list get no points.
		foreach (ElbetiaVehicle vehicle in TestGame.Instance.VehiclesManager.VehiclesByPosition)
		{
			Pilot pilot = pilots[vehicle.pilotId];
			
			if (pilot.isPlayer)
			{
				player = pilot;
				playerPlacement = placement;
				averageSpeed = totalDist / vehicle.RaceData.RaceTime;
			}
			
			if (!rotwFlow)
			{
				pilot.points += GetPlacementPoints(placement);
			}
			
			placement++;
		}
		
		// The displayed average is in miles per hour. averageSpeed stays 0 if no vehicle is marked
		// as the player.
		averageSpeed *= VehicleUtils.ToMph;
		
		if (rotwFlow)
		{
			// Special-race results are indexed by level minus NumChampionshipRaces. For a race
			// started by BeginRaceOfTheWeek this equals currentWeek, the index GetROTWPlayed
			// reads. An earlier run of the week keeps its better place and lap.
			int slot = rotwCurrentRace-NumChampionshipRaces;
			bool playedBefore = rotwPlayed[slot];
			rotwPlayed[slot] = true;
			if (!playedBefore || playerPlacement < rotwBestPlacement[slot])
				rotwBestPlacement[slot] = playerPlacement;
			if (!playedBefore || ui.BestLapTime[rotwCurrentRace] < rotwBestLapTime[slot])
				rotwBestLapTime[slot] = ui.BestLapTime[rotwCurrentRace];
			SaveAll();
		}
		else
		{
			// The equipped upgrades are paid for now. prevAvailableCash records the balance after
			// that payment and before sponsor prizes, so the UI can show both.
			availableCash -= raceCost;
			raceCost = 0;
			prevAvailableCash = availableCash;

			bool finished = false;
	
			List<int> newTeams = new List<int>();
			
			// After the 12th race currentRace becomes -1, which ends the championship.
			// PrevCurrentRace maps -1 back to race 11.
			currentRace++;
			
			if (NumChampionshipRaces == currentRace)
			{
				finished = true;
				currentRace = -1;
				
				// Uses the player's team, playerId >> 1. newTeamAvailable stays set until Close.
				int diff = teamsDiff[playerId >> 1];
				for (int teamId = 0; teamId < NumTeams; ++teamId)
				{
					if (!teamsAvailable[teamId] && diff >= teamsWinDiff[teamId])
					{
						teamsAvailable[teamId] = true;
						newTeamAvailable = true;
						newTeams.Add(teamId);
					}
				}
			}
			
			// Empty after every race except the final one that unlocks teams.
			newTeamIds = newTeams.ToArray();
	
			persSponsorCash = teamSponsorCash = 0;
			// player is read for every sponsor, so the player's pilot must be among the vehicles
			// here.
			foreach (Sponsor s in personalSponsors)
			{
				persSponsorCash += CheckSponsorConditions(s, playerPlacement, player.personalSponsor == s.id);
			}
			foreach (Sponsor s in teamSponsors)
			{
				teamSponsorCash += CheckSponsorConditions(s, playerPlacement, player.teamSponsor == s.id);
			}
			
			// Builds the standings by insertion: BinarySearch returns the bitwise complement of
			// the insert point when no equal item is found, so ~index recovers it. PilotsComparer
			// sorts by points, highest first, and puts the player ahead of tied pilots.
			List<Pilot> rank = new List<Pilot>();
	
			foreach (Pilot pilot in pilots)
			{
				int index = rank.BinarySearch(pilot, new PilotsComparer());
				
				if (index < 0)
				{
					index = ~index;
				}
				
				rank.Insert(index, pilot);
			}
	
			for (int i = 0; i < NumPilots; ++i)
			{
				Pilot pilot = rank[i];
				
				if (finished)
				{
					if (pilot.isPlayer)
					{
						// i is the 0-based rank and bestChampRank is 1-based, so i < bestChampRank
						// means the same rank or better. For example, a stored 3 is replaced by index
						// 1, which is rank 2.
						if (pilot.bestChampRank == -1 || i < pilot.bestChampRank)
						{
							pilot.bestChampRank = i + 1;
						}
					}
				}
				
				// This value is the pilot's index in pilots, since Start places each pilot at
				// teamId * 2 + seat.
				champRank[i] = pilot.teamId * 2 + (pilot.firstPilot ? 0 : 1);
			}
			
			SaveAll();
		}
	}
	
	/// <summary>
	/// Loads chassis and team livery only, without sponsor textures.
	/// </summary>
	public void ResetPilotTextures()
	{
		foreach (Pilot pilot in pilots)
		{
			pilot.RefreshTexture(this, false);
		}
	}
	
	/// <summary>
	/// Adds sponsor textures, except in the weekly flow, where Pilot.RefreshTexture falls back to
	/// the team livery.
	/// </summary>
	public void RefreshAllPilotTextures()
	{
		foreach (Pilot pilot in pilots)
		{
			pilot.RefreshTexture(this, true);
		}
	}
	
	public void ShufflePilotSponsors()
	{
		foreach (Pilot pilot in pilots)
		{
			if (pilot.isPlayer)
			{
				continue;
			}

			// Unity's integer Random.Range excludes the maximum, so ids run from 0 to 5.
			pilot.personalSponsor = UnityEngine.Random.Range(0, NumPersonalSponsors);
			pilot.teamSponsor = UnityEngine.Random.Range(0, NumTeamSponsors);
		}
	}
	
	/// <summary>
	/// Overwrites any order set by EndQualifications.
	/// </summary>
	public void ResetPilotsGrid()
	{
		for (int i = 0; i < pilots.Length; i++)
		{
			// Rotates the grid around the player, the special race's pilot in that flow: the player
			// gets NumPilots - 1, the front, and the pilots after it descending positions in turn.
			// For example, with player 4, pilot 5 gets 10.
			pilots[i].gridPosition = NumPilots - 1 - (i - PlayerId + NumPilots) % NumPilots;
		}
	}
	
	/// <summary>
	/// AI lap times are drawn uniformly within mean ± delta from the TrackSkills entry for this
	/// difficulty and race. Difficulty is read as 1-based. The player's time is passed in.
	/// </summary>
	public void EndQualifications(float lapTime)
	{
		int difficulty = TestGame.Instance.Difficulty;
		int raceNo = Instance.CurrentRace;
		
		RacingGame.TrackSkill trkSkill = TestGame.Instance.TrackSkills[difficulty - 1, raceNo];
		
		foreach (Pilot pilot in pilots)
		{
			if (pilot.isPlayer)
			{
				pilot.lapTime = lapTime;
			}
			else
			{
				float meanTime = trkSkill.lapTime;
				float deltaTime = trkSkill.lapTimeDelta;
				
				pilot.lapTime = UnityEngine.Random.Range(meanTime - deltaTime, meanTime + deltaTime);
			}
		}
		
		// Sorted by fastest lap first. PilotsComparerLapTime puts the player behind AI pilots with
		// the same time.
		List<Pilot> rank = new List<Pilot>();
		
		foreach (Pilot pilot in pilots)
		{
			int index = rank.BinarySearch(pilot, new PilotsComparerLapTime());
			
			if (index < 0)
			{
				index = ~index;
			}
			
			rank.Insert(index, pilot);
		}

		for (int i = 0; i < NumPilots; ++i)
		{
			qualRank[i] = rank[i].teamId * 2 + (rank[i].firstPilot ? 0 : 1);
		}
		
		// The fastest pilot gets NumPilots - 1 (11) and the slowest gets 0, the same front-high
		// order used by ResetPilotsGrid.
		int gridPosition = NumPilots - 1;
		
		foreach (Pilot pilot in rank)
		{
			pilot.gridPosition = gridPosition--;
		}
	}
	
	/// <summary>
	/// Clears the flags only and leaves raceCost alone; Run zeroes raceCost right after.
	/// </summary>
	public void ClearPowerUps()
	{
		foreach (PowerUp powerUp in powerups)
		{
			powerUp.equipped = false;
		}
	}
	
	/// <summary>
	/// Goes through UnEquipPowerUp, so each equipped price is taken back out of raceCost.
	/// </summary>
	public void UndoPowerUps()
	{
		foreach (PowerUp powerUp in powerups)
		{
			if (powerUp.equipped)
			{
				UnEquipPowerUp(powerUp.id);
			}
		}
	}
	
	/// <summary>
	/// Power-ups sharing a group of 0 or more replace each other, so the price of the group member
	/// already equipped counts back as cash. For example, with 5000 cash and a 2000 nitro equipped
	/// (raceCost 2000), the 4000 nitro gives 3000 + 2000 = 5000, so it is affordable. Group -1
	/// items stack.
	/// </summary>
	public bool CanAffordPowerUp(int powerUpId)
	{
		int cashLeft = availableCash - raceCost;
		
		PowerUp powerUp = powerups[powerUpId];
		DebugUtils.Assert(!powerUp.equipped);

		if (powerUp.group > -1)
		{
			foreach (PowerUp pup in powerups)
			{
				if (pup.group == powerUp.group && pup.equipped)
				{
					cashLeft += pup.price;
					break;
				}
			}
		}
		
		return cashLeft >= powerUp.price;
	}
	
	/// <summary>
	/// Swaps out the equipped member of the same group, giving back its price, before charging for
	/// the new one.
	/// </summary>
	public void EquipPowerUp(int powerUpId)
	{
		PowerUp powerUp = powerups[powerUpId];
		
		DebugUtils.Assert(CanAffordPowerUp(powerUpId));
		
		if (powerUp.group > -1)
		{
			foreach (PowerUp pup in powerups)
			{
				if (pup.group == powerUp.group && pup.equipped)
				{
					raceCost -= pup.price;
					pup.equipped = false;
					break;
				}
			}
		}
		
		raceCost += powerUp.price;
		powerUp.equipped = true;
	}
	
	public void UnEquipPowerUp(int powerUpId)
	{
		PowerUp powerUp = powerups[powerUpId];
		
		DebugUtils.Assert(powerUp.equipped);
		
		raceCost -= powerUp.price;
		powerUp.equipped = false;
	}
	
	/// <summary>
	/// Steps backwards with wrap-around to the nearest available sponsor of the chosen kind. Adding
	/// len keeps the index non-negative, because C# % keeps the sign of the left operand. For
	/// example, with 6 sponsors and id 0 it checks 5, 4, 3, 2, 1. If none is available it returns
	/// sponsorId unchanged.
	/// </summary>
	public int PrevSponsor(int sponsorId, bool personal)
	{
		int len = personal ? NumPersonalSponsors : NumTeamSponsors;
		
		for (int i = 1; i < len; ++i)
		{
			int cur = (sponsorId - i + len) % len;
			
			if (personal && personalSponsors[cur].available)
			{
				return cur;
			}
			else if (!personal && teamSponsors[cur].available)
			{
				return cur;
			}
		}
		
		return sponsorId;
	}
	
	/// <summary>
	/// The forward twin of PrevSponsor: from id 0 it checks 1 to 5, and returns sponsorId when none
	/// is available.
	/// </summary>
	public int NextSponsor(int sponsorId, bool personal)
	{
		int len = personal ? NumPersonalSponsors : NumTeamSponsors;
		
		for (int i = 1; i < len; ++i)
		{
			int cur = (sponsorId + i) % len;
			
			if (personal && personalSponsors[cur].available)
			{
				return cur;
			}
			else if (!personal && teamSponsors[cur].available)
			{
				return cur;
			}
		}
		
		return sponsorId;
	}
	
	/// <summary>
	/// Must run after Start has built the arrays, because their current contents are the defaults.
	/// raceCost and power-up equipped flags are not stored, so the next race starts with no
	/// purchases.
	/// </summary>
	public void LoadAll()
	{
		foreach (Pilot pilot in pilots)
		{
			pilot.Load(this);
		}
		
		foreach (Sponsor sponsor in personalSponsors)
		{
			sponsor.Load(this);
		}
		
		foreach (Sponsor sponsor in teamSponsors)
		{
			sponsor.Load(this);
		}
		
		foreach (PowerUp powerUp in powerups)
		{
			powerUp.Load(this);
		}
		
		LoadValue("playerId", out playerId, playerId);
		LoadValue("currentRace", out currentRace, currentRace);
		LoadValue("availableCash", out availableCash, availableCash);
		
		for (int i = 0; i < NumTeams; ++i)
		{
			LoadValue("teamAvailable" + i, out teamsAvailable[i], teamsAvailable[i]);
		}
		
		for (int i = 0; i < NumRaceOfTheWeek; ++i)
		{
			LoadValue("rotwPlayed" + i, out rotwPlayed[i], rotwPlayed[i]);
			LoadValue("rotwAbsWeek" + i, out rotwAbsWeek[i], rotwAbsWeek[i]);
			LoadValue("rotwBestPlacement" + i, out rotwBestPlacement[i], rotwBestPlacement[i]);
			LoadValue("rotwBestLapTime" + i, out rotwBestLapTime[i], rotwBestLapTime[i]);
		}
		
		// isPlayer is not stored per pilot, so it is rebuilt from playerId.
		if (playerId > -1)
		{
			pilots[playerId].isPlayer = true;
		}
	}
	
	/// <summary>
	/// Uses the same keys as LoadAll. Pilot.Save skips names during the weekly flow, so the default
	/// names swapped in are never written over saved ones.
	/// </summary>
	public void SaveAll()
	{
		foreach (Pilot pilot in pilots)
		{
			pilot.Save(this);
		}

		foreach (Sponsor sponsor in personalSponsors)
		{
			sponsor.Save(this);
		}
		
		foreach (Sponsor sponsor in teamSponsors)
		{
			sponsor.Save(this);
		}

		foreach (PowerUp powerUp in powerups)
		{
			powerUp.Save(this);
		}

		SaveValue("playerId", playerId);
		SaveValue("currentRace", currentRace);
		SaveValue("availableCash", availableCash);

		for (int i = 0; i < NumTeams; ++i)
		{
			SaveValue("teamAvailable" + i, teamsAvailable[i]);
		}
		
		for (int i = 0; i < NumRaceOfTheWeek; ++i)
		{
			SaveValue("rotwPlayed" + i, rotwPlayed[i]);
			SaveValue("rotwAbsWeek" + i, rotwAbsWeek[i]);
			SaveValue("rotwBestPlacement" + i, rotwBestPlacement[i]);
			SaveValue("rotwBestLapTime" + i, rotwBestLapTime[i]);
		}
	}
	
	/// <summary>
	/// Does nothing if already in the flow, so the stashed names cannot be overwritten. The special
	/// level is 12 plus currentWeek; Start has already wrapped currentWeek into 0..11, so the clamp
	/// to 12..23 only guards the range.
	/// </summary>
	public void BeginRaceOfTheWeek()
	{
		if (rotwFlow)
		{
			return;
		}
		
		rotwFlow = true;
		rotwCurrentRace = NumChampionshipRaces + currentWeek;
		rotwCurrentRace = Mathf.Clamp(rotwCurrentRace, NumChampionshipRaces, levels.Length - 1);
		
		int cur = 0;
		foreach (Pilot pilot in pilots)
		{
			rotwPrevNames[cur] = pilot.name;
			pilot.name = pilotNames[cur++];
		}
	}
	
	/// <summary>
	/// Hands the player flag back to the championship pilot, clears the weekly ids and restores the
	/// names stashed on entry.
	/// </summary>
	public void EndRaceOfTheWeek()
	{
		if (!rotwFlow)
		{
			return;
		}
		
		if (rotwPlayerId > -1)
		{
			pilots[rotwPlayerId].isPlayer = false;
		}
		if (playerId > -1)
		{
			pilots[playerId].isPlayer = true;
		}
		
		rotwFlow = false;
		rotwPlayerId = -1;
		rotwCurrentRace = -1;
		
		int cur = 0;
		foreach (Pilot pilot in pilots)
		{
			pilot.name = rotwPrevNames[cur++];
		}
	}
	
	/// <summary>
	/// Resets the menu scene. The camera values captured on the first Update are restored only once
	/// cameraFov holds a real value; the call from Start comes before that, so it skips this step.
	/// The lights collected in Start are turned back on.
	/// </summary>
	public override void Run()
	{
		ui.TimeSource = new TimeSource();
		ui.TimeSource.Reset();
		
		ui.HideInGame();
		ui.State = StartPage.Instance;
		
		if (LevelRoot.IsValid)
		{
			DestroyImmediate(LevelRoot.Instance.gameObject);
		}

		if (GameCamera.Instance.Fader != null)
		{
			GameCamera.Instance.Fader.Reset();
		}

		if (cameraFov > 0.0f)
		{
			GameCamera.Instance.camera.fieldOfView = cameraFov;
			GameCamera.Instance.transform.position = cameraPosition;
			GameCamera.Instance.transform.rotation = cameraRotation;
		}


		RenderSettings.skybox = null;
		RenderSettings.ambientLight = Color.black;

		GameCamera.Instance.camera.backgroundColor = Color.black;
		
		foreach (var light in offgameLights)
		{
			light.active = true;
		}
		
		// Upgrades last one race: on returning to the menu they are dropped, and any cost not yet
		// paid with them.
		ClearPowerUps();
		raceCost = 0;
		
		base.Run();
	}
	
	/// <summary>
	/// Clears newTeamAvailable after saving, so the unlocked-team notice applies to one return to
	/// the menu.
	/// </summary>
	public override void Close()
	{		
		SaveAll();
		newTeamAvailable = false;
		
		foreach (var light in offgameLights)
		{
			light.active = false;
		}
		
		base.Close();
	}
	
	/// <summary>
	/// Lights present at startup are kept across level loads by DontDestroyOnLoad, so Run and Close
	/// can switch them on and off.
	/// </summary>
	void Start()
	{
		Light[] lights = FindObjectsOfType(typeof(Light)) as Light[];
		offgameLights = new GameObject[lights.Length];
		
		for (int i = 0; i < lights.Length; ++i)
		{
			offgameLights[i] = lights[i].gameObject;
		}
		
		foreach (var light in offgameLights)
		{
			DontDestroyOnLoad(light);
		}
		
		
		// Only teams 1 and 2 start unlocked. The six fixed indexes rely on NumTeams being 6.
		teamsAvailable = new bool[NumTeams];
		
		teamsAvailable[0] = false;
		teamsAvailable[1] = true;
		teamsAvailable[2] = true;
		teamsAvailable[3] = false;
		teamsAvailable[4] = false;
		teamsAvailable[5] = false;
		
		rotwPlayed = new bool[NumRaceOfTheWeek];
		rotwAbsWeek = new int[NumRaceOfTheWeek];
		rotwBestPlacement = new int[NumRaceOfTheWeek];
		rotwBestLapTime = new float[NumRaceOfTheWeek];

		for (int i = 0; i < NumRaceOfTheWeek; ++i)
		{
			rotwPlayed[i] = false;
			rotwAbsWeek[i] = i;
			rotwBestPlacement[i] = -1;
			rotwBestLapTime[i] = -1.0f;
		}
		
		rotwPrevNames = new string[NumPilots];

		ui = new ElbetiaUI();
		pilots = new Pilot[NumPilots];
		champRank = new int[NumPilots];
		qualRank = new int[NumPilots];
		
		for (int i = 0; i < NumTeams; ++i)
		{
			// Each team's first pilot goes at the even index and its second at the odd one, which
			// is the id rule used by SelectPlayer and the ranking code.
			pilots[i * 2] = new Pilot(pilotNames[i * 2], i, true);
			pilots[i * 2 + 1] = new Pilot(pilotNames[i * 2 + 1], i, false);
		}
		
		personalSponsors = new Sponsor[NumPersonalSponsors];
		// Every sponsor starts available with an availability condition that always passes.
		// Personal sponsors pay when the player beats a named team, and team sponsors pay for a
		// placement at or better than a set place, or for every race when no test is set.
		personalSponsors[0] = new Sponsor("car_sponsor_1", SponsorType.Personal, 0, "Indemity pays $10000 if you place higher than team Glory", "Indemity pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 1));
		personalSponsors[1] = new Sponsor("car_sponsor_2", SponsorType.Personal, 1, "Workshop pays $10000 if you place higher than team Flowers", "Workshop pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 2));
		personalSponsors[2] = new Sponsor("car_sponsor_3", SponsorType.Personal, 2, "Spare Parts pays $10000 if you place higher than team Tread", "Spare Parts pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 5));
		personalSponsors[3] = new Sponsor("car_sponsor_4", SponsorType.Personal, 3, "Turbo Engine pays $10000 if you place higher than team Stonefire", "Turbo Engine pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 3));
		personalSponsors[4] = new Sponsor("car_sponsor_5", SponsorType.Personal, 4, "Rain Tyres pays $10000 if you place higher than team Patriot", "Rain Tyres pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 0));
		personalSponsors[5] = new Sponsor("car_sponsor_6", SponsorType.Personal, 5, "Motor Oil pays $10000 if you place higher than team Corsair", "Motor Oil pays $10000 if you place higher than your teammate", 10000, true, new Condition(-1, -1, -1), new Condition(-1, -1, 4));
		
		teamSponsors = new Sponsor[NumTeamSponsors];
		teamSponsors[0] = new Sponsor("car_sponsor_7", SponsorType.Team, 0, "Lollipop pays $6000 for each race run.", null, 6000, true, new Condition(-1, -1, -1), new Condition(-1, -1, -1));
		teamSponsors[1] = new Sponsor("car_sponsor_8", SponsorType.Team, 1, "Stopwatch pays $8000 if you finish at least 10th.", null, 8000, true, new Condition(-1, -1, -1), new Condition(-1, 10, -1));
		teamSponsors[2] = new Sponsor("car_sponsor_9", SponsorType.Team, 2, "Western pays $10000 if you finish at least 6th.", null, 10000, true, new Condition(-1, -1, -1), new Condition(-1, 6, -1));
		teamSponsors[3] = new Sponsor("car_sponsor_10", SponsorType.Team, 3, "Skyline pays $12000 if you finish at least 4th.", null, 12000, true, new Condition(-1, -1, -1), new Condition(-1, 4, -1));
		teamSponsors[4] = new Sponsor("car_sponsor_11", SponsorType.Team, 4, "Hot Pizza pays $15000 if you finish at least 3rd.", null, 15000, true, new Condition(-1, -1, -1), new Condition(-1, 3, -1));
		teamSponsors[5] = new Sponsor("car_sponsor_12", SponsorType.Team, 5, "Orangeade pays $20000 if you win the race.", null, 20000, true, new Condition(-1, -1, -1), new Condition(-1, 1, -1));

		powerups = new PowerUp[NumPowerUps];
		// Groups 0 and 1 are exclusive sets, and group -1 items can all be equipped together.
		powerups[0] = new PowerUp(0, "LONG-LASTING NITRO BOOST", 0, 2000, true);
		powerups[1] = new PowerUp(1, "SUPER NITRO BOOST", 0, 4000, true);
		powerups[2] = new PowerUp(2, "EXTRA GRIP TIRES", 1, 6000, true);
		powerups[3] = new PowerUp(3, "EXTRA SPEED TIRES", 1, 6000, true);
		powerups[4] = new PowerUp(4, "EXTRA ROBUST TIRES", 1, 6000, true);
		powerups[5] = new PowerUp(5, "GASOLINE PLUS", -1, 5000, true);
		powerups[6] = new PowerUp(6, "EXTRA COOLANT", -1, 3000, true);
		powerups[7] = new PowerUp(7, "ADDITIONAL FAN", -1, 3000, true);
		powerups[8] = new PowerUp(8, "SPECIAL AERO SETUP", -1, 5000, true);
		powerups[9] = new PowerUp(9, "ENGINE POWERUP", -1, 8000, true);

		sndMusic = gameObject.AddComponent<AudioSource>();
		sndMusic.clip = Resources.Load("Sounds/music", typeof(AudioClip)) as AudioClip;
		sndMusic.loop = true;
		sndMusic.volume = 1.0f;
		sndMusic.Play();
		
		sndClick = gameObject.AddComponent<AudioSource>();
		sndClick.clip = Resources.Load("Sounds/click", typeof(AudioClip)) as AudioClip;
		sndClick.loop = false;
		sndClick.volume = 1.0f;
		
		// Saved values now replace the defaults built above.
		LoadAll();
		
		// Both arguments are six digits read as two-digit year, month and day, with the year taken
		// in the 2000s.
		string strBegin = Instance.GetArgument("beginDate", "110628");
		string strToday = Instance.GetArgument("todayDate", "110628");
		
		DateTime begin = new DateTime(
			2000 + int.Parse(strBegin.Substring(0,2), CultureInfo.InvariantCulture),
			int.Parse(strBegin.Substring(2,2), CultureInfo.InvariantCulture),
			int.Parse(strBegin.Substring(4,2), CultureInfo.InvariantCulture));
		
		DateTime today = new DateTime(
			2000 + int.Parse(strToday.Substring(0,2), CultureInfo.InvariantCulture),
			int.Parse(strToday.Substring(2,2), CultureInfo.InvariantCulture),
			int.Parse(strToday.Substring(4,2), CultureInfo.InvariantCulture));

		// absWeek counts whole weeks from the begin date and is kept at 0 or more. nextRotW is the
		// start of the following week, and currentWeek wraps over the 12 special levels. For
		// example, 30 days gives week 4, the next date at day 35 and slot 4; 100 days gives week
		// 14 and slot 2.
		TimeSpan diff = today - begin;
		int absWeek = Mathf.Max(diff.Days / 7, 0);
		
		currentWeek = absWeek;
		nextRotW = new DateTime(begin.Ticks + (currentWeek + 1) * 7L * TimeSpan.TicksPerDay);
		currentWeek = currentWeek % (levels.Length - NumChampionshipRaces);
		
		// A slot is reused every 12 weeks. Results stamped with another absolute week are cleared
		// so a new cycle starts fresh, and the slot is then stamped with this week.
		if (rotwPlayed[currentWeek] && rotwAbsWeek[currentWeek] != absWeek)
		{
			Debug.Log("RESETTING ROTW DATA!!!");
			
			rotwPlayed[currentWeek] = false;
			rotwBestPlacement[currentWeek] = -1;
			rotwBestLapTime[currentWeek] = -1.0f;
		}
		rotwAbsWeek[currentWeek] = absWeek;
		
		Debug.Log("currentWeek: " + currentWeek);
		Debug.Log("next RotW: " + nextRotW);
				
		Run();
	}
	
	void Update()
	{
		// cameraFov starts at -1, so the camera's menu setup is captured on the first frame only.
		if (cameraFov < 0.0f)
		{
			cameraFov = GameCamera.Instance.camera.fieldOfView;
			cameraPosition = GameCamera.Instance.transform.position;
			cameraRotation = GameCamera.Instance.transform.rotation;
		}

		ui.TimeSource.Update();
		ui.UpdateBefore();
	}

	void LateUpdate()
	{
		ui.UpdateAfter();
	}
	
	void OnGUI()
	{
		ui.GUIUpdate();
	}

	/// <summary>
	/// bestChampRank is 1-based, with -1 for none. gridPosition starts as the pilot id, and higher
	/// values are nearer the front.
	/// </summary>
	public class Pilot
	{
		public string name;
		public int teamId;
		public bool firstPilot;
		public int points;
		public bool isPlayer;
		public int personalSponsor;
		public int teamSponsor;
		public int bestChampRank;
		public float lapTime;
		
		public Texture2D texChassis;
		public Texture2D texPersonalSponsor;
		public Texture2D texTeamSponsor;
		
		public int gridPosition;
		
		public Pilot(string _name, int _teamId, bool _firstPilot)
		{
			name = _name;
			teamId = _teamId;
			firstPilot = _firstPilot;
			points = 0;
			isPlayer = false;
			personalSponsor = 0;
			teamSponsor = 0;
			bestChampRank = -1;
			lapTime = 0.0f;
			
			texChassis = null;
			texPersonalSponsor = null;
			texTeamSponsor = null;
			
			gridPosition = _teamId * 2 + (_firstPilot ? 0 : 1);
		}
		
		public void Load(ElbetiaOffgame offgame)
		{
			// Keys look like "pilot_3_1_points": team id, then 0 or 1 for the seat.
			string key = "pilot_" + teamId + "_" + (firstPilot ? "0" : "1") + "_";

			offgame.LoadValue(key + "name", out name, name);
			offgame.LoadValue(key + "points", out points, points);
			offgame.LoadValue(key + "bestChampRank", out bestChampRank, bestChampRank);
			offgame.LoadValue(key + "sponsor0", out personalSponsor, personalSponsor);
			offgame.LoadValue(key + "sponsor1", out teamSponsor, teamSponsor);
		}
		
		public void Save(ElbetiaOffgame offgame)
		{
			string key = "pilot_" + teamId + "_" + (firstPilot ? "0" : "1") + "_";

			if (!offgame.RaceOfTheWeek)
			{
				offgame.SaveValue(key + "name", name);
			}
			
			offgame.SaveValue(key + "points", points);
			offgame.SaveValue(key + "bestChampRank", bestChampRank);
			offgame.SaveValue(key + "sponsor0", personalSponsor);
			offgame.SaveValue(key + "sponsor1", teamSponsor);
		}
		
		public void RefreshTexture(ElbetiaOffgame offgame, bool useSponsors)
		{
			// For example, team 2's second pilot loads "car_03b_D".
			string strTex = "car_0" + (teamId + 1) + (firstPilot ? "_D" : "b_D");
			texChassis = Resources.Load("Textures/" + strTex, typeof(Texture2D)) as Texture2D;
			
			if (useSponsors && !ElbetiaOffgame.Instance.RaceOfTheWeek)
			{
				texPersonalSponsor = Resources.Load("Textures/Sponsors/" + offgame.GetPersonalSponsor(personalSponsor).name, typeof(Texture2D)) as Texture2D;
				texTeamSponsor = Resources.Load("Textures/Sponsors/" + offgame.GetTeamSponsor(teamSponsor).name, typeof(Texture2D)) as Texture2D;
			}
			else
			{
				texPersonalSponsor = null;
				texTeamSponsor = Resources.Load("Textures/Teams/car_team_" + (teamId + 1) + "_" + (firstPilot ? "1" : "2"), typeof(Texture2D)) as Texture2D;
			}
		}
	}

	/// <summary>
	/// Each field set to -1 disables its test. minPlacement is the worst place allowed.
	/// </summary>
	public struct Condition
	{
		public int minRace;
		public int minPlacement;
		public int beatTeamId;
		
		public Condition(int _minRace, int _minPlacement, int _beatTeamId)
		{
			minRace = _minRace;
			minPlacement = _minPlacement;
			beatTeamId = _beatTeamId;
		}
	}
	
	public class Sponsor
	{
		public string name;
		public SponsorType type;
		public int id;
		public string targetDesc;
		public string targetDescAlt;
		public int prize;
		public bool available;
		public Condition availCondition;
		public Condition prizeCondition;
		
		public Sponsor(string _name, SponsorType _type, int _id, string _targetDesc, string _targetDescAlt, int _prize, bool _available, Condition _availCond, Condition _prizeCond)
		{
			name = _name;
			type = _type;
			id = _id;
			targetDesc = _targetDesc;
			targetDescAlt = _targetDescAlt;
			prize = _prize;
			available = _available;
			availCondition = _availCond;
			prizeCondition = _prizeCond;
		}
		
		/// <summary>
		/// True when the prize condition targets the given team; for the player's team, that means
		/// beating the teammate, as described by targetDescAlt.
		/// </summary>
		public bool UseAlternativeCondition(int teamId)
		{
			return prizeCondition.beatTeamId == teamId;
		}
		
		public void Load(ElbetiaOffgame offgame)
		{
			// Keys look like "pers3_available" or "team0_available".
			offgame.LoadValue((type == SponsorType.Personal ? "pers" : "team") + id + "_available", out available, available);
		}
		
		public void Save(ElbetiaOffgame offgame)
		{
			offgame.SaveValue((type == SponsorType.Personal ? "pers" : "team") + id + "_available", available);
		}
	}
	
	public class PowerUp
	{
		// Ids in the order of the powerups array filled in Start.
		public const int NITRO_DURATION = 0, NITRO_POWER = 1, GRIP = 2, ENGINE_POWER_1 = 3, TIRES_DURATION = 4,
			ENGINE_POWER_2 = 5, TANK_TEMPERATURE_1 = 6, TANK_TEMPERATURE_2 = 7, SLIPSTREAM = 8, ENGINE_POWER_3 = 9;
		public int id;
		public string name;
		/// <summary>
		/// -1 means no group; items with the same non-negative group replace each other when
		/// equipped.
		/// </summary>
		public int group;
		public int price;
		public bool equipped;
		public bool available;
		
		public PowerUp(int _id, string _name, int _group, int _price, bool _available)
		{
			id = _id;
			name = _name;
			group = _group;
			price = _price;
			equipped = false;
			available = _available;
		}
		
		public void Load(ElbetiaOffgame offgame)
		{
			offgame.LoadValue("powerup" + id + "_available", out available, available);
		}
		
		public void Save(ElbetiaOffgame offgame)
		{
			offgame.SaveValue("powerup" + id + "_available", available);
		}
	}
	
	protected class PilotsComparer : IComparer<Pilot>
	{
		public PilotsComparer()
		{
		}
		
		/// <summary>
		/// Sorts by points, highest first. On a tie the player comes first, and ties between two AI
		/// pilots compare equal.
		/// </summary>
		public int Compare(Pilot a, Pilot b)
		{
			int res = -a.points.CompareTo(b.points);
			if (res == 0)
			{
				if (a.isPlayer)
				{
					return -1;
				}
				
				if (b.isPlayer)
				{
					return 1;
				}
			}
			
			return res;
		}
	}
	
	protected class PilotsComparerLapTime : IComparer<Pilot>
	{
		public PilotsComparerLapTime()
		{
		}
		
		/// <summary>
		/// Sorts by lap time, fastest first. On a tie the player comes after the other pilot, the
		/// reverse of PilotsComparer.
		/// </summary>
		public int Compare(Pilot a, Pilot b)
		{
			int res = a.lapTime.CompareTo(b.lapTime);
			if (res == 0)
			{
				if (a.isPlayer)
				{
					return 1;
				}
				
		        if (b.isPlayer)
				{
					return -1;
				}
			}
			
			return res;
		}
	}
	
	public enum SponsorType
	{
		Personal,
		Team
	}
	
	public static int NumPilots = 12;
	public static int NumTeams = NumPilots / 2;
	public static int NumPersonalSponsors = 6;
	public static int NumTeamSponsors = 6;
	public static int NumPowerUps = 10;
	public static float AverageSpeedMult = 10.0f;
	
	public static int NumChampionshipRaces = 12;
	public static int NumRaceOfTheWeek = 12; 
	
	/// <summary>
	/// The first NumChampionshipRaces entries are the championship calendar, and the rest are the
	/// weekly special levels indexed by 12 plus the week slot.
	/// </summary>
	protected static string[] levels = {
		"level1_florida_city",
		"level2_texas_circuit",
		"level3_indiana_oval",
		"level4_louisiana_city",
		"level5_kentucky_oval",
		"level6_newjersey_circuit",
		"level7_tennessee_oval",
		"level8_illinois_city",
		"level9_quebec_circuit",
		"level10_michigan_city",
		"level11_california_circuit",
		"level12_nevada_oval",
		"level13_arizona_city",
		"level14_georgia_circuit",
		"level15_oklahoma_oval",
		"level16_kansas_city",
		"level17_pennsylvania_oval",
		"level18_ontario_crcuit",
		"level19_massachusetts_oval",
		"level20_newyork_city",
		"level21_oregon_circuit",
		"level22_colorado_city",
		"level23_alabama_circuit",
		"level24_newmexico_oval"};
	
	protected static string[] levelNames = {
		"FLORIDA",
		"TEXAS",
		"INDIANA",
		"LOUISIANA",
		"KENTUCKY",
		"NEW JERSEY",
		"TENNESSEE",
		"ILLINOIS",
		"QUÉBEC",
		"MICHIGAN",
		"CALIFORNIA",
		"NEVADA",
		"ARIZONA",
		"GEORGIA",
		"OKLAHOMA",
		"KANSAS",
		"PENNSYLVANIA",
		"ONTARIO",
		"MASSACHUSETTS",
		"NEW YORK",
		"OREGON",
		"COLORADO",
		"ALABAMA",
		"NEW MEXICO"};
	
	protected static string[] pilotNames = {
		"Bob Neville",
		"Jenny Storm",
		"Dave Wilson",
		"Leo Monte",
		"Dana Vanders",
		"Bruno Silva",
		"Art Johnson",
		"Liza Willow",
		"Ed Simmons",
		"Ben Carlsson",
		"Alex Motov",
		"Juan Perez"};
	
	protected static string[] teamNames = {
		"TEAM PATRIOTS",
		"TEAM GLORY",
		"TEAM FLOWERS",
		"TEAM STONEFIRE",
		"TEAM CORSAIR",
		"TEAM TREAD"};
	
	/// <summary>
	/// Both tables are indexed by placement - 1.
	/// </summary>
	protected static int[] champPointsByPlacement = {12, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0, 0};
	protected static int[] placementPrizes = {4800, 4400, 4000, 3600, 3200, 2800, 2400, 2000, 1600, 1200, 800, 400};
	/// <summary>
	/// Both are indexed by team id.
	/// </summary>
	protected static int[] teamsDiff = {3, 1, 1, 2, 3, 2};
	protected static int[] teamsWinDiff = {2, 0, 0, 1, 2, 1};

    protected ElbetiaUI ui;
    protected Pilot[] pilots;
    protected int[] champRank;
	protected int[] qualRank;
    protected Sponsor[] personalSponsors;
    protected Sponsor[] teamSponsors;
    protected PowerUp[] powerups;
    protected int playerId = -1;
    protected int currentRace = -1;
	/// <summary>
	/// Price of the power-ups equipped for the next race. It is not saved and is cleared by Run.
	/// </summary>
	protected int raceCost;
    protected int prevAvailableCash;
    protected int availableCash;
    protected float averageSpeed;
    protected int persSponsorCash;
    protected int teamSponsorCash;
    public AudioSource sndMusic;
    public AudioSource sndClick;
    
    protected int rotwPlayerId = -1;
	protected int rotwCurrentRace = -1;
	/// <summary>
	/// The weekly arrays are indexed by week slot, which is level minus NumChampionshipRaces.
	/// </summary>
	protected bool[] rotwPlayed;
	protected int[] rotwAbsWeek;
	protected int[] rotwBestPlacement;
	protected float[] rotwBestLapTime;
	
	protected bool rotwFlow;
	protected int currentWeek;
	/// <summary>
	/// Championship names stashed while the weekly flow shows the default names.
	/// </summary>
	protected string[] rotwPrevNames;
	protected DateTime nextRotW = new DateTime();
	
	protected GameObject[] offgameLights;
	
	protected bool[] teamsAvailable;
	protected bool newTeamAvailable;
	protected int[] newTeamIds;
	
	/// <summary>
	/// A negative value means the menu camera has not been captured yet.
	/// </summary>
	protected float cameraFov = -1.0f;
	protected Vector3 cameraPosition = Vector3.zero;
	protected Quaternion cameraRotation = Quaternion.identity;
	
	protected bool musicOn = true;
	protected bool soundsOn = true;
}
