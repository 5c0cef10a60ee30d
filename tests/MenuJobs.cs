using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu's jobs, driven as a player: clicks on what the screen shows, typed text and game time.
/// Most menu buttons draw no text, only their style (NewChamp, Continue, GO...).
/// </summary>
public class MenuJobs
{
	static Host.Drawn Button(string style)
	{
		return Host.Screen.FindLast(d => d.Kind == "button" && d.Style == style);
	}

	static void Press(string style)
	{
		Host.Drawn b = Button(style);
		Assert.True(b != null, "no " + style + " button in:\n" + Host.ScreenText());
		Tap(b.Rect.x + b.Rect.width / 2, b.Rect.y + b.Rect.height / 2);
	}

	static void Tap(float x, float y)
	{
		Host.Click(x, y);
		Host.Run(0.1f);
	}

	// What the last frame drew with its top-left corner there.
	static Host.Drawn At(string kind, float x, float y)
	{
		return Host.Screen.FindLast(d => d.Kind == kind && d.Rect.x == x && d.Rect.y == y);
	}

	static string TextAt(float x, float y)
	{
		Host.Drawn d = Host.Screen.FindLast(e => e.Kind != "image" && e.Rect.x == x && e.Rect.y == y);
		return d == null ? null : d.Text;
	}

	static bool Image(float x, float y, float w, float h)
	{
		return Host.Screen.Exists(d => d.Kind == "image" && d.Rect.x == x && d.Rect.y == y && d.Rect.width == w && d.Rect.height == h);
	}

	static void Has(params string[] texts)
	{
		foreach (string t in texts)
			Assert.True(Play.Shows(t), "no " + t + " in:\n" + Host.ScreenText());
	}

	static ElbetiaOffgame Game { get { return ElbetiaOffgame.Instance; } }

	static VehicleRaceData Player { get { return RacingGame.Instance.PlayerVehicle.GetComponent<VehicleRaceData>(); } }

	// A new player starts a championship with the first driver of TEAM GLORY: the briefing of race 1.
	static void StartChampionship()
	{
		Play.Start();
		Press("NewChamp");
		Press("Continue");
		Host.Run(1f);
	}

	// From the briefing: GO, then SKIP QUALIFICATION and YES, to the starting grid.
	static void SkipToGrid()
	{
		Press("GO");
		Host.Run(0.5f);
		Play.Click("SKIP QUALIFICATION");
		Play.Click("YES");
	}

	// In the race: the player's car crosses the line (START), a second later it crosses it on every
	// lap until the last, as the finish line's check does.
	static void EndRace()
	{
		Host.Run(1f);
		Player.NextLap(RacingGame.Instance.laps);
		Host.Run(1f);
		while (!Player.RaceEnded)
			Player.NextLap(RacingGame.Instance.laps);
		Host.Run(0.1f);
	}

	// Six-digit lap times of the grid's rows, top to bottom.
	static List<string> GridTimes()
	{
		List<string> times = new List<string>();
		for (int row = 0; row < ElbetiaOffgame.NumPilots; ++row)
			times.Add(TextAt(160, 155 + row * 15));
		return times;
	}

	[Fact]
	public void StartPageShowsTheRecordOfThisWeeksRace()
	{
		Play.Start();
		Assert.NotNull(Button("NewChamp"));
		Assert.NotNull(Button("RaceWeek"));
		Assert.Null(Button("ContinueChamp"));
		Assert.True(Image(581, 384, 107, 107), "new-track badge");
		Assert.False(Play.Shows("Your record:"));

		// A record of week 0 (the default dates' week), as the game saves it.
		PlayerPrefs.SetInt("rotwPlayed0", 1);
		PlayerPrefs.SetInt("rotwAbsWeek0", 0);
		PlayerPrefs.SetInt("rotwBestPlacement0", 2);
		PlayerPrefs.SetFloat("rotwBestLapTime0", 85.43f);
		Play.Restart();
		Has("Your record:", "POS: 2nd BEST LAP: 01:25:43", "Next track on 07/05/2011");
		Assert.False(Image(581, 384, 107, 107));

		// Twelve weeks on the slot is reused: last cycle's record is dropped.
		Play.Restart("beginDate=110628", "todayDate=110920");
		Assert.False(Play.Shows("Your record:"));
		Assert.True(Image(581, 384, 107, 107));
	}

