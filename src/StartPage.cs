/*
 * Runs the title screen state. OnEnter builds the logo and background overlays, plus a new-track
 * badge when the race of the week has not been played. OnGUIExec shows the player's weekly record
 * and offers a new championship, continuing one, or the race of the week, each click switching
 * state or starting a level. The small logos of ElbetiaUI are hidden while this state is active
 * and shown again in OnExit.
 */
using UnityEngine;

internal class StartPage : UI.StateType {

	/// <summary>
	/// A single shared instance is reused, so OnEnter resets newTrack on every entry.
	/// </summary>
	public static StartPage Instance = new StartPage();

	protected Overlay logoBig1;
	protected Overlay logoBig2;
	protected Overlay logoBig3;
	protected Overlay bg;
	protected Overlay newTrack;

	protected bool rotwPlayed;
	protected int rotwBestPlacement;
	protected float rotwBestLapTime;

	public override void OnEnter( UI self, float time ) {
		(self as ElbetiaUI).SmallLogos.Visibility = false;
		OverlaysBatch fg = ElbetiaOffgame.Instance.UI.GetBatch("offgame_2");
		this.logoBig1 = new Overlay(fg, Matrix4x4.identity,
			new Rect(257.0f, 44.0f, 297.0f, 77.0f), new Rect(0.0f, 62.0f, 297.0f, 77.0f),
			Color.white
		);
		this.logoBig2 = new Overlay(fg, Matrix4x4.identity,
			new Rect(108.0f, 151.0f, 512.0f, 241.0f), new Rect(0.0f, 169.0f, 512.0f, 241.0f),
			Color.white
		);
		this.logoBig3 = new Overlay(fg, Matrix4x4.identity,
			new Rect(620.0f, 172.0f, 67.0f, 169.0f), new Rect(312.0f, 0.0f, 67.0f, 169.0f),
			Color.white
		);
		// The whole 1024 square atlas region is stretched onto the 800 by 600 screen area.
		this.bg = new Overlay(
			ElbetiaOffgame.Instance.UI.GetBatch("startpage"),
			Matrix4x4.identity,
			new Rect(0.0f, 0.0f, 800.0f, 600.0f),
			new Rect(0.0f, 0.0f, 1024.0f, 1024.0f),
			Color.white
		);
		this.newTrack = null;

		// GetROTWPlayed also fills the record fields, and the new-track badge is added only when
		// the race has not been played.
		this.rotwPlayed = ElbetiaOffgame.Instance.GetROTWPlayed(out this.rotwBestPlacement, out this.rotwBestLapTime);
		if (!this.rotwPlayed) {
			this.newTrack = new Overlay(
				ElbetiaOffgame.Instance.UI.GetBatch("offgame_1"),
				Matrix4x4.identity,
				new Rect(581.0f, 384.0f, 107.0f, 107.0f),
				new Rect(405.0f, 201.0f, 107.0f, 107.0f),
				Color.white
			);
		}
	}

	public override void OnExec( UI self, float time ) {}

	public override void OnGUIExec( UI self, float time ) {
		bool hide = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null;

		if (this.rotwPlayed) {
			string placeStr;
			// A negative best lap time is shown as dashes; placements other than 1 to 3 get "th",
			// such as "5th".
			string timeStr = this.rotwBestLapTime >= 0 ? StringUtils.MillisecondsToTime(this.rotwBestLapTime, true) : "--:--:--";
			switch (this.rotwBestPlacement) {
			case 1:
				placeStr = "1st";
				break;
			case 2:
				placeStr = "2nd";
				break;
			case 3:
				placeStr = "3rd";
				break;
			default:
				placeStr = this.rotwBestPlacement + "th";
				break;
			}
			GUI.Label(new Rect(423.0f, 525.0f, 180.0f, 13.0f), "Your record:", "LabelMidLeft");
			GUI.Label(new Rect(423.0f, 540.0f, 180.0f, 13.0f), "POS: " + placeStr + " BEST LAP: " + timeStr , "LabelMidLeft");

			string nextDate;
			if (ElbetiaOffgame.Instance.GetNextROTWDate(out nextDate)) {
				GUI.Label(new Rect(423.0f, 555.0f, 180.0f, 13.0f), "Next track on " + nextDate , "LabelMidLeft");
			}
		}

		// When CurrentRace is above -1, a confirm popup appears instead of a new championship
		// starting at once. Clicks are ignored while any popup is in front.
		if (GUI.Button(new Rect(125.0f, 440.0f, 231.0f, 84.0f), string.Empty, "NewChamp") && !hide) {
			ElbetiaOffgame.Instance.PlayClick();
			if (ElbetiaOffgame.Instance.CurrentRace > -1)
				ElbetiaOffgame.Instance.UI.ShowConfirmPopup();
			else {
				ElbetiaOffgame.Instance.NewChampionship();
				ElbetiaOffgame.Instance.ShufflePilotSponsors();
				ElbetiaOffgame.Instance.UI.State = ChoosePilot.Instance;
			}
		}
		// This button is drawn only when CurrentRace is above -1. A PlayerId of -1 sends the
		// player to pilot choice before any level starts.
		if (ElbetiaOffgame.Instance.CurrentRace > -1 && GUI.Button(new Rect(100.0f, 524.0f, 218.0f, 69.0f), string.Empty, "ContinueChamp") && !hide) {
			ElbetiaOffgame.Instance.PlayClick();
			if (ElbetiaOffgame.Instance.PlayerId > -1) {
				ElbetiaOffgame.Instance.RefreshAllPilotTextures();
				ElbetiaOffgame.Instance.StartLevel();
			}
			else {
				ElbetiaOffgame.Instance.UI.State = ChoosePilot.Instance;
			}
		}
		if (GUI.Button(new Rect(418.0f, 438.0f, 290.0f, 90.0f), string.Empty, "RaceWeek") && !hide) {
			ElbetiaOffgame.Instance.PlayClick();
			ElbetiaOffgame.Instance.BeginRaceOfTheWeek();
			ElbetiaOffgame.Instance.UI.State = ChoosePilot.Instance;
		}
	}

	/// <summary>
	/// Destroys the overlays built in OnEnter; newTrack is null-checked because it exists only when
	/// the race of the week was unplayed.
	/// </summary>
	public override void OnExit( UI self, float time ) {
		this.bg.Destroy();
		this.bg = null;
		this.logoBig1.Destroy();
		this.logoBig2.Destroy();
		this.logoBig3.Destroy();
		this.logoBig3 = this.logoBig2 = this.logoBig1 = null;
		if (this.newTrack != null) {
			this.newTrack.Destroy();
			this.newTrack = null;
		}
		(self as ElbetiaUI).SmallLogos.Visibility = true;
	}
}
