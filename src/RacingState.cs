/*
 * Drives the pre-start phase of a race or qualifying session as a UI state. OnEnter resets,
 * enables and freezes the vehicles, starts a camera fade-in and, when an OffGame singleton exists,
 * builds header overlays that OnGUIExec labels each GUI pass. OnExec fades the music out with the
 * camera fade, stops it when the fade ends and then runs a one-second countdown. GO releases the
 * overlays and unfreezes the vehicles, and OnExit releases them if still present, hides the
 * in-game UI and restores the music.
 */
using UnityEngine;

class RacingState : UI.StateType
{
	protected Overlay boxBg1;
	protected Overlay boxBg2;
	protected Overlay header;
	protected Overlay helmet;

	/// <summary>
	/// Selects qualifying or race mode, which changes which vehicles are enabled, the camera setup,
	/// the start label and when the message popup appears.
	/// </summary>
	public bool qualifications = false;

	protected ElbetiaUI ui;
	
	protected bool fadeInEnded;
	/// <summary>
	/// Set to 4 on entry and decremented once per countdown tick in OnExec until it reaches 0.
	/// </summary>
	protected int counter;
	/// <summary>
	/// TimeSource time at which the next countdown tick is due.
	/// </summary>
	protected float counterTimeStamp;
	
	/// <summary>
	/// Volume captured on entry (1 without OffGame), used to scale the fade-out and restored on
	/// exit.
	/// </summary>
	protected float musicVolume;

	public static RacingState Instance = new RacingState();

