/*
 * Runs the team and driver selection screen. OnEnter resets the choice to the first entry of
 * selectionIds, builds the panel, helmet and star overlays, and spawns a preview car and floor.
 * The GUI buttons change currentSelection or firstPilotSelected and raise changeCarSkin. OnExec
 * reacts on the next frame by repainting the helmets, the car textures and both star rows. A pilot
 * is addressed as selectedTeamId * 2 plus 0 or 1, the same index used for textures and pilot
 * records. Continue, drawn only for available teams, selects the player and starts the level.
 * OnExit destroys the overlays and preview objects, then saves and refreshes pilot textures.
 */
using System;
using UnityEngine;

class ChoosePilot : UI.StateType
{
    /// <summary>
    /// Shared instance used as this state; OnEnter resets its selection fields on every visit.
    /// </summary>
    public static ChoosePilot Instance = new ChoosePilot();

    public ChoosePilot() : base()
    {
    }

    protected Overlay boxBg1;
    protected Overlay boxBg2;
    protected Overlay boxBg3;
    protected Overlay boxBg4;
    protected Overlay boxBg5;

    protected Overlay header1;
    protected Overlay header2;
    protected Overlay helmet1;
    protected Overlay helmet2;

    protected Overlay[] stars;
    protected Overlay[] winStars;

    /// <summary>
    /// Source rects for a lit and an unlit star, side by side in the texture, swapped into
    /// ImageRect to show a count.
    /// </summary>
    protected static Rect orangeStarRect = new Rect(0, 0, 17, 16);
    protected static Rect grayStarRect = new Rect(18, 0, 17, 16);

    /// <summary>
    /// Display order of team ids: Next steps through 1, 2, 5, 3, 0, 4 and wraps, and OnEnter always
    /// opens on team 1.
    /// </summary>
    protected static int[] selectionIds = { 1, 2, 5, 3, 0, 4 };
    /// <summary>
    /// Index into selectionIds, not a team id; every change to it is followed by updating
    /// selectedTeamId.
    /// </summary>
    private int currentSelection;
    public int selectedTeamId;

    /// <summary>
    /// true selects the team's first driver (pilot team * 2), false the second (team * 2 + 1).
    /// </summary>
    public bool firstPilotSelected = true;

    /// <summary>
    /// Dirty flag set whenever team or driver changes and cleared by OnExec after it repaints, so
    /// the texture and star work runs once per change instead of every frame.
    /// </summary>
    protected bool changeCarSkin;

    protected GameObject car;
    protected GameObject floor;
    protected Texture2D grayTex;