	[Fact]
	public void NewChampionshipOverARunningOneAsksFirst()
	{
		Play.Start();
		Press("NewChamp");
		Has("CHOOSE TEAM");
		Host.Type(150, 371, "Ann Driver");
		Press("Continue");
		Play.Restart();

		Assert.NotNull(Button("ContinueChamp"));
		Press("NewChamp");
		Has("ARE YOU SURE?");
		Play.Click("NO");
		Assert.False(Play.Shows("ARE YOU SURE?"));
		Assert.False(Play.Shows("CHOOSE TEAM"));
		Assert.Equal(2, Game.PlayerId);
		Assert.Equal("Ann Driver", Game.PlayerPilot.name);

		Press("NewChamp");
		Play.Click("YES");
		Has("CHOOSE TEAM");
		Assert.Equal("Dave Wilson", At("textfield", 70, 358).Text);
		Assert.Equal(-1, Game.PlayerId);
		Assert.Equal(0, Game.CurrentRace);
	}

	[Fact]
	public void PilotChoiceCyclesTeamsLocksRenamesAndSelects()
	{
		Play.Start();
		Press("NewChamp");
		Has("TEAM GLORY", "EASY MODE");
		Assert.NotNull(Button("Continue"));
		Assert.True(Image(99, 287, 17, 16) && Image(117, 287, 17, 16) && Image(135, 287, 17, 16), "difficulty stars");
		Assert.False(Image(544, 297, 17, 16));

		Press("Next");
		Has("TEAM FLOWERS");
		Press("Next");
		Has("TEAM TREAD", "MEDIUM MODE", "Finish a championship", "to unlock");
		Assert.Null(Button("Continue"));
		Assert.True(Image(460, 250, 220, 91) && Image(544, 297, 17, 16) && Image(580, 297, 17, 16), "unlock panel and stars");
		Press("Prev");
		Press("Prev");
		Press("Prev");
		Has("TEAM CORSAIR", "HARD MODE", "to unlock");
		Press("Next");
		Has("TEAM GLORY");
		Assert.False(Image(460, 250, 220, 91));

		// The other driver: his name becomes the text field, limited to 13 letters.
		Press("OrangeFrame");
		Assert.Equal("Dave Wilson", At("label", 70, 358).Text);
		Assert.Equal("Leo Monte", At("textfield", 70, 417).Text);
		Host.Type(150, 430, "Alexandra Longname");
		Host.Run(0.1f);
		Assert.Equal("Alexandra Lon", At("textfield", 70, 417).Text);

		// His car's tip; the page's buttons wait while it shows.
		Press("Help");
		Has("Car Setup: DRIFT");
		Press("Continue");
		Has("CHOOSE DRIVER");
		Play.Click("PLAY");
		Assert.False(Play.Shows("Car Setup: DRIFT"));

		Press("Continue");
		Assert.False(Play.Shows("CHOOSE TEAM"));
		Assert.Equal(3, Game.PlayerId);
		Assert.Equal("Alexandra Lon", PlayerPrefs.GetString("pilot_1_1_name", null));
	}

	[Fact]
	public void LoadingPageShowsProgressThenTheBriefing()
	{
		Play.Start();
		Press("NewChamp");
		Host.Drawn go = Button("Continue");
		Host.Click(go.Rect.x + 10, go.Rect.y + 10);
		List<int> shown = new List<int>();
		for (int frame = 0; frame < 120 && !Play.Shows("WELCOME TO"); ++frame)
		{
			Host.Drawn label = Play.Find("Loading...\n");
			if (label != null)
			{
				Assert.True(Play.Shows("PIT STOP: restores NITRO, TIRES, DAMAGE, FUEL"));
				shown.Add(int.Parse(label.Text.Substring(11).TrimEnd('%')));
			}
			Host.Frame();
		}
		Assert.True(shown.Count >= 2, "progress shown " + shown.Count + " times");
		for (int i = 1; i < shown.Count; ++i)
			Assert.True(shown[i] >= shown[i - 1], "progress " + string.Join(",", shown));
		Assert.True(shown[shown.Count - 1] > shown[0]);
		Has("WELCOME TO FLORIDA!", "RACE 1/12");
		Assert.Equal("level1_florida_city", Application.loadedLevelName);
	}