	public override void OnEnter (UI self, float time)
	{
		fadeInEnded = false;
		Singleton<GameCamera>.Instance.Fader.FadeIn(1f);
		// Captured before any fading so OnExec scales from the original level and OnExit can
		// restore it.
		musicVolume = (Singleton<OffGame>.IsValid ? ElbetiaOffgame.Instance.sndMusic.volume : 1f);
		counter = 4;

		TestGame.Instance.ResetVehicles();

		if (Singleton<OffGame>.IsValid)
		{
			TestGame.Instance.VehiclesManager.ResetVehiclesData();
		}

		if (qualifications && Singleton<OffGame>.IsValid)
		{
			ElbetiaOffgame.Instance.ResetPilotsGrid();
		}

		if (Singleton<OffGame>.IsValid)
		{
			OverlaysBatch batch1 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");
			OverlaysBatch batch3 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_3");

			// The overlays exist only with a valid OffGame; boxBg1 being non-null is the check
			// OnGUIExec, GO and OnExit use before touching them.
			boxBg1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6f,104f,400f,99f), new Rect(0f,74f,400f,99f), Color.white);
			boxBg2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6f,203f,400f,44f), new Rect(0f,74f,400f,44f), Color.white);
			header = new Overlay(batch1, Matrix4x4.identity, new Rect(6f,104f,291f,38f), new Rect(0f,276f,291f,38f), Color.white);
			helmet = new Overlay(batch3, Matrix4x4.identity, new Rect(25f,157f,37f,30f), ElbetiaOffgame.Instance.GetHelmetImgRect(ElbetiaOffgame.Instance.PlayerPilot), Color.white);
		}

		if (qualifications)
		{
			// In qualifying only vehicles whose VehicleRaceData has NotifyChanges set are enabled.
			foreach (GameObject obj in RacingGame.Instance.Vehicles)
				if (obj.GetComponent<VehicleRaceData>().NotifyChanges)
					RacingGame.Instance.EnableVehicle(obj);
				else
					RacingGame.Instance.DisableVehicle(obj);

			if (Singleton<OffGame>.IsValid && ElbetiaOffgame.Instance.CurrentRace == 0)
				ElbetiaOffgame.Instance.ResetPilotTextures();
		}
		else
		{
			foreach (GameObject obj in RacingGame.Instance.Vehicles)
				RacingGame.Instance.EnableVehicle(obj);
			Singleton<GameCamera>.Instance.FSM.State = CameraStates.StartCamState;
		}

		RacingGame.Instance.FreezeVehicles();

		TestGame.Instance.ResetVehicles();

		ui = TestGame.Instance.UI as ElbetiaUI;
		ui.ShowInGame(qualifications);
		ui.Reset();
	}

	public override void OnGUIExec (UI self, float time)
	{
		if (boxBg1 != null)
		{
			Popup frontPopup = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup;
			bool helpPopup = frontPopup != null && frontPopup.Name == "popup_help";
	
			GUI.Label(new Rect(6f,104f,291f,23), ElbetiaOffgame.Instance.CurrentRaceName, "HeaderTitle");
			// CurrentRace is zero-based, so race index 0 is shown as "RACE 1/" followed by
			// NumChampionshipRaces.
			GUI.Label(new Rect(6f,127f,291f,11), (!ElbetiaOffgame.Instance.RaceOfTheWeek ? "RACE " + (ElbetiaOffgame.Instance.CurrentRace+1) + "/" + ElbetiaOffgame.NumChampionshipRaces : "RACE OF THE WEEK"), "HeaderTitleSmall");
	
			GUI.Box(new Rect(18, 146, 52, 52), string.Empty, "GrayFrame");
			GUI.Label(new Rect(70f,146f,162f,40f), ElbetiaOffgame.Instance.PlayerPilot.name + "\n" + ElbetiaOffgame.Instance.PlayerTeamName, "HeaderTitle");
			if (qualifications)
				GUI.Label(new Rect(18f,212f,214f,11), "GET READY TO QUALIFY", "LabelMidOrange");
			else
				GUI.Label(new Rect(18f,212f,214f,11), "GET READY TO RACE", "LabelMidOrange");

			if (helpPopup && frontPopup.Name == "popup_help")
			{
				Color oldColor = GUI.color;
				GUI.color = new Color(0f, 0f, 0f, 0.5f);
				GUI.Box(new Rect(100f, 142f, 600f, 298f), string.Empty);
				GUI.color = oldColor;
				GUI.Box(new Rect(150, 142, 291, 38), string.Empty, "BoxHeader");
			}
		}
	}

	public void GO()
	{
		if (boxBg1 != null)
		{
			boxBg1.Destroy();
			boxBg2.Destroy();
			// Nulling the fields makes a later OnExit skip the destroy block.
			boxBg1 = boxBg2 = null;
			header.Destroy();
			header = null;
			helmet.Destroy();
			helmet = null;
		}
		
		Singleton<SoundsManager>.Instance.PlaySound(TestGame.Instance.sndGo);
		// The argument is true in race mode and false in qualifying.
		RacingGame.Instance.UnfreezeVehicles(!qualifications);
	}

	public override void OnExec (UI self, float time)
	{
		if (Singleton<GameCamera>.Instance.Fader.IsFading && Singleton<OffGame>.IsValid)
			ElbetiaOffgame.Instance.sndMusic.volume = musicVolume*(1f-Singleton<GameCamera>.Instance.Fader.Percent);

		float totalTime = TestGame.Instance.TimeSource.TotalTime;

		// Runs once, on the first OnExec after the fader stops, and anchors the countdown to that
		// moment.
		if (!fadeInEnded && !Singleton<GameCamera>.Instance.Fader.IsFading)
		{
			if (Singleton<OffGame>.IsValid)
			{
				ElbetiaOffgame.Instance.sndMusic.Stop();
			}

			fadeInEnded = true;
			counterTimeStamp = totalTime;
			if (qualifications)
				ui.ShowMessagePopup("GET READY\nTO DRIVE YOUR CAR");
		}

		// Because counterTimeStamp equals the fade-end time, the first tick fires immediately (4
		// to 3), then one per second (3 to 2, 2 to 1, 1 to 0), so counter reaches 0 about three
		// seconds after the fade ends.
		if (fadeInEnded && counter > 0 && totalTime >= counterTimeStamp)
		{
			--counter;
			counterTimeStamp = totalTime + 1f;

			if (counter == 0)
			{
				if (!qualifications)
					ui.ShowMessagePopup("GET READY\nTO DRIVE YOUR CAR");

				// The camera is switched only if it is still in the start state, which OnEnter
				// sets only in race mode.
				if (CameraStates.StartCamState == Singleton<GameCamera>.Instance.FSM.State)
					Singleton<GameCamera>.Instance.FSM.State = CameraStates.FollowClassic2State;
			}
		}
	}

	public override void OnExit (UI self, float time)
	{
		if (boxBg1 != null)
		{
			boxBg1.Destroy();
			boxBg2.Destroy();
			boxBg1 = boxBg2 = null;
			header.Destroy();
			header = null;
			helmet.Destroy();
			helmet = null;
		}
		ui.HideInGame();

		if (Singleton<OffGame>.IsValid)
		{
			if (Singleton<SoundsManager>.Instance.MusicActive)
				ElbetiaOffgame.Instance.sndMusic.Play();
			ElbetiaOffgame.Instance.sndMusic.volume = musicVolume;
		}
	}
}