    public override void OnEnter(UI self, float time)
    {
        // Selection resets on each entry, so a previous visit's team and driver are not carried
        // over.
        currentSelection = 0;
        selectedTeamId = selectionIds[currentSelection];
        firstPilotSelected = true;

        OverlaysBatch batch1 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");
        OverlaysBatch batch2 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_3");

        // Panels behind the intro text, the team box and the two driver rows, with their headers.
        boxBg1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 70, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        boxBg2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 205, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        boxBg3 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 317, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        boxBg4 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 416, 400, 63), new Rect(0, 74, 400, 63), Color.white);
        header1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 205, 291, 38), new Rect(0, 276, 291, 38), Color.white);
        header2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 317, 291, 38), new Rect(0, 276, 291, 38), Color.white);
        // Locked-team panel behind the unlock text; OnExec shows it only for locked teams.
        boxBg5 = new Overlay(batch1, Matrix4x4.identity, new Rect(460, 250, 220, 91), new Rect(0, 74, 220, 91), Color.white);

        // Helmet icons for the two driver rows; OnExec swaps their ImageRect whenever the team
        // changes.
        helmet1 = new Overlay(batch2, Matrix4x4.identity, new Rect(25, 369, 37, 30), ElbetiaOffgame.Instance.GetHelmetImgRect(selectedTeamId, true), Color.white);
        helmet2 = new Overlay(batch2, Matrix4x4.identity, new Rect(25, 428, 37, 30), ElbetiaOffgame.Instance.GetHelmetImgRect(selectedTeamId, false), Color.white);

        // Difficulty stars under the mode label, win stars between the unlock lines.
        stars = new Overlay[3];
        winStars = new Overlay[3];
        // Three stars of each kind, 18 px apart (17 wide plus a 1 px gap), all gray until OnExec
        // colours them.
        for (int i = 0; i < 3; ++i)
        {
            stars[i] = new Overlay(batch1, Matrix4x4.identity, new Rect(99 + i * 18, 287, 17, 16), grayStarRect, Color.white);
            winStars[i] = new Overlay(batch1, Matrix4x4.identity, new Rect(544 + i * 18, 297, 17, 16), grayStarRect, Color.white);
        }

        // The preview car and floor live only while this state is active and are destroyed in
        // OnExit; OnExec expects the car to have a child named veh_chassis.
        car = GameObject.Instantiate(Resources.Load("Prefabs/car_preview", typeof(GameObject))) as GameObject;
        floor = GameObject.Instantiate(Resources.Load("Prefabs/floor", typeof(GameObject))) as GameObject;

        // OnExec dresses the car and sets helmets and stars on the first frame.
        changeCarSkin = true;
    }

    public override void OnExec(UI self, float time)
    {
        if (changeCarSkin)
        {
            helmet1.ImageRect = ElbetiaOffgame.Instance.GetHelmetImgRect(selectedTeamId, true);
            helmet2.ImageRect = ElbetiaOffgame.Instance.GetHelmetImgRect(selectedTeamId, false);

            GameObject chassis = car.transform.Find("veh_chassis").gameObject;
            // The texture index matches the pilot index: team 5 with the second driver gives 5 * 2
            // + 1 = 11.
            ElbetiaOffgame.Instance.ApplyPilotTextures(chassis, selectedTeamId * 2 + (firstPilotSelected ? 0 : 1));
            // Available teams hide the win stars and the unlock panel; locked teams show both,
            // with the win stars filled from GetTeamWinDiff.
            if (ElbetiaOffgame.Instance.GetTeamAvailable(selectedTeamId))
            {
                for (int i = 0; i < winStars.Length; ++i)
                {
                    winStars[i].Visibility = false;
                }

                boxBg5.Visibility = false;
            }
            else
            {
                int winDiff = ElbetiaOffgame.Instance.GetTeamWinDiff(selectedTeamId);
                for (int i = 0; i < winStars.Length; ++i)
                {
                    winStars[i].Visibility = true;
                    // Star i is orange when i < winDiff, so winDiff 2 lights stars 0 and 1 and
                    // leaves star 2 gray.
                    winStars[i].ImageRect = (winDiff <= i) ? grayStarRect : orangeStarRect;
                }

                boxBg5.Visibility = true;
            }

            int diff = ElbetiaOffgame.Instance.GetTeamDiff(selectedTeamId);
            for (int i = 0; i < stars.Length; ++i)
            {
                // Same fill rule for difficulty: diff 3 lights all three stars, and diff 0 leaves
                // all three gray.
                stars[i].ImageRect = (diff <= i) ? grayStarRect : orangeStarRect;
            }

            changeCarSkin = false;
        }
    }

    public override void OnGUIExec(UI self, float time)
    {
        // While a popup is in front, the buttons below still draw but their clicks have no effect.
        bool popupOn = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null;

        GUI.Label(new Rect(24, 80, 280, 80), "Choose your car and driver.\n" +
            "Each driver has a different car setup.\n" +
            "Click the driver's name to modify it.", "LabelMidLeft");
        GUI.Label(new Rect(6, 195, 291, 38), "CHOOSE TEAM", "HeaderTitle");
        GUI.Label(new Rect(6, 307, 291, 38), "CHOOSE DRIVER", "HeaderTitle");

        // change to previous team
        if (GUI.Button(new Rect(13, 245, 34, 34), string.Empty, "Prev") && !popupOn)
        {
            ElbetiaOffgame.Instance.PlayClick();
            // Adding Length before the modulo keeps the index non-negative: from index 0 it wraps
            // to (0 - 1 + 6) % 6 = 5, which is team 4.
            currentSelection = (currentSelection - 1 + selectionIds.Length) % selectionIds.Length;
            selectedTeamId = selectionIds[currentSelection];
            changeCarSkin = true;
        }

        GUI.Label(new Rect(18, 250, 214, 23), ElbetiaOffgame.Instance.GetTeamName(selectedTeamId), "LabelMid");
        // A difficulty outside 1..3 draws no mode label, though the stars still reflect the value.
        int diff = ElbetiaOffgame.Instance.GetTeamDiff(selectedTeamId);
        if (diff == 1)
        {
            GUI.Label(new Rect(18, 273, 214, 12), "EASY MODE", "LabelSmall");
        }
        else if (diff == 2)
        {
            GUI.Label(new Rect(18, 273, 214, 12), "MEDIUM MODE", "LabelSmall");
        }
        else if (diff == 3)
        {
            GUI.Label(new Rect(18, 273, 214, 12), "HARD MODE", "LabelSmall");
        }

        // change to next team
        if (GUI.Button(new Rect(208, 245, 34, 34), string.Empty, "Next") && !popupOn)
        {
            ElbetiaOffgame.Instance.PlayClick();
            // From index 5, (5 + 1) % 6 = 0 wraps back to team 1.
            currentSelection = (currentSelection + 1) % selectionIds.Length;
            selectedTeamId = selectionIds[currentSelection];
            changeCarSkin = true;
        }

        // first driver
        ElbetiaOffgame.Pilot p1 = ElbetiaOffgame.Instance.GetPilot(selectedTeamId * 2 + 0);
        // Both pilots of the current team are fetched again on every GUI pass, so a team change
        // shows the new names at once.
        ElbetiaOffgame.Pilot p2 = ElbetiaOffgame.Instance.GetPilot(selectedTeamId * 2 + 1);

        GUI.Box(new Rect(18, 358, 52, 52), string.Empty, "GrayFrame");
        if (!firstPilotSelected)
        {
            GUI.Label(new Rect(70, 358, 162, 26), p1.name, "LabelMid");
        }
        else
        {
            // Only the selected driver's name is editable: the TextField is capped at 13
            // characters, and newlines are stripped before the text is assigned to the pilot's
            // name.
            p1.name = GUI.TextField(new Rect(70, 358, 162, 26), p1.name, 13, "LabelMid").Replace("\n", string.Empty);
        }
        GUI.Label(new Rect(70, 384, 162, 26), "Car setup DOWNFORCE", "LabelSmall");
        if (GUI.Button(new Rect(233, 377, 20, 19), string.Empty, "Help") && !popupOn)
        {
            String text = "Car Setup: DOWNFORCE\n" +
                "Standard setup, with maximum grip and stiff steering.";
            ElbetiaOffgame.Instance.UI.ShowTipsPopup(text);
        }

        // second driver
        GUI.Box(new Rect(18, 417, 52, 52), string.Empty, "GrayFrame");
        // Mirrors the first row: the unselected driver shows a plain label.
        if (firstPilotSelected)
        {
            GUI.Label(new Rect(70, 417, 162, 26), p2.name, "LabelMid");
        }
        else
        {
            p2.name = GUI.TextField(new Rect(70, 417, 162, 26), p2.name, 13, "LabelMid").Replace("\n", string.Empty);
        }
        GUI.Label(new Rect(70, 443, 162, 26), "Car setup DRIFTING", "LabelSmall");
        if (GUI.Button(new Rect(233, 434, 20, 19), string.Empty, "Help") && !popupOn)
        {
            String text = "Car Setup: DRIFT\n" +
                "Aggressive setup, with more drift and lighter steering.";
            ElbetiaOffgame.Instance.UI.ShowTipsPopup(text);
        }

        // selector for drivers
        GUI.Box(new Rect(18, firstPilotSelected ? 358 : 417, 214, 52), string.Empty, "BlueFrame");

        // button for selecting the other driver
        if (GUI.Button(new Rect(18, firstPilotSelected ? 417 : 358, 214, 52), string.Empty, "OrangeFrame") && !popupOn)
        {
            ElbetiaOffgame.Instance.PlayClick();
            firstPilotSelected = !firstPilotSelected;
            changeCarSkin = true;
        }

        ElbetiaOffgame.Pilot playerPilot = firstPilotSelected ? p1 : p2;
        // A bestChampRank of -1 means there is no ranking to show; any other value is printed, for
        // example rank 2 gives "You ranked 2nd in the championship" and rank 4 gives "4th".
        if (playerPilot.bestChampRank != -1)
        {
            String text = "You ranked ";
            switch(playerPilot.bestChampRank)
            {
                case 1: 
                    text += "1st";
                    break;
                case 2:
                    text += "2nd";
                    break;
                case 3:
                    text += "3rd";
                    break;
                // All other ranks take "th".
                default:
                    text += playerPilot.bestChampRank;
                    text += "th";
                    break;
            }
            text += " in the championship";
            GUI.Label(new Rect(320, 106, 452, 38), text, "LoadingLabel");
        }

        // A locked team shows the unlock text over boxBg5 instead of Continue, so only an
        // available team can start a level.
        if (ElbetiaOffgame.Instance.GetTeamAvailable(selectedTeamId))
        {
            if (GUI.Button(new Rect(559, 522, 219, 60), string.Empty, "Continue") && !popupOn)
            {
                ElbetiaOffgame.Instance.PlayClick();
                // SelectPlayer receives the team and driver choice before StartLevel runs.
                ElbetiaOffgame.Instance.SelectPlayer(selectedTeamId, firstPilotSelected);
                ElbetiaOffgame.Instance.StartLevel();
            }
        }
        else
        {

            GUI.Label(new Rect(470, 260, 200, 15), "Finish a championship", "LabelMid");
            GUI.Label(new Rect(470, 279, 200, 15), "on difficulty", "LabelMid");
            GUI.Label(new Rect(470, 316, 200, 15), "to unlock", "LabelMid");
        }

        // draw the modal overlay
        if (popupOn)
        {
            // Save GUI.color, dim the whole screen with a half-transparent black box, then restore
            // the colour for later drawing.
            Color baseCol = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.5f);
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);

            // The help popup gets an extra dark panel, and after the colour reset a header box at
            // full colour.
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
        // Each overlay built in OnEnter is destroyed and its field nulled; the next OnEnter builds
        // a new set.
        boxBg1.Destroy();
        boxBg2.Destroy();
        boxBg3.Destroy();
        boxBg4.Destroy();
        boxBg5.Destroy();
        boxBg1 = boxBg2 = boxBg3 = boxBg4 = boxBg5 = null;

        header1.Destroy();
        header2.Destroy();
        header1 = header2 = null;

        helmet1.Destroy();
        helmet2.Destroy();
        helmet1 = helmet2 = null;

        for (int i = 0; i < stars.Length; ++i)
        {
            stars[i].Destroy();
        }

        stars = null;

        for (int i = 0; i < winStars.Length; ++i)
        {
            winStars[i].Destroy();
        }

        winStars = null;

        // DestroyImmediate removes the preview car and floor at once, rather than at the end of
        // the frame as Destroy would.
        GameObject.DestroyImmediate(car);
        GameObject.DestroyImmediate(floor);

        // SaveAll runs in OnExit, after any name edits made on this screen; the textures of every
        // pilot are then refreshed.
        ElbetiaOffgame.Instance.SaveAll();
        ElbetiaOffgame.Instance.RefreshAllPilotTextures();
    }
}