	[Fact]
	public void BriefingShowsTheRaceAndItsCalendarThenGoesToQualify()
	{
		Play.Start();
		PlayerPrefs.SetInt("playerId", 2);
		PlayerPrefs.SetInt("currentRace", 3);
		Play.Restart();
		Press("ContinueChamp");
		Host.Run(1f);

		Has("RACE 4/12", "WELCOME TO LOUISIANA!", "CALENDAR", "Prepare to qualify!");
		for (int r = 0; r < 12; ++r)
			Assert.Equal(Game.GetRaceName(r), TextAt(3 + r * 61, r % 2 != 0 ? 455 : 471));
		Assert.True(Image(64 + 3 * 61 - 19, 421, 41, 38), "calendar arrow on race 4");
		Assert.False(SoundsManager.Instance.SoundsActive);
		Assert.Single(RacingGame.Instance.Vehicles, v => v.active);
		Assert.True(Player.gameObject.active);

		Press("GO");
		Has("GET READY TO QUALIFY", "LOUISIANA", "Dave Wilson\nTEAM GLORY", "SKIP QUALIFICATION");
		Assert.False(Play.Shows("WELCOME TO"));
		Assert.True(SoundsManager.Instance.SoundsActive);
	}

	[Fact]
	public void SkippingQualifyingPutsThePlayerLastOnTheGrid()
	{
		StartChampionship();
		Press("GO");
		Host.Run(0.5f);

		Play.Click("SKIP QUALIFICATION");
		Has("SKIP QUALIFICATION?");
		Assert.True(TestGame.Instance.TimeSource.IsPaused);
		Play.Click("NO");
		Assert.False(Play.Shows("SKIP QUALIFICATION?"));
		Assert.False(TestGame.Instance.TimeSource.IsPaused);
		Assert.False(Play.Shows("STARTING GRID"));

		Play.Click("SKIP QUALIFICATION");
		Play.Click("YES");
		Has("STARTING GRID");
		Assert.False(TestGame.Instance.TimeSource.IsPaused);
		Assert.Equal("Dave Wilson", TextAt(44, 320));
		Assert.Equal("LabelOrange", At("label", 44, 320).Style);
		Assert.Equal("--:--:--", TextAt(160, 320));
		Assert.Null(Play.Find("MENU"));
		// The car goes on round by itself: crossing the line while the grid shows changes nothing.
		Host.Run(60f);
		Assert.Equal("Dave Wilson", TextAt(44, 320));
		Assert.Equal("--:--:--", TextAt(160, 320));
	}

	[Fact]
	public void StartingGridRanksTheQualifyingLapsAndLeadsToTheGarage()
	{
		StartChampionship();
		Press("GO");
		// The car rolls over the line by itself: the lap starts.
		for (int i = 0; i < 50 && Player.Lap < 1; ++i)
			Host.Run(0.1f);
		Assert.Equal(1, Player.Lap);
		Host.Run(2.6f);	// past the START message, which holds the page's buttons
		Player.NextLap(RacingGame.Instance.laps);
		Host.Run(0.1f);

		Has("STARTING GRID");
		Assert.Equal("Dave Wilson", TextAt(44, 155));
		Assert.Equal("LabelOrange", At("label", 44, 155).Style);
		Assert.Equal(StringUtils.MillisecondsToTime(Player.LastLapTime, true), TextAt(160, 155));
		List<string> times = GridTimes();
		for (int i = 1; i < times.Count; ++i)
			Assert.True(string.CompareOrdinal(times[i - 1], times[i]) <= 0, string.Join(" ", times));
		for (int row = 1; row < ElbetiaOffgame.NumPilots; ++row)
			Assert.Equal("LabelWhite", At("label", 44, 155 + row * 15).Style);

		Press("Continue");
		Has("SPONSORS", "POWERUPS");
		Press("Continue");
		Host.Run(0.5f);
		Has("GET READY TO RACE");
		Assert.Equal(1, Player.Position);
		Assert.Equal("1", TextAt(616, 72));
	}

