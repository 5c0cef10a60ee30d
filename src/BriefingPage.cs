/*
 * Runs the pre-race briefing screen as a UI state. OnEnter mutes sounds, fades the camera in and
 * builds the background panels. It also builds a calendar strip with one tick per championship
 * race and an arrow over the current race. It then enables only the vehicle flagged NotifyChanges,
 * parks it at a fixed spot near the track start and locks vehicles under the garage camera.
 * OnGUIExec draws the race header, the welcome text, the race names under the ticks and the GO
 * button, which hands the UI to RacingState for qualifying. OnExit destroys every overlay OnEnter
 * made, restores the saved sound setting, unlocks vehicles and returns the camera to its follow
 * state.
 */
using UnityEngine;

class BriefingPage : UI.StateType
{
    /// <summary>
    /// Shared instance used as this state; its fields are rebuilt on every OnEnter and cleared in
    /// OnExit, so the one object serves repeated visits.
    /// </summary>
    public static BriefingPage Instance = new BriefingPage();

    public BriefingPage() : base()
    {
    }

    protected Overlay boxBg1;
    protected Overlay boxBg2;
    protected Overlay boxBg3;
    protected Overlay boxBg4;
    protected Overlay[] orizBoxBgs;
    protected Overlay header1;
    protected Overlay header2;
    protected Overlay header2_1;
    protected Overlay header2_2;
    protected Overlay[] lines;
    protected Composition calendarBg;
    protected Overlay calendarArrow;

    /// <summary>
    /// Sound setting captured on entry, so OnExit can put it back after the briefing mutes sounds.
    /// </summary>
    protected bool prevSoundsOn;

