/*
 * Runs the post-race results screen as a UI state. It moves from the player's race statistics to
 * the race ranking table, then to the championship standings, and, when CurrentRace is -1 outside
 * the race of the week, to a championship reward view. OnEnter mutes sounds, builds the textured
 * overlays with most of them hidden, and finds the player's race and championship positions.
 * OnGUIExec reveals parts on a timer and on Continue clicks, driven by the shared step counter.
 * OnExit destroys the overlays and restores the sound setting.
 */
using UnityEngine;

internal class RewardPage : UI.StateType {

	/// <summary>
	/// One shared instance serves every visit, so OnEnter must reset the per-visit fields, such as
	/// the optional reward overlays, that a previous visit left behind.
	/// </summary>
	public static RewardPage Instance = new RewardPage();

	/// <summary>
	/// Indices 0 and 1 are the left top panel and indices 2 and 3 the right one, each a 99-pixel
	/// body plus a 6-pixel strip below it. The right pair is hidden when the championship reward
	/// view opens.
	/// </summary>
	protected Overlay[] rewardRaceBgs;
	protected Overlay[] raceRankBgs;
	protected Overlay[] champRankBgs;
	protected Overlay rewardRaceHeader;
	protected Overlay raceRankHeader;
	protected Overlay champRankHeader;
	protected Overlay helmet;

	protected Overlay champImg;
	protected Overlay colorStripes;
	protected Overlay[] silverStars;

	protected Overlay[] unlockedTeams;

	/// <summary>
	/// Atlas regions for the unlocked-team car icons, indexed by team id, so an id must lie in 0 to
	/// 5. The order does not follow the atlas: team 2 maps to x 270 and team 5 to x 201.
	/// </summary>
	protected static Rect[] carRects = new Rect[] {
		new Rect(63.0f, 160.0f, 68.0f, 41.0f),
		new Rect(132.0f, 160.0f, 68.0f, 41.0f),
		new Rect(270.0f, 160.0f, 68.0f, 41.0f),
		new Rect(408.0f, 160.0f, 68.0f, 41.0f),
		new Rect(339.0f, 160.0f, 68.0f, 41.0f),
		new Rect(201.0f, 160.0f, 68.0f, 41.0f)
	};

	/// <summary>
	/// Both placements are 1-based and default to 1 when the player is not found.
	/// </summary>
	protected int playerPlacement;
	protected int champPlacement;
	/// <summary>
	/// Screen phase: 0 shows race statistics, 1 adds the race rank table, 2 adds the championship
	/// table, 3 shows the championship reward view, and 4 leaves it.
	/// </summary>
	protected int step;
	/// <summary>
	/// Total time of the last automatic step change; the timer in OnGUIExec measures from this
	/// value.
	/// </summary>
	protected float rewardShowTime;

	/// <summary>
	/// Last non-empty vehicle ranking, so the race table keeps drawing even if the manager later
	/// reports an empty list.
	/// </summary>
	protected ElbetiaVehicle[] vehiclesByPos;

	protected bool prevSoundsOn;

