/*
 * Shows the starting grid after the qualification lap. OnEnter mutes sounds, builds three stacked
 * panels and a header, and scans VehiclesByPosition for the player's one-based placement.
 * OnGUIExec lists every pilot in qualification order with its lap time and highlights the player
 * in orange. Continue freezes vehicles, then goes straight to the race in race-of-the-week mode or
 * to the garage otherwise. OnExit refreshes pilot textures on the first race, destroys the panels
 * and restores the saved sound setting.
 */
using System;
using UnityEngine;

class EndQualifications : UI.StateType
{
    public static EndQualifications Instance = new EndQualifications();

    public EndQualifications() : base()
    {

    }

    protected Overlay[] raceRankBgs;
    protected Overlay raceRankHeader;
    /// <summary>
    /// One-based position of the player's vehicle in VehiclesByPosition; it stays 1 if no vehicle's
    /// pilot isPlayer.
    /// </summary>
    protected int playerPlacement;

    protected ElbetiaVehicle[] vehiclesByPos;

    protected bool prevSoundsOn;

    public override void OnEnter(UI self, float time)
    {
        // Sound setting saved before muting, then restored in OnExit.
        prevSoundsOn = Singleton<SoundsManager>.Instance.SoundsActive;
        Singleton<SoundsManager>.Instance.SoundsActive = false;

        OverlaysBatch batch1 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");

        raceRankBgs = new Overlay[3];
        // The panels stack at y 108, 207 and 306, each 99 tall, covering y 108..405.
        raceRankBgs[0] = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 108, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        raceRankBgs[1] = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 207, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        raceRankBgs[2] = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 306, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        raceRankHeader = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 108, 291, 38), new Rect(0, 276, 291, 38), Color.white);

        playerPlacement = 1;
        // i counts positions from 1, and the scan stops at the first player pilot, so a player in
        // the third vehicle gives a placement of 3.
        int i = 1;
        foreach (ElbetiaVehicle vehicle in TestGame.Instance.VehiclesManager.VehiclesByPosition)
        {
            ElbetiaOffgame.Pilot p = ElbetiaOffgame.Instance.GetPilot(vehicle.pilotId);
            if (p.isPlayer)        {
                playerPlacement = i;
                break;        }
            i++;    }
    }

    public override void OnExec(UI self, float time)
    {
    }

    public override void OnGUIExec(UI self, float time)
    {
        bool popupOn = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null;

        // 3 boxes for race ranking
        GUI.Label(new Rect(6, 108, 291, 23), "STARTING GRID", "HeaderTitle");
        // Column x positions and the first row's y; rows are 15 px apart, so the pilot at rank 5
        // (i = 4) sits at 155 + 4 * 15 = 215.
        int rankIdxStart = 14;
        int rankNameStart = 44;
        int rankTimeStart = 160;
        int rankLineY = 155;

        for (int i = 0; i < ElbetiaOffgame.NumPilots; ++i)
        {
            // GetPilotByQualifications takes a one-based position, hence i + 1, which is also the
            // printed rank.
            ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilotByQualifications(i + 1);

            GUI.Label(new Rect(rankIdxStart, rankLineY, 20, 14), (i + 1).ToString(), (!pilot.isPlayer) ? "LabelWhiteRight" : "LabelOrangeRight");
            GUI.Label(new Rect(rankNameStart, rankLineY, 102, 14), pilot.name, (!pilot.isPlayer) ? "LabelWhite" : "LabelOrange");
            // A lapTime of Single.MaxValue marks a pilot with no recorded lap, shown as dashes.
            GUI.Label(new Rect(rankTimeStart, rankLineY, 86, 14), pilot.lapTime != Single.MaxValue ? StringUtils.MillisecondsToTime(pilot.lapTime, true) : "--:--:--", (!pilot.isPlayer) ? "LabelWhite" : "LabelOrange");
            rankLineY += 15;
        }

        if (GUI.Button(new Rect(559, 522, 219, 60), string.Empty, "Continue") && !popupOn)
        {
            ElbetiaOffgame.Instance.PlayClick();
            // Vehicles are frozen before either branch leaves this screen.
            RacingGame.Instance.FreezeVehicles();
            
            // Race-of-the-week goes straight to the race with qualifications off; otherwise the
            // player visits the garage first.
            if (ElbetiaOffgame.Instance.RaceOfTheWeek)
            {
                RacingState.Instance.qualifications = false;
                ElbetiaOffgame.Instance.UI.State = RacingState.Instance;
            }
            else
            {
                ElbetiaOffgame.Instance.UI.State = GaragePage.Instance;
            }
        }

        // draw the modal overlay
        if (popupOn)
        {
            Color baseCol = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.5f);
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);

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
        // Pairs with the pilot texture reset that BriefingPage performs when CurrentRace is 0.
        if (ElbetiaOffgame.Instance.CurrentRace == 0)
        {
            ElbetiaOffgame.Instance.RefreshAllPilotTextures();
        }

        foreach (Overlay b in raceRankBgs)
        {
            b.Destroy();
        }

        raceRankBgs = null;
        raceRankHeader.Destroy();
        Singleton<SoundsManager>.Instance.SoundsActive = prevSoundsOn;
    }
}