    public override void OnEnter(UI self, float time)
    {
        // Save before muting; OnExit writes this value back.
        prevSoundsOn = Singleton<SoundsManager>.Instance.SoundsActive;
        Singleton<SoundsManager>.Instance.SoundsActive = false;

        Singleton<GameCamera>.Instance.Fader.FadeIn(1.0f);

        OverlaysBatch batch1 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");

        // create progress boxes
        boxBg1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 90, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        // All four panels sample the same texture region starting at y 74, only cut to a different
        // height; boxBg4 ends at 349 + 13 = 362, where the horizontal tile row begins.
        boxBg2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 189, 400, 59), new Rect(0, 74, 400, 59), Color.white);
        boxBg3 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 250, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        boxBg4 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 349, 400, 13), new Rect(0, 74, 400, 13), Color.white);
        orizBoxBgs = new Overlay[7];
        // Tile i starts at x 6 + i * 130, so tile 5 spans 656..786; slot 6 of the array gets an
        // 8-wide end piece at x 780 after the loop.
        for (int i = 0; i < 6; ++i)
        {
            orizBoxBgs[i] = new Overlay(batch1, Matrix4x4.identity, new Rect(6 + i * 130, 362, 130, 185), new Rect(0, 318, 130, 185), Color.white);
        }

        orizBoxBgs[6] = new Overlay(batch1, Matrix4x4.identity, new Rect(780, 362, 8, 185), new Rect(0, 318, 8, 185), Color.white);
        // header1 sits on the top panel at y 90, while the three header2 overlays share one rect
        // at y 362, the top of the tile row.
        header1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 90, 291, 38), new Rect(0, 276, 291, 38), Color.white);
        header2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 362, 291, 38), new Rect(0, 276, 291, 38), Color.white);
        header2_1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 362, 291, 38), new Rect(0, 276, 291, 38), Color.white);
        header2_2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 362, 291, 38), new Rect(0, 276, 291, 38), Color.white);

        calendarBg = new Composition(batch1, Matrix4x4.identity, 
            new Rect(5, 0, 98, 52), 
            new Rect(24, 440, 754, 52), 
            new Rect(135, 318, 108, 52), true, Color.white);

        // Two tick shapes: index 0 is 26 tall for even races and index 1 is 10 tall for odd races,
        // matching the label offsets in OnGUIExec.
        Rect[] lineRects = new Rect[] {
            new Rect(0, 19, 2, 26),
            new Rect(0, 19, 2, 10)
        };

        // One tick per championship race, 61 px apart from x 64; race 2 uses lineRects[0] and sits
        // at x 64 + 2 * 61 = 186.
        lines = new Overlay[ElbetiaOffgame.NumChampionshipRaces];
        for (int i = 0; i < ElbetiaOffgame.NumChampionshipRaces; ++i)
        {
            Rect r = lineRects[i % 2];
            lines[i] = new Overlay(batch1, Matrix4x4.identity, new Rect(64 + i * 61, 445, r.width, r.height), r, Color.white);
        }

        // The arrow is centred on the current race's tick: race 3 gives 64 + 3*61 - 19 = 228, with
        // the 41-wide arrow spanning 228..269 around x 247.
        calendarArrow = new Overlay(batch1, Matrix4x4.identity,
            new Rect(64 + ElbetiaOffgame.Instance.CurrentRace * 61 - 19, 421, 41, 38),
            new Rect(2, 19, 41, 38), Color.white);

        // Only the vehicle with NotifyChanges set stays enabled; the code after the loop uses
        // playerVehicle, so at least one such vehicle must exist or playerVehicle is null there.
        GameObject playerVehicle = null;
        foreach (GameObject veh in RacingGame.Instance.Vehicles)
        {
            VehiclePhysics p = veh.GetComponent<VehiclePhysics>();
            p.DynamicStart = -1;
            VehicleRaceData raceData = veh.GetComponent<VehicleRaceData>();
            if (raceData.NotifyChanges)
            {
                RacingGame.Instance.EnableVehicle(veh);
                playerVehicle = veh;
            }
            else
            {
                RacingGame.Instance.DisableVehicle(veh);
            }
        }

        // Pilot textures are reset only on the first race of a championship; EndQualifications
        // refreshes them on exit under the same CurrentRace == 0 test.
        if (ElbetiaOffgame.Instance.CurrentRace == 0)
        {
            ElbetiaOffgame.Instance.ResetPilotTextures();
        }

        Vector3 point1;
        Vector3 point1T;
        // Samples the track's root branch at its start to anchor the garage position; only x and y
        // of the sampled point are used, plus fixed offsets, while z comes from the track's
        // StartPosition.
        RacingGame.Instance.Track.RootBranch.EvaluateAt(0, 0, out point1, out point1T);
        Vector3 startPosition = new Vector3(point1.x + 115.73378f + 0.2f, point1.y + 4.234225f + 46.1f, RacingGame.Instance.Track.StartPosition.z + 0.65f);
        // Position and rotation are written straight to the rigidbody and the wheels reset so the
        // car sits still for the garage view; LockVehicles then holds it until OnExit unlocks.
        playerVehicle.rigidbody.position = startPosition;
        playerVehicle.rigidbody.rotation = Quaternion.identity;
        playerVehicle.GetComponent<VehiclePhysics>().resetWheels();
        RacingGame.Instance.LockVehicles();
        Singleton<GameCamera>.Instance.FSM.State = CameraStates.GarageCamState;
    }

    public override void OnGUIExec(UI self, float time)
    {
        // popupOn blocks every button click below while a popup is in front of the main holder,
        // and it also triggers the dimming overlay at the end.
        bool popupOn = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null;

        // The race number is shown one-based, so CurrentRace 0 reads "RACE 1/N".
        GUI.Label(new Rect(6, 80, 291, 38), "RACE " + (ElbetiaOffgame.Instance.CurrentRace + 1) + "/" + ElbetiaOffgame.NumChampionshipRaces, "HeaderTitle");
        GUI.Label(new Rect(6, 352, 291, 38), "CALENDAR", "HeaderTitle");
        GUI.Label(new Rect(6, 128, 291, 121), "WELCOME TO " + ElbetiaOffgame.Instance.CurrentRaceName + "!", "LoadingLabel");

        GUI.Label(new Rect(12, 251, 280, 112), "Prepare to qualify!\n" +
            "Finish the qualification lap with basic car settings.\n" +
            "Then return to the garage to select the sponsors\n" +
            "and powerups you want to use for this race.", "LabelMidLeft");
        
        for (int r = 0; r < ElbetiaOffgame.NumChampionshipRaces; ++r)
        {
            // Names hang below their tick: even races at y 445 + 26 = 471, odd races at 455. Each
            // label is 122 wide and starts 61 left of its tick, so race 0 spans 3..125, centred on
            // x 64.
            int tickHeight = (r % 2 != 0) ? 10 : 26;
            GUI.Label(new Rect(3 + r * 61, 445 + tickHeight, 122, 20), ElbetiaOffgame.Instance.GetRaceName(r), "LabelMid");
        }

        // qualifications is set before the state switch so the flag is already in place when
        // RacingState takes over.
        if (GUI.Button(new Rect(559, 501, 219, 82), string.Empty, "GO") && !popupOn)
        {
            ElbetiaOffgame.Instance.PlayClick();
            RacingState.Instance.qualifications = true;
            ElbetiaOffgame.Instance.UI.State = RacingState.Instance;
        }

        // draw the modal overlay
        if (popupOn)
        {
            // GUI.color is saved, the whole screen is dimmed with a half-transparent black box,
            // and the colour is restored so later drawing is unaffected.
            Color baseCol = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.5f);
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);

            // The help popup gets an extra darkened panel, and after the colour reset a header box
            // drawn at full colour.
            if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name)
            {
                GUI.color = new Color(0, 0, 0, 0.5f);
                GUI.Box(new Rect(100, 142, 600, 298), string.Empty);
            }

            GUI.color = baseCol;

            if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name)
            {
                GUI.Box(new Rect(150, 142, 291, 38), string.Empty, "BoxHeader");
            }
        }
    }

    public override void OnExit(UI self, float time)
    {
        // Each overlay made in OnEnter is destroyed and its field nulled, so the next OnEnter
        // builds a fresh set.
        boxBg1.Destroy();
        boxBg2.Destroy();
        boxBg3.Destroy();
        boxBg4.Destroy();
        boxBg1 = boxBg2 = boxBg3 = boxBg4 = null;

        foreach (Overlay b in orizBoxBgs)
        {
            b.Destroy();
        }

        orizBoxBgs = null;

        header1.Destroy();
        header2.Destroy();
        header2_1.Destroy();
        header2_2.Destroy();
        header1 = header2 = header2_1 = header2_2 = null;

        calendarBg.Destroy();
        calendarBg = null;
        calendarArrow.Destroy();
        calendarArrow = null;

        foreach (Overlay l in lines)
        {
            l.Destroy();
        }

        lines = null;

        Singleton<SoundsManager>.Instance.SoundsActive = prevSoundsOn;

        // Releases the lock taken in OnEnter and moves the camera from the garage view back to the
        // follow camera.
        RacingGame.Instance.UnlockVehicles();
        Singleton<GameCamera>.Instance.FSM.State = CameraStates.FollowClassic2State;
    }
}
