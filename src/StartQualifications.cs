/*
 * A UI state that precedes qualifying. On entry it builds four overlays from two batches, and
 * freezes and resets the vehicles. Each GUI pass draws the race name, race number, pilot and team,
 * and a GO button. Pressing GO starts a one-second fade-out; once the fade ends, OnExec sets the
 * qualifications flag and switches the UI to the racing state. OnExit destroys the overlays.
 */
using UnityEngine;

class StartQualifications : UI.StateType
{
    public static StartQualifications Instance = new StartQualifications();

    protected Overlay boxBg1;
    protected Overlay boxBg2;
    protected Overlay header;
    protected Overlay helmet;

    /// <summary>
    /// Set only by the GO button and cleared in OnEnter, so entering the state again does not carry
    /// over an earlier press.
    /// </summary>
    protected bool fadeOutStarted = false;

    public override void OnEnter(UI self, float time)
    {
        OverlaysBatch batch1 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");
        OverlaysBatch batch3 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_3");

        boxBg1 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 104, 400, 99), new Rect(0, 74, 400, 99), Color.white);
        // Same source origin as boxBg1 but drawn at y 203 (104 + 99), directly below the first
        // box.
        boxBg2 = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 203, 400, 44), new Rect(0, 74, 400, 44), Color.white);
        header = new Overlay(batch1, Matrix4x4.identity, new Rect(6, 104, 291, 38), new Rect(0, 276, 291, 38), Color.white);

        helmet = new Overlay(batch3, Matrix4x4.identity, new Rect(25, 157, 37, 30), ElbetiaOffgame.Instance.GetHelmetImgRect(ElbetiaOffgame.Instance.PlayerPilot), Color.white);

        fadeOutStarted = false;

        RacingGame.Instance.FreezeVehicles();
        TestGame.Instance.ResetVehicles();
    }

    public override void OnExec(UI self, float time)
    {
        // Requires both the press and a finished fade, so the state changes only after the screen
        // has gone dark.
        if(fadeOutStarted && (Singleton<GameCamera>.Instance.Fader.IsFading == false))
        {
            RacingState.Instance.qualifications = true;
            self.State = RacingState.Instance;
        }
    }

    public override void OnGUIExec(UI self, float time)
    {
        GUI.Label(new Rect(6, 104, 291, 23), ElbetiaOffgame.Instance.CurrentRaceName, "HeaderTitle");
        // CurrentRace counts from zero: index 0 shows "RACE 1/N".
        GUI.Label(new Rect(6, 127, 291, 11), "RACE " + (ElbetiaOffgame.Instance.CurrentRace + 1) + "/" + ElbetiaOffgame.NumChampionshipRaces, "HeaderTitleSmall");
        GUI.Box(new Rect(18, 146, 52, 52), string.Empty, "GrayFrame");
        GUI.Label(new Rect(70, 146, 162, 40), ElbetiaOffgame.Instance.PlayerPilot.name + "\n" + ElbetiaOffgame.Instance.PlayerTeamName, "HeaderTitle");

        GUI.Label(new Rect(18, 212, 214, 11), "PREPARE TO QUALIFY", "LabelMidOrange");

        // Later clicks, once the flag is set, do not restart the fade.
        if(GUI.Button(new Rect(559, 501, 219, 82), string.Empty, "GO") && !fadeOutStarted)
        {
            Singleton<GameCamera>.Instance.Fader.FadeOut(1.0f);
            fadeOutStarted = true;
        }
    }

    public override void OnExit(UI self, float time)
    {
        boxBg1.Destroy(); boxBg2.Destroy();
        boxBg1 = boxBg2 = null;
        header.Destroy(); header = null;
        helmet.Destroy(); helmet = null;
    }
}
