/*
 * Shows a full-screen background with control tips while the game loads. A progress label is drawn
 * while IsLoading is true, and OnExec polls LoadingDone on every frame, calling Close once loading
 * completes. OnExit destroys the background overlay.
 */
using UnityEngine;

// LOADING PAGE
internal class LoadingPage : UI.StateType
{
	public static LoadingPage Instance = new LoadingPage();
	
	protected Overlay bg = null;
	
	public override void OnEnter(UI self, float time)
	{
		// Maps the whole 1024×1024 source image onto the 800×600 screen.
		bg = new Overlay(ElbetiaOffgame.Instance.UI.GetBatch("startpage"), Matrix4x4.identity, new Rect(0.0f, 0.0f, 800.0f, 600.0f), new Rect(0.0f, 0.0f, 1024.0f, 1024.0f), Color.white);
	}
	
	public override void OnExec(UI self, float time)
	{
		// Polled on every frame until loading finishes.
		if (ElbetiaOffgame.Instance.LoadingDone)
		{
			ElbetiaOffgame.Instance.Close();
		}
	}
	
	public override void OnGUIExec(UI self, float time)
	{
		// Eight tip lines are spaced 25 px apart, starting at y = 350; the last one sits at 350 +
		// 7×25 = 525.
		int x = 25;
		int y0 = 350;
		int dy = 25;
		
		GUI.Label(new Rect(x, y0, 20, 80), "DRIVE: accelerate, brake and turn with arrow keys", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 1*dy, 20, 80), "CAMERA: press X for rear view, C to change camera", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 2*dy, 20, 80), "NITRO: press Z to use the nitro boost", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 3*dy, 20, 80), "TEMPERATURE: rises quickly in a slipstream", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 4*dy, 20, 80), "TIRES: gradually deteriorate lap after lap", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 5*dy, 20, 80), "DAMAGE: when damaged, your car slows down", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 6*dy, 20, 80), "FUEL: when exhausted, slowly coast into a pit stop", "LabelBigLeft");
		GUI.Label(new Rect(x, y0 + 7*dy, 20, 80), "PIT STOP: restores NITRO, TIRES, DAMAGE, FUEL", "LabelBigLeft");
		
		if (ElbetiaOffgame.Instance.IsLoading)
		{
			// The full-screen label lies over the tips and shows the progress percentage.
			GUI.Label(new Rect(0.0f, 0.0f, 800.0f, 600.0f), "Loading...\n" + ElbetiaOffgame.Instance.LoadingProgress + "%", "LoadingLabel");
		}
	}
	
	public override void OnExit(UI self, float time)
	{
		bg.Destroy();
		bg = null;
	}
}