	[Fact]
	public void GarageSponsorsPowerupsAndCash()
	{
		StartChampionship();
		PlayerPrefs.SetInt("availableCash", 20000);
		Play.Restart();
		Press("ContinueChamp");
		Host.Run(1f);
		SkipToGrid();
		Press("Continue");

		Has("SPONSORS", "Lollipop pays $6000 for each race run.");
		// TEAM GLORY is the team Indemity wants beaten: its own driver beats his teammate.
		Has("Indemity pays $10000 if you place higher than your teammate");
		Assert.Equal("$ 20000", TextAt(133, 526));
		Tap(250, 170);
		Has("Workshop pays $10000 if you place higher than team Flowers");
		Tap(30, 286);
		Has("Orangeade pays $20000 if you win the race.");

		// Powerup i's tile is at (19 + 130 * (i % 6), 409 + 57 * (i / 6)), 108x52.
		Func<int, string> price = i => TextAt(19 + 130 * (i % 6), 440 + 57 * (i / 6));
		Action<int> tile = i => Tap(19 + 130 * (i % 6) + 54, 409 + 57 * (i / 6) + 26);
		tile(0);
		Assert.Equal("EQUIPPED", price(0));
		Assert.Equal("$ 18000", TextAt(133, 526));
		tile(1);	// the same group: it takes the place of the first
		Assert.Equal("$ 2000", price(0));
		Assert.Equal("EQUIPPED", price(1));
		Assert.Equal("$ 16000", TextAt(133, 526));
		tile(9);
		tile(2);
		Assert.Equal("$ 2000", TextAt(133, 526));
		// GASOLINE PLUS costs more than is left: no button, a ghost name.
		Assert.Null(At("button", 669, 409));
		Assert.Equal("PowerupLabelGhost", At("label", 671, 411).Style);
		tile(5);
		Assert.Equal("$ 5000", price(5));
		tile(1);
		Assert.Equal("$ 4000", price(1));
		Assert.Equal("$ 6000", TextAt(133, 526));
		Assert.NotNull(At("button", 669, 409));

		// Back to the menu: the powerups are given back, the sponsors kept.
		Play.Click("MENU");
		Assert.NotNull(Button("ContinueChamp"));
		Assert.Equal(20000, Game.AvailableCash);
		Assert.False(Game.GetPowerUp(9).equipped || Game.GetPowerUp(2).equipped);
		Assert.Equal(1, PlayerPrefs.GetInt("pilot_1_0_sponsor0", -1));
		Assert.Equal(5, PlayerPrefs.GetInt("pilot_1_0_sponsor1", -1));
	}

	[Fact]
	public void LastRaceRewardEndsTheChampionshipAndUnlocksTeams()
	{
		StartChampionship();
		PlayerPrefs.SetInt("currentRace", 11);
		Play.Restart();
		Press("ContinueChamp");
		Host.Run(1f);
		Has("WELCOME TO NEVADA!");
		SkipToGrid();
		Press("Continue");
		Press("Continue");
		EndRace();

		Has("NEVADA", "RACE 12/12", "Saved Cash", "Side Sponsor Winnings", "AVAILABLE CASH");
		Assert.Equal("$ 0", TextAt(675, 140));
		Assert.Equal("$ 10000", TextAt(675, 155));	// Indemity: ahead of the teammate
		Assert.Equal("$ 6000", TextAt(675, 170));	// Lollipop
		Assert.Equal("$ 16000", TextAt(675, 187));
		Assert.Null(Button("Continue"));
		Host.Run(2.1f);
		Has("RACE RANK");
		Assert.Equal("Dave Wilson", TextAt(48, 270));
		Assert.Equal("12", TextAt(242, 270));
		Host.Run(2.1f);
		Has("CHAMPIONSHIP\nRANK");
		Assert.Equal("Dave Wilson", TextAt(527, 270));

		Press("Continue");
		Has("CHAMPIONSHIP\nREWARD", "You're the champion!", "1st", "NEW TEAMS UNLOCKED!");
		Assert.True(Image(46, 259, 63, 161), "cup");
		Assert.True(Image(507, 109, 103, 101) && !Image(589, 109, 103, 101), "one star: TEAM GLORY is easy");
		Assert.True(Image(16, 454, 68, 41) && Image(92, 454, 68, 41), "the unlocked teams' cars");

		Press("Continue");
		Assert.NotNull(Button("NewChamp"));
		Assert.Null(Button("ContinueChamp"));
		Assert.Equal(1, PlayerPrefs.GetInt("teamAvailable3", 0));
		Assert.Equal(1, PlayerPrefs.GetInt("teamAvailable5", 0));
		Assert.Equal(0, PlayerPrefs.GetInt("teamAvailable0", 0));

		Press("NewChamp");
		Has("You ranked 1st in the championship");
		Press("Next");
		Press("Next");
		Has("TEAM TREAD");
		Assert.NotNull(Button("Continue"));
		Assert.False(Play.Shows("to unlock"));
	}

	[Fact]
	public void SavedChampionshipContinuesAfterARestart()
	{
		Play.Start();
		Press("NewChamp");
		Press("OrangeFrame");
		Host.Type(150, 430, "Ann Driver");
		Press("Continue");
		Host.Run(1f);
		SkipToGrid();
		Press("Continue");
		Press("Continue");
		EndRace();
		Has("FLORIDA", "RACE 1/12");
		Play.Restart();

		Press("ContinueChamp");
		Host.Run(1f);
		Has("RACE 2/12", "WELCOME TO TEXAS!");
		Press("GO");
		Has("Ann Driver\nTEAM GLORY", "TEXAS");
		Assert.Equal(12, Game.PlayerPilot.points);
		Assert.Equal(16000, Game.AvailableCash);
	}