	public override void OnEnter( UI self, float time ) {
		// The current flag is saved before muting so that OnExit restores whatever it was, rather
		// than forcing sounds on.
		this.prevSoundsOn = Singleton<SoundsManager>.Instance.SoundsActive;
		Singleton<SoundsManager>.Instance.SoundsActive = false;
		OverlaysBatch bg = ElbetiaOffgame.Instance.UI.GetBatch( "offgame_1" );
		OverlaysBatch fg = ElbetiaOffgame.Instance.UI.GetBatch( "offgame_3" );

		this.rewardRaceBgs = new Overlay[4];
		this.rewardRaceBgs[0] = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 104.0f, 400.0f, 99.0f), new Rect(0.0f, 74.0f, 400.0f, 99.0f),
			Color.white
		);
		this.rewardRaceBgs[1] = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 203.0f, 400.0f, 6.0f), new Rect(0.0f, 74.0f, 400.0f, 6.0f),
			Color.white
		);
		this.rewardRaceBgs[2] = new Overlay(bg, Matrix4x4.identity,
			new Rect(394.0f, 104.0f, 400.0f, 99.0f), new Rect(0.0f, 175.0f, 400.0f, 99.0f),
			Color.white
		);
		this.rewardRaceBgs[3] = new Overlay(bg, Matrix4x4.identity,
			new Rect(394.0f, 203.0f, 400.0f, 6.0f), new Rect(0.0f, 175.0f, 400.0f, 6.0f),
			Color.white
		);
		this.rewardRaceHeader = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 104.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f),
			Color.white
		);

		// Three stacked 99-pixel panels at y 212, 311 and 410 reuse the atlas region of
		// rewardRaceBgs[0]; champRankBgs below does the same on the right with the region of
		// rewardRaceBgs[2].
		this.raceRankBgs = new Overlay[3];
		this.raceRankBgs[0] = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 212.0f, 400.0f, 99.0f), new Rect(0.0f, 74.0f, 400.0f, 99.0f),
			Color.white
		);
		this.raceRankBgs[1] = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 311.0f, 400.0f, 99.0f), new Rect(0.0f, 74.0f, 400.0f, 99.0f),
			Color.white
		);
		this.raceRankBgs[2] = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 410.0f, 400.0f, 99.0f), new Rect(0.0f, 74.0f, 400.0f, 99.0f),
			Color.white
		);
		this.raceRankHeader = new Overlay(bg, Matrix4x4.identity,
			new Rect(6.0f, 212.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f),
			Color.white
		);
		this.champRankBgs = new Overlay[3];
		this.champRankBgs[0] = new Overlay(bg, Matrix4x4.identity,
			new Rect(394.0f, 212.0f, 400.0f, 99.0f), new Rect(0.0f, 175.0f, 400.0f, 99.0f),
			Color.white
		);
		this.champRankBgs[1] = new Overlay(bg, Matrix4x4.identity,
			new Rect(394.0f, 311.0f, 400.0f, 99.0f), new Rect(0.0f, 175.0f, 400.0f, 99.0f),
			Color.white
		);
		this.champRankBgs[2] = new Overlay(bg, Matrix4x4.identity,
			new Rect(394.0f, 410.0f, 400.0f, 99.0f), new Rect(0.0f, 175.0f, 400.0f, 99.0f),
			Color.white
		);
		this.champRankHeader = new Overlay(bg, Matrix4x4.identity,
			new Rect(484.0f, 212.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f),
			Color.white
		);
		// The player's helmet stays visible in every step.
		this.helmet = new Overlay(fg, Matrix4x4.identity,
			new Rect(25.0f, 157.0f, 37.0f, 30.0f), ElbetiaOffgame.Instance.GetHelmetImgRect(ElbetiaOffgame.Instance.PlayerPilot),
			Color.white
		);

		// The placement is the 1-based index of the player's vehicle in VehiclesByPosition. For
		// example, a player third in the list gets 3. If no vehicle belongs to the player, the
		// value stays 1, which also plays the winning jingle at the end of OnEnter.
		this.playerPlacement = 1;
		int placement = 1;
		foreach (ElbetiaVehicle veh in TestGame.Instance.VehiclesManager.VehiclesByPosition) {
			ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilot(veh.pilotId);
			if (pilot.isPlayer) {
				this.playerPlacement = placement;
				break;
			}
			++placement;
		}

		// Championship ranks 1 to NumPilots are searched in order, and the first rank held by the
		// player is kept.
		this.champPlacement = 1;
		placement = 1;
		for (; placement <= ElbetiaOffgame.NumPilots; ++placement) {
			ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilotByChampionshipRank(placement);
			if (pilot.isPlayer) {
				this.champPlacement = placement;
				break;
			}
		}

		this.step = 0;
		// Starting the timer here makes the race rank table appear a little over 2.0 of TotalTime
		// after entry.
		this.rewardShowTime = Singleton<Game>.Instance.TimeSource.TotalTime;

		for (int i = 0; i < 3; ++i) {
			this.raceRankBgs[i].Visibility = false;
		}
		this.raceRankHeader.Visibility = false;
		this.helmet.Visibility = true;
		for (int i = 0; i < 3; ++i) {
			this.champRankBgs[i].Visibility = false;
		}
		this.champRankHeader.Visibility = false;

		// These are cleared on every entry because the instance is shared; OnExit null-checks them
		// since they exist only when CurrentRace is -1.
		this.champImg = null;
		this.colorStripes = null;
		this.silverStars = null;
		this.unlockedTeams = null;
		// The reward overlays are built hidden and made visible by the first Continue click after
		// the championship table.
		if (ElbetiaOffgame.Instance.CurrentRace == -1) {
			Rect rect;
			Rect uvRect;
			// Ranks 1 to 3 pick 63-wide images side by side at atlas x 0, 64 and 128. Any other
			// rank, such as 5, uses a 105 by 77 image from the row at y 161, drawn at a different
			// screen spot.
			switch (this.champPlacement) {
			case 1:
				rect = new Rect(46, 259, 63, 161);
				uvRect = new Rect(0, 0, 63, 161);
				break;
			case 2:
				rect = new Rect(46, 259, 63, 161);
				uvRect = new Rect(64, 0, 63, 161);
				break;
			case 3:
				rect = new Rect(46, 259, 63, 161);
				uvRect = new Rect(128, 0, 63, 161);
				break;
			default:
				rect = new Rect(13, 284, 105, 77);
				uvRect = new Rect(0, 161, 105, 77);
				break;
			}
			this.champImg = new Overlay(
				ElbetiaOffgame.Instance.UI.GetBatch("offgame_5"),
				Matrix4x4.identity,
				rect,
				uvRect,
				Color.white
			);
			this.champImg.Visibility = false;
			this.colorStripes = new Overlay(bg, Matrix4x4.identity,
				new Rect(363.0f, 100.0f, 442.0f, 116.0f), new Rect(0.0f, 512.0f, 442.0f, 116.0f),
				Color.white
			);
			this.colorStripes.Visibility = false;
			// Three star slots at x 507, 589 and 670; the reward click decides how many of them to
			// show.
			this.silverStars = new Overlay[3];
			this.silverStars[0] = new Overlay(bg, Matrix4x4.identity,
				new Rect(507.0f, 109.0f, 103.0f, 101.0f), new Rect(405.0f, 109.0f, 103.0f, 101.0f),
				Color.white
			);
			this.silverStars[1] = new Overlay(bg, Matrix4x4.identity,
				new Rect(589.0f, 109.0f, 103.0f, 101.0f), new Rect(405.0f, 109.0f, 103.0f, 101.0f),
				Color.white
			);
			this.silverStars[2] = new Overlay(bg, Matrix4x4.identity,
				new Rect(670.0f, 109.0f, 103.0f, 101.0f), new Rect(405.0f, 109.0f, 103.0f, 101.0f),
				Color.white
			);
			foreach (Overlay silverStar in this.silverStars) {
				silverStar.Visibility = false;
			}
			// The first two new team ids each index carRects, and their icons are drawn at x 16
			// and x 92.
			int[] newTeamIds = ElbetiaOffgame.Instance.NewTeamIds;
			if (newTeamIds.Length > 0) {
				this.unlockedTeams = new Overlay[2];
				this.unlockedTeams[0] = new Overlay(fg, Matrix4x4.identity,
					new Rect(16.0f, 454.0f, 68.0f, 41.0f), RewardPage.carRects[newTeamIds[0]],
					Color.white
				);
				this.unlockedTeams[1] = new Overlay(fg, Matrix4x4.identity,
					new Rect(92.0f, 454.0f, 68.0f, 41.0f), RewardPage.carRects[newTeamIds[1]],
					Color.white
				);
				foreach (Overlay unlockedTeam in this.unlockedTeams) {
					unlockedTeam.Visibility = false;
				}
			}
		}

		// A first place in the race plays the position jingle once on entry.
		if (this.playerPlacement == 1) {
			Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndJinglePos);
		}
	}

	public override void OnExec( UI self, float time ) {}

	public override void OnGUIExec( UI self, float time ) {
		// While a popup is in front, buttons still draw, but clicks are ignored by the !popupOn
		// checks. The screen is then dimmed at the end of this method.
		bool popupOn = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null;

		// The race headings show during steps 0 to 2; from step 3 on, the reward title replaces
		// them.
		if (this.step >= 1 && this.step < 3) {
			GUI.Label(new Rect(6.0f, 212.0f, 291.0f, 23.0f), "RACE RANK", "HeaderTitle");
		}
		if (this.step < 3) {
			GUI.Label(new Rect(6.0f, 104.0f, 291.0f, 23.0f), ElbetiaOffgame.Instance.PrevCurrentRaceName, "HeaderTitle");
			GUI.Label(new Rect(6.0f, 127.0f, 291.0f, 11.0f),
				!ElbetiaOffgame.Instance.RaceOfTheWeek ? "RACE " + (ElbetiaOffgame.Instance.PrevCurrentRace + 1) + "/" + ElbetiaOffgame.NumChampionshipRaces : "RACE OF THE WEEK", "HeaderTitleSmall"
			);
		}
		else {
			GUI.Label(new Rect(6.0f, 119.0f, 291.0f, 23.0f), "CHAMPIONSHIP\nREWARD", "HeaderTitle");
		}
		GUI.Box(new Rect(18.0f, 146.0f, 52.0f, 52.0f), string.Empty, "GrayFrame");
		GUI.Label(new Rect(70.0f, 146.0f, 162.0f, 40.0f), ElbetiaOffgame.Instance.PlayerPilot.name + "\n" + ElbetiaOffgame.Instance.PlayerTeamName, "HeaderTitle");
		if (this.step >= 2 && this.step < 3 && !ElbetiaOffgame.Instance.RaceOfTheWeek) {
			GUI.Label(new Rect(484.0f, 212.0f, 291.0f, 37.0f), "CHAMPIONSHIP\nRANK", "HeaderTitle");
		}

		ElbetiaUI ui = TestGame.Instance.UI as ElbetiaUI;
		int prevRace = ElbetiaOffgame.Instance.PrevCurrentRace;
		string bestLapTime;
		// float.MaxValue marks a previous race with no recorded best lap, which is shown as
		// dashes.
		if (ui.BestLapTime[prevRace] == float.MaxValue)
			bestLapTime = "--:--:--";
		else
			bestLapTime = StringUtils.MillisecondsToTime(ui.BestLapTime[prevRace], true);
		// The race of the week shows times and the average speed rounded to a whole number. The
		// championship instead shows the cash breakdown from saved cash through the sponsor
		// winnings to the available total.
		if (this.step >= 0 && this.step < 3) {
			if (ElbetiaOffgame.Instance.RaceOfTheWeek) {
				GUI.Label(new Rect(518.0f, 115.0f, 100.0f, 14.0f), "Best Lap Time", "LabelWhite");
				GUI.Label(new Rect(675.0f, 115.0f, 80.0f, 14.0f), bestLapTime, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 130.0f, 100.0f, 14.0f), "Total Time", "LabelWhite");
				GUI.Label(new Rect(675.0f, 130.0f, 80.0f, 14.0f), ui.Time, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 155.0f, 100.0f, 14.0f), "Average Speed", "LabelWhite");
				GUI.Label(new Rect(675.0f, 155.0f, 80.0f, 14.0f),
					Mathf.RoundToInt(ElbetiaOffgame.Instance.AverageSpeed) + " Mph",
					"LabelWhiteRight"
				);
			}
			else {
				GUI.Label(new Rect(518.0f, 115.0f, 100.0f, 14.0f), "Best Lap Time", "LabelWhite");
				GUI.Label(new Rect(675.0f, 115.0f, 80.0f, 14.0f), bestLapTime, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 140.0f, 100.0f, 14.0f), "Saved Cash", "LabelWhite");
				GUI.Label(new Rect(675.0f, 140.0f, 80.0f, 14.0f), "$ " + ElbetiaOffgame.Instance.PrevAvailableCash, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 155.0f, 200.0f, 14.0f), "Side Sponsor Winnings", "LabelWhite");
				GUI.Label(new Rect(675.0f, 155.0f, 80.0f, 14.0f), "$ " + ElbetiaOffgame.Instance.PersonalSponsorCash, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 170.0f, 200.0f, 14.0f), "Main Sponsor Winnings", "LabelWhite");
				GUI.Label(new Rect(675.0f, 170.0f, 80.0f, 14.0f), "$ " + ElbetiaOffgame.Instance.TeamSponsorCash, "LabelWhiteRight");
				GUI.Label(new Rect(518.0f, 187.0f, 120.0f, 14.0f), "AVAILABLE CASH", "LabelWhite");
				GUI.Label(new Rect(675.0f, 187.0f, 80.0f, 14.0f), "$ " + ElbetiaOffgame.Instance.AvailableCash, "LabelWhiteRight");
			}
		}

		// Column x positions for the left race table and the right championship table. Rows start
		// at y 255 for headers and are spaced 15 apart, so the first data row is at 270.
		int top = 255;
		int rankLeft = 14;
		int pilotLeft = 48;
		int timeLeft = 160;
		int pointsLeft = 242;
		int rankLeft2 = 493;
		int pilotLeft2 = 527;
		int pointsLeft2 = 714;
		int placement = 1;
		// Each vehicle row shows its 1-based position and GetPlacementPoints for that position,
		// for example row 2 at y 285. The player's row uses the orange styles.
		if (this.step >= 1 && this.step < 3) {
			// An empty list from the manager leaves the array cached on an earlier frame in use.
			if (TestGame.Instance.VehiclesManager.VehiclesByPosition.Length > 0) {
				this.vehiclesByPos = TestGame.Instance.VehiclesManager.VehiclesByPosition;
			}
			GUI.Label(new Rect(rankLeft, top, 20.0f, 14.0f), "RANK", "Header");
			GUI.Label(new Rect(pilotLeft, top, 102.0f, 14.0f), "PILOT", "Header");
			GUI.Label(new Rect(timeLeft, top, 86.0f, 14.0f), "TIME", "Header");
			if (!ElbetiaOffgame.Instance.RaceOfTheWeek)
				GUI.Label(new Rect(pointsLeft, top, 32.0f, 14.0f), "POINTS", "Header");
			top += 15;

			foreach (ElbetiaVehicle veh in this.vehiclesByPos) {
				ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilot(veh.pilotId);
				int points = ElbetiaOffgame.Instance.GetPlacementPoints(placement);
				GUI.Label(new Rect(rankLeft, top, 20.0f, 14.0f), placement.ToString(), !pilot.isPlayer ? "LabelWhiteRight" : "LabelOrangeRight");
				GUI.Label(new Rect(pilotLeft, top, 102.0f, 14.0f), pilot.name, !pilot.isPlayer ? "LabelWhite" : "LabelOrange");
				GUI.Label(new Rect(timeLeft, top, 86.0f, 14.0f), StringUtils.MillisecondsToTime(veh.RaceData.RaceTime, true), !pilot.isPlayer ? "LabelWhite" : "LabelOrange");
				if (!ElbetiaOffgame.Instance.RaceOfTheWeek)
					GUI.Label(new Rect(pointsLeft, top, 32.0f, 14.0f), points.ToString(), !pilot.isPlayer ? "LabelWhiteRight" : "LabelOrangeRight");
				top += 15;
				++placement;
			}
		}
		else if (this.step >= 3) {
			// Championship rank maps to a message: 1 is champion, 2 to 3 nice, 4 not so bad, 5 to
			// 6 good enough, 7 to 8 below average, 9 to 10 can do better, and 11 or more needs
			// practice.
			string placeStr = string.Empty;
			if (this.champPlacement < 2) {
				placeStr = "You're the champion!";
			}
			else {
				if (this.champPlacement < 4) {
					placeStr = "Nice placement!";
				}
				else {
					if (this.champPlacement < 5) {
						placeStr = "Not so bad!";
					}
					else {
						if (this.champPlacement < 7) {
							placeStr = "Good enough";
						}
						else {
							if (this.champPlacement < 9) {
								placeStr = "Below average";
							}
							else {
								if (this.champPlacement < 11) {
									placeStr = "You can do better";
								}
								else {
									placeStr = "You still need practice";
								}
							}
						}
					}
				}
			}
			string rankStr;
			// Ranks other than 1 to 3 get a "th" suffix, so rank 4 reads "4th".
			switch (this.champPlacement) {
			case 1:
				rankStr = "1st";
				break;
			case 2:
				rankStr = "2nd";
				break;
			case 3:
				rankStr = "3rd";
				break;
			default:
				rankStr = this.champPlacement + "th";
				break;
			}
			GUI.Label(new Rect(18.0f, 222.0f, 760.0f, 33.0f), placeStr, "LabelBigOrange");
			GUI.Label(new Rect(135.0f, 290.0f, 180.0f, 160.0f), rankStr, "ChampRank");
			if (ElbetiaOffgame.Instance.NewTeamAvailable) {
				GUI.Label(new Rect(166.0f, 462.0f, 85.0f, 33.0f), "NEW TEAMS UNLOCKED!", "LabelOrange");
			}
		}

		// The championship table stays from step 2 on, through the reward view, and is skipped
		// entirely for the race of the week.
		if (this.step >= 2 && !ElbetiaOffgame.Instance.RaceOfTheWeek) {
			top = 255;
			GUI.Label(new Rect(rankLeft2, top, 20.0f, 14.0f), "RANK", "Header");
			GUI.Label(new Rect(pilotLeft2, top, 102.0f, 14.0f), "PILOT", "Header");
			GUI.Label(new Rect(pointsLeft2, top, 32.0f, 14.0f), "POINTS", "Header");
			top += 15;
			placement = 1;
			for (; placement <= ElbetiaOffgame.NumPilots; ++placement) {
				ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilotByChampionshipRank(placement);
				GUI.Label(new Rect(rankLeft2, top, 20.0f, 14.0f), placement.ToString(), !pilot.isPlayer ? "LabelWhiteRight" : "LabelOrangeRight");
				GUI.Label(new Rect(pilotLeft2, top, 102.0f, 14.0f), pilot.name, !pilot.isPlayer ? "LabelWhite" : "LabelOrange");
				GUI.Label(new Rect(pointsLeft2, top, 32.0f, 14.0f), pilot.points.ToString(), !pilot.isPlayer ? "LabelWhiteRight" : "LabelOrangeRight");
				top += 15;
			}
		}
		// Steps advance on their own only up to 2, each more than 2.0 after the last change. If
		// entry was at time 10, step 1 arrives just past 12, and step 2 about 2.0 later because
		// rewardShowTime is reset on each advance.
		if (this.step < 2 && this.rewardShowTime > 0.0 && Singleton<Game>.Instance.TimeSource.TotalTime > this.rewardShowTime + 2.0) {
			++this.step;
			if (this.step == 1) {
				for (int i = 0; i < 3; ++i) {
					this.raceRankBgs[i].Visibility = true;
				}
				this.raceRankHeader.Visibility = true;
			}
			if (this.step == 2 && !ElbetiaOffgame.Instance.RaceOfTheWeek) {
				for (int i = 0; i < 3; ++i) {
					this.champRankBgs[i].Visibility = true;
				}
				this.champRankHeader.Visibility = true;
			}
			this.rewardShowTime = Singleton<Game>.Instance.TimeSource.TotalTime;
		}
		// Continue becomes available once the last automatic table is showing: step 2 for a
		// championship race, or step 1 for the race of the week, which has no championship table.
		if ( (!ElbetiaOffgame.Instance.RaceOfTheWeek && 2 <= this.step) || (ElbetiaOffgame.Instance.RaceOfTheWeek && 1 <= this.step) ) {
			if (GUI.Button(new Rect(559.0f, 522.0f, 219.0f, 60.0f), string.Empty, "Continue") && !popupOn) {
				ElbetiaOffgame.Instance.PlayClick();
				// After this increment, the race of the week leaves at once, and a championship
				// with CurrentRace other than -1 starts the next level. When CurrentRace is -1,
				// the first click, reaching step 3, shows the reward view, and the next click,
				// reaching step 4, ends the championship.
				++this.step;
				if (ElbetiaOffgame.Instance.RaceOfTheWeek) {
					ElbetiaOffgame.Instance.EndRaceOfTheWeek();
					ElbetiaOffgame.Instance.Run();
					ElbetiaOffgame.Instance.UI.State = StartPage.Instance;
				}
				else {
					if (ElbetiaOffgame.Instance.CurrentRace == -1) {
						if (this.step == 4) {
							ElbetiaOffgame.Instance.Run();
							ElbetiaOffgame.Instance.EndChampionship();
							ElbetiaOffgame.Instance.UI.State = StartPage.Instance;
						}
						else {
							this.rewardRaceBgs[2].Visibility = false;
							this.rewardRaceBgs[3].Visibility = false;
							this.raceRankHeader.Visibility = false;
							this.champRankHeader.Visibility = false;
							this.champImg.Visibility = true;
							this.colorStripes.Visibility = true;
							// The number of stars shown is GetTeamDiff for the player's team,
							// which must not exceed the three overlays created.
							for (int i = 0; i < ElbetiaOffgame.Instance.GetTeamDiff(ElbetiaOffgame.Instance.PlayerPilot.teamId); ++i) {
								this.silverStars[i].Visibility = true;
							}
							// The array is null when no new team ids were reported on entry.
							if (this.unlockedTeams != null) {
								foreach (Overlay unlockedTeam in this.unlockedTeams) {
									unlockedTeam.Visibility = true;
								}
							}
						}
					}
					else {
						ElbetiaOffgame.Instance.Run();
						ElbetiaOffgame.Instance.StartLevel();
					}
				}
			}
		}
		if (!popupOn) return;

		Color prevColor = GUI.color;
		// A half-transparent black box dims the whole screen. For the help popup, a second box
		// darkens its area and a header box is drawn, and the saved colour is restored before that
		// header box so it is not tinted.
		GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		GUI.Box(new Rect(0.0f, 0.0f, Screen.width, Screen.height), string.Empty);
		if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name) {
			GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
			GUI.Box(new Rect(100.0f, 142.0f, 600.0f, 298.0f), string.Empty);
		}
		GUI.color = prevColor;

		if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name) {
			GUI.Box(new Rect(150.0f, 142.0f, 291.0f, 38.0f), string.Empty, "BoxHeader");
			return;
		}
	}

	/// <summary>
	/// Destroys every overlay created in OnEnter. The optional groups are null-checked because they
	/// are built only when CurrentRace was -1 on entry. The sound flag is restored last.
	/// </summary>
	public override void OnExit( UI self, float time ) {
		foreach (Overlay bg in this.rewardRaceBgs) {
			bg.Destroy();
		}
		this.rewardRaceBgs = null;
		foreach (Overlay bg in this.raceRankBgs) {
			bg.Destroy();
		}
		this.raceRankBgs = null;
		foreach (Overlay bg in this.champRankBgs) {
			bg.Destroy();
		}
		this.champRankBgs = null;
		this.rewardRaceHeader.Destroy();
		this.raceRankHeader.Destroy();
		this.champRankHeader.Destroy();
		this.champRankHeader = this.raceRankHeader = this.rewardRaceHeader = null;
		this.helmet.Destroy();
		this.helmet = null;
		if (this.champImg != null) {
			this.champImg.Destroy();
			this.champImg = null;
		}
		if (this.colorStripes != null) {
			this.colorStripes.Destroy();
			this.colorStripes = null;
		}
		if (this.silverStars != null) {
			foreach (Overlay silverStar in this.silverStars) {
				silverStar.Destroy();
			}
			this.silverStars = null;
		}
		if (this.unlockedTeams != null) {
			foreach (Overlay unlockedTeam in this.unlockedTeams) {
				unlockedTeam.Destroy();
			}
			this.unlockedTeams = null;
		}
		Singleton<SoundsManager>.Instance.SoundsActive = this.prevSoundsOn;
	}
}