	[Fact]
	public void RaceOfTheWeekEndsWithItsRecordOnTheStartPage()
	{
		Play.Start("beginDate=110628", "todayDate=110705");
		Assert.True(Image(581, 384, 107, 107), "new-track badge");
		Press("RaceWeek");
		Has("CHOOSE TEAM");
		Press("Continue");
		Host.Run(1f);
		// Week 1's track, straight to qualifying.
		Has("GEORGIA", "RACE OF THE WEEK", "GET READY TO QUALIFY");
		Play.Click("SKIP QUALIFICATION");
		Play.Click("YES");
		Press("Continue");
		Has("GET READY TO RACE", "RACE OF THE WEEK");
		EndRace();

		Has("RACE OF THE WEEK", "Total Time", "Average Speed");
		Assert.False(Play.Shows("Saved Cash"));
		// Continue shows after 2 s, and takes clicks once the FINAL LAP message has gone (2.5 s).
		Host.Run(2.5f);
		Has("RACE RANK");
		Assert.False(Play.Shows("POINTS"));
		Press("Continue");

		float best = PlayerPrefs.GetFloat("rotwBestLapTime1", -1f);
		Has("Your record:", "POS: 1st BEST LAP: " + StringUtils.MillisecondsToTime(best, true), "Next track on 07/12/2011");
		Assert.False(Image(581, 384, 107, 107));
		Assert.Equal(1, PlayerPrefs.GetInt("rotwPlayed1", 0));
		Assert.False(Game.RaceOfTheWeek);
	}

	[Fact]
	public void MenuButtonReturnsToTheStartPage()
	{
		Play.Start();
		Assert.Null(Play.Find("MENU"));
		Press("NewChamp");
		Play.Click("MENU");
		Assert.NotNull(Button("NewChamp"));
		Assert.False(Play.Shows("CHOOSE TEAM"));

		// The championship stands, with no driver yet: CONTINUE asks for one.
		Press("ContinueChamp");
		Press("Continue");
		Host.Run(1f);
		Has("WELCOME TO FLORIDA!");
		Play.Click("MENU");
		Assert.NotNull(Button("ContinueChamp"));
		Assert.False(Play.Shows("WELCOME TO"));
		Assert.False(LevelRoot.IsValid);
		Assert.Equal(0, Game.CurrentRace);
	}

	[Fact]
	public void BitmapFontTextIsDrawnAsGlyphOverlays()
	{
		Play.Start();
		OverlaysBatch batch = Game.UI.GetBatch("offgame_1");
		BitmapFont font = new BitmapFont();
		font.AddCharacter('A', 2, 12, batch, new Rect(0, 0, 14, 16));
		font.AddCharacter('B', 0, 10, batch, new Rect(14, 0, 11, 16));
		BitmapFontText text = new BitmapFontText();
		text.Font = font;
		text.Position = new Vector2(100, 50);
		text.Text = "ABA";
		Host.Run(0.1f);
		// Each glyph is shifted left by its offset; the pen moves on by its width.
		Assert.True(Image(98, 50, 14, 16) && Image(110, 50, 11, 16) && Image(118, 50, 14, 16), Host.ScreenText());

		text.Text = "B";	// the glyphs left over are hidden
		Host.Run(0.1f);
		Assert.True(Image(100, 50, 11, 16));
		Assert.False(Image(98, 50, 14, 16) || Image(110, 50, 11, 16) || Image(118, 50, 14, 16));

		text.Visibility = false;
		Host.Run(0.1f);
		Assert.False(Image(100, 50, 11, 16));
		text.Position = new Vector2(200, 60);
		text.Visibility = true;
		Host.Run(0.1f);
		Assert.True(Image(200, 60, 11, 16));

		text.Destroy();
		Host.Run(0.1f);
		Assert.False(Image(200, 60, 11, 16));

		// A character the font lacks is skipped; a glyph of another batch takes an overlay there.
		font.AddCharacter('C', 0, 9, Game.UI.GetBatch("offgame_3"), new Rect(0, 0, 9, 16));
		text.Text = "A?C";
		Host.Run(0.1f);
		Assert.True(Image(198, 60, 14, 16) && Image(210, 60, 9, 16), Host.ScreenText());
		text.Text = "CA";
		Host.Run(0.1f);
		Assert.True(Image(200, 60, 9, 16) && Image(207, 60, 14, 16), Host.ScreenText());
		Assert.False(Image(198, 60, 14, 16) || Image(210, 60, 9, 16));
	}
}
