/*
 * Runs the garage screen, where the player picks sponsors and buys powerups before a race. OnEnter
 * builds the overlay panels, places the player's car in a locked garage view, mutes sounds and
 * switches the camera. Each frame OnGUIExec draws the Unity immediate-mode controls. Through
 * DrawPowerUp it writes powerupStates, which OnExec reads on the following frame to recolour the
 * powerup overlays. Sponsor buttons set changeCarSkin, which OnExec consumes to retexture the car.
 * OnEnter must run before the other methods, because they dereference the fields it fills, and
 * OnExit destroys them, saves and restores sound, vehicles and camera.
 */
using UnityEngine;

// GARAGE PAGE
internal class GaragePage : UI.StateType
{
	/// <summary>
	/// Shared state object. Its overlays are rebuilt on every OnEnter and released on every OnExit,
	/// so the fields hold no data between visits.
	/// </summary>
	public static GaragePage Instance = new GaragePage();
	
	protected Overlay boxBg1 = null; // background of sponsor box
	protected Overlay boxBg2 = null; // background of sponsor box
	protected Overlay boxBg3 = null; // background of sponsor box
	protected Overlay boxBg4 = null; // background of sponsor box
	
	/// <summary>
	/// Seven entries: six 130-wide tiles starting at x = 6, 136, … 656, plus an 8-wide tail tile at
	/// x = 780 that closes the row.
	/// </summary>
	protected Overlay[] orizBoxBgs = null; // background of powerups box
	
	// broken segment overlays
	protected Overlay header1 = null; // header1
	protected Overlay header2 = null; // header2
	protected Overlay header2_1 = null; // header2 bit1
	protected Overlay header2_2 = null; // header2 bit2
	
	/// <summary>
	/// One overlay per powerup, indexed by powerup id and laid out in rows of six.
	/// </summary>
	protected Overlay[] powerupBgs = null; // powerup overlays
	/// <summary>
	/// The value 0 is Unavailable, so a freshly allocated powerupStates array reads as Unavailable
	/// until the first GUI pass fills it.
	/// </summary>
	protected enum PowerUpState { Unavailable = 0, Equipped, Buyable, NotAffordable };
	/// <summary>
	/// Written by DrawPowerUp during OnGUIExec and read by OnExec, so overlay colours lag the GUI
	/// by one frame.
	/// </summary>
	protected PowerUpState[] powerupStates = null;
	
	/// <summary>
	/// Atlas source rect for a normal powerup frame; OnExec swaps it with the equipped rect below,
	/// which has the same size.
	/// </summary>
	protected static Rect pupImgRect = new Rect(135.0f, 318.0f, 108.0f, 52.0f);
	protected static Rect pupEquippedImgRect = new Rect(396.0f, 318.0f, 108.0f, 52.0f);
	protected Overlay[] powerUpLines = null; // lines that connect grouped powerups to one another
	/// <summary>
	/// Source rect for the connector line drawn between powerups of the same group.
	/// </summary>
	protected static Rect powerUpLineImgRect = new Rect(0.0f, 16.0f, 26.0f, 2.0f);
	
	protected Overlay personalSponsor = null; // selected personal sponsor
	protected Overlay teamSponsor = null; // selected team sponsor
	/// <summary>
	/// Used directly as an index into personalSponsorRects, so it must stay in 0..5.
	/// </summary>
	protected int selPersonalSponsor = 0; // index of selected personal sponsor
	/// <summary>
	/// Used directly as an index into teamSponsorRects, so it must stay in 0..5.
	/// </summary>
	protected int selTeamSponsor = 0; // index of selected team sponsor
	/// <summary>
	/// A 3×2 grid of 154×66 atlas cells, read row by row; for example, index 4 is row 1, column 1,
	/// which gives (154, 66).
	/// </summary>
	protected static Rect[] personalSponsorRects = { new Rect(0.0f, 0.0f, 154.0f, 66.0f),
													new Rect(154.0f, 0.0f, 154.0f, 66.0f),
													new Rect(308.0f, 0.0f, 154.0f, 66.0f),
													new Rect(0.0f, 66.0f, 154.0f, 66.0f),
													new Rect(154.0f, 66.0f, 154.0f, 66.0f),
													new Rect(308.0f, 66.0f, 154.0f, 66.0f) };
	/// <summary>
	/// The same 3×2 layout, shifted down by 132 so the team rows sit at y = 132 and y = 198.
	/// </summary>
	protected static Rect[] teamSponsorRects = { new Rect(0.0f, 132.0f, 154.0f, 66.0f),
													new Rect(154.0f, 132.0f, 154.0f, 66.0f),
													new Rect(308.0f, 132.0f, 154.0f, 66.0f),
													new Rect(0.0f, 198.0f, 154.0f, 66.0f),
													new Rect(154.0f, 198.0f, 154.0f, 66.0f),
													new Rect(308.0f, 198.0f, 154.0f, 66.0f) };
	
	protected Overlay carToBeat = null; // preview car to beat
	/// <summary>
	/// Indexed by a sponsor's beatTeamId. The x order is not sequential (index 2 is at x = 270,
	/// index 5 is at x = 201), so entries map to team ids, not to screen order.
	/// </summary>
	protected static Rect[] carRects = { new Rect(63.0f, 160.0f, 68.0f, 41.0f),
										new Rect(132.0f, 160.0f, 68.0f, 41.0f),
										new Rect(270.0f, 160.0f, 68.0f, 41.0f),
										new Rect(408.0f, 160.0f, 68.0f, 41.0f),
										new Rect(339.0f, 160.0f, 68.0f, 41.0f),
										new Rect(201.0f, 160.0f, 68.0f, 41.0f) };
	
	/// <summary>
	/// Draws one powerup slot and classifies it by priority: unavailable, then equipped, then
	/// affordable, else not affordable. The result is stored in powerupStates for OnExec. Clicks
	/// change equipment only when no popup is open.
	/// </summary>
	protected void DrawPowerUp(int powerUpId, bool popupActive)
	{
		ElbetiaOffgame.PowerUp pu = ElbetiaOffgame.Instance.GetPowerUp(powerUpId);
		int x, y;
		
		// The position comes from the background overlay built in OnEnter, so the GUI controls
		// line up with that overlay.
		Rect rect = powerupBgs[powerUpId].ScreenRect;
		x = (int)(rect.xMin);
		y = (int)(powerupBgs[powerUpId].ScreenRect.yMin);
		string labelStyle; // not the same as the others because it's drawn on top of the background overlay of NOT AFFORDABLE and NOT AVAILABLE
		
		if (!pu.available)
		{
			powerupStates[powerUpId] = PowerUpState.Unavailable;
			labelStyle = "PowerupLabelGhost";
			GUI.Label(new Rect(x, y+31, 108.0f, 21.0f), "NOT AVAILABLE", "PowerupLabelGhost");
		}
		else if (pu.equipped)
		{
			powerupStates[powerUpId] = PowerUpState.Equipped;
			labelStyle = "PowerupLabelOrange";
			GUI.Label(new Rect(x, y+31, 108.0f, 21.0f), "EQUIPPED", "PowerupLabel");
			// The blue frame is drawn under the clickable orange frame, which marks the slot as
			// equipped.
			GUI.Box(new Rect(x, y, 108.0f, 52.0f), string.Empty, "BlueFrame");
			// Clicking an equipped powerup unequips it.
			if (GUI.Button(new Rect(x, y, 108.0f, 52.0f), string.Empty, "OrangeFrame"))
			{
				// GUI.Button still reports the click while a popup is open; this check discards
				// it.
				if (!popupActive)
				{
					ElbetiaOffgame.Instance.PlayClick();
					ElbetiaOffgame.Instance.UnEquipPowerUp(powerUpId);
				}
			}
		}
		else if (ElbetiaOffgame.Instance.CanAffordPowerUp(powerUpId))
		{
			powerupStates[powerUpId] = PowerUpState.Buyable;
			labelStyle = "PowerupLabel";
			GUI.Label(new Rect(x, y+31, 108.0f, 21.0f), "$ "+pu.price, "PowerupLabelOrange");
			if (GUI.Button(new Rect(x, y, 108.0f, 52.0f), string.Empty, "OrangeFrame"))
			{
				if (!popupActive)
				{
					ElbetiaOffgame.Instance.PlayClick();
					ElbetiaOffgame.Instance.EquipPowerUp(powerUpId);
				}
			}
		}
		else // can't afford
		{
			powerupStates[powerUpId] = PowerUpState.NotAffordable;
			labelStyle = "PowerupLabelGhost";
			GUI.Label(new Rect(x, y+31, 108.0f, 21.0f), "$ "+pu.price, "PowerupLabelOrange");
		}
		// The name sits inside the slot, inset 2 px, 100 px wide and 29 px tall. That is just
		// above the status strip at y + 31.
		GUI.Label(new Rect(x+2, y+2, 108-8, 29), pu.name, labelStyle);
	}
	
	/// <summary>
	/// Allocation order matters: the powerup arrays must exist before OnExec and OnGUIExec index
	/// them with NumPowerUps.
	/// </summary>
	public override void OnEnter(UI self, float time)
	{
		// Kept so OnExit can restore the player's sound setting after this page forces sounds off.
		prevSoundsOn = Singleton<SoundsManager>.Instance.SoundsActive;
		Singleton<SoundsManager>.Instance.SoundsActive = false;
		
		OverlaysBatch opBatch = ElbetiaOffgame.Instance.UI.GetBatch("offgame_1");
		// Four slices of the same atlas region are stacked down the sponsor panel: 90+99 = 189,
		// 189+59 = 248, then 250+99 = 349, and 349+13 = 362, where the powerup panel begins.
		boxBg1 = new Overlay( opBatch, Matrix4x4.identity, new Rect(6.0f, 90.0f, 400.0f, (99.0f)), new Rect(0.0f, 74.0f, 400.0f, 99.0f), Color.white);
		boxBg2 = new Overlay( opBatch, Matrix4x4.identity, new Rect(6.0f, 189.0f, 400.0f, (59.0f)), new Rect(0.0f, 74.0f, 400.0f, 59.0f), Color.white);
		boxBg3 = new Overlay( opBatch, Matrix4x4.identity, new Rect(6.0f, 250.0f, 400.0f, (99.0f)), new Rect(0.0f, 74.0f, 400.0f, 99.0f), Color.white);
		boxBg4 = new Overlay( opBatch, Matrix4x4.identity, new Rect(6.0f, 349.0f, 400.0f, (13.0f)), new Rect(0.0f, 74.0f, 400.0f, 13.0f), Color.white);
		
		orizBoxBgs = new Overlay[7];
		for (int i=0; i<6; i++)
		{
			orizBoxBgs[i] = new Overlay(opBatch, Matrix4x4.identity, new Rect(6.0f+i*130.0f, 362.0f, 130.0f, 185.0f), new Rect(0.0f, 318.0f, 130.0f, 185.0f), Color.white);
		}
		orizBoxBgs[6] = new Overlay(opBatch, Matrix4x4.identity, new Rect(780.0f, 362.0f, 8.0f, 185.0f), new Rect(0.0f, 318.0f, 8.0f, 185.0f), Color.white);
		
		header1 = new Overlay(opBatch, Matrix4x4.identity, new Rect(6.0f, 90.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f), Color.white);
		header2 = new Overlay(opBatch, Matrix4x4.identity, new Rect(6.0f, 362.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f), Color.white);
		header2_1 = new Overlay(opBatch, Matrix4x4.identity, new Rect(6.0f, 362.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f), Color.white);
		header2_2 = new Overlay(opBatch, Matrix4x4.identity, new Rect(6.0f, 362.0f, 291.0f, 38.0f), new Rect(0.0f, 276.0f, 291.0f, 38.0f), Color.white);
		
		powerupBgs = new Overlay[ElbetiaOffgame.NumPowerUps];
		powerupStates = new PowerUpState[ElbetiaOffgame.NumPowerUps];
		
		powerUpLines = new Overlay[ElbetiaOffgame.NumPowerUps];
		for (int i=0; i<ElbetiaOffgame.NumPowerUps; i++)
		{
			// Grid position for powerup i with six per row. For example, i = 7 gives column 1, row
			// 1, so the background is at (19+130, 409+57) = (149, 466).
			int x = i % 6;
			int y = i / 6;
			
			powerUpLines[i] = null;
			// A connector joins powerup i to i+1 only when both share a group other than -1, so
			// the last powerup never starts a line.
			if (i < ElbetiaOffgame.NumPowerUps - 1) // all except the last one
			{
				ElbetiaOffgame.PowerUp pu = ElbetiaOffgame.Instance.GetPowerUp(i);
				ElbetiaOffgame.PowerUp pu2 = ElbetiaOffgame.Instance.GetPowerUp(i+1);
				if (pu.group != -1 && pu.group == pu2.group)
				{
					// Starts 2 px inside the right edge of slot i, at its vertical middle (y +
					// 26). At 26 px wide it spans the 22 px gap to the next slot.
					powerUpLines[i] = new Overlay(opBatch, Matrix4x4.identity, new Rect(19.0f+x*130.0f+108.0f-2, 409.0f+y*57.0f+26.0f, 26.0f, 2.0f), powerUpLineImgRect, Color.white);
				}
			}
			powerupBgs[i] = new Overlay(opBatch, Matrix4x4.identity, new Rect(19.0f+x*130.0f, 409.0f+y*57.0f, 108.0f, 52.0f), pupImgRect, Color.white);
		}
		
		ElbetiaOffgame.Instance.ClearPowerUps();
		
		OverlaysBatch opBatch2 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_4");
		// The sponsor selection is seeded from the saved pilot and used directly as an index into
		// the six-entry rect arrays.
		selPersonalSponsor = ElbetiaOffgame.Instance.PlayerPilot.personalSponsor;
		selTeamSponsor = ElbetiaOffgame.Instance.PlayerPilot.teamSponsor;
		personalSponsor = new Overlay(opBatch2, Matrix4x4.identity, new Rect(63.0f, 138.0f, 154.0f, 66.0f), personalSponsorRects[selPersonalSponsor], Color.white);
		teamSponsor = new Overlay(opBatch2, Matrix4x4.identity, new Rect(63.0f, 254.0f, 154.0f, 66.0f), teamSponsorRects[selTeamSponsor], Color.white);
		
		OverlaysBatch opBatch3 = ElbetiaOffgame.Instance.UI.GetBatch("offgame_3");
		ElbetiaOffgame.Sponsor s = ElbetiaOffgame.Instance.GetPersonalSponsor(selPersonalSponsor);
		// The car-to-beat preview is chosen by the personal sponsor's prize condition, so it
		// changes whenever the personal sponsor changes.
		carToBeat = new Overlay(opBatch3, Matrix4x4.identity, new Rect(250.0f, 197.0f, 68.0f, 41.0f), carRects[s.prizeCondition.beatTeamId], Color.white);
		
		// find the player "vehicle"
		playerVehicle = null;
		// The player's vehicle is the first one whose VehicleRaceData has NotifyChanges set. If
		// none matches, playerVehicle stays null and the positioning below throws.
		foreach (GameObject g in RacingGame.Instance.Vehicles)
		{
			if (g.GetComponent<VehicleRaceData>().NotifyChanges)
			{
				playerVehicle = g;
				break;
			}
		}
		
		// show the player vehicle
		Vector3 p, t;
		// The track's root branch is evaluated at its origin to get a base point. The fixed
		// offsets then place the car in the garage camera's view, with z taken from the start
		// position.
		RacingGame.Instance.Track.RootBranch.EvaluateAt(0.0f, 0.0f, out p, out t);
		playerVehicle.rigidbody.position = new Vector3(p.x + 115.73378f + .2f, p.y + 4.234225f + 46.1f, RacingGame.Instance.Track.StartPosition.z + .65f);
		playerVehicle.rigidbody.rotation = Quaternion.identity;
		playerVehicle.GetComponent<VehiclePhysics>().resetWheels();
		// Vehicles stay locked while the garage is shown; OnExit unlocks them.
		RacingGame.Instance.LockVehicles();
		
		Singleton<GameCamera>.Instance.FSM.State = CameraStates.GarageCamState;
		
		// Forces OnExec to apply the current sponsor textures on the first frame.
		changeCarSkin = true;
	}
	
	protected GameObject playerVehicle = null;
	
	protected bool changeCarSkin = false;
	
	protected bool prevSoundsOn = false;
	
	public override void OnExec(UI self, float time)
	{
		// Wheels are reset on every frame that the page is active.
		playerVehicle.GetComponent<VehiclePhysics>().resetWheels();
		
		// Equipped slots get the equipped image. Others get the normal image, white when buyable
		// and gray otherwise. On the first frame every slot still reads Unavailable and so is
		// gray.
		for (int i=0; i<ElbetiaOffgame.NumPowerUps; i++)
		{
			if (powerupStates[i] == PowerUpState.Equipped)
			{
				powerupBgs[i].ImageRect = pupEquippedImgRect;
			}
			else
			{
				powerupBgs[i].ImageRect = pupImgRect;
				if (powerupStates[i] == PowerUpState.Buyable)
					powerupBgs[i].Color = Color.white;
				else
					powerupBgs[i].Color = Color.gray;
			}
		}
		
		// Runs once per change. It commits the selection to the pilot, updates both sponsor
		// overlays, regenerates and reapplies the car textures, and refreshes the car-to-beat
		// preview.
		if (changeCarSkin)
		{
			ElbetiaOffgame.Pilot p = ElbetiaOffgame.Instance.PlayerPilot;
			
			p.personalSponsor = selPersonalSponsor;
			p.teamSponsor = selTeamSponsor;
			
			personalSponsor.ImageRect = personalSponsorRects[selPersonalSponsor];
			teamSponsor.ImageRect = teamSponsorRects[selTeamSponsor];
			
			p.RefreshTexture(ElbetiaOffgame.Instance, true);
			ElbetiaOffgame.Instance.ApplyPilotTextures(playerVehicle, ElbetiaOffgame.Instance.PlayerId);
			
			ElbetiaOffgame.Sponsor s = ElbetiaOffgame.Instance.GetPersonalSponsor(selPersonalSponsor);
			carToBeat.ImageRect = carRects[s.prizeCondition.beatTeamId];
			
			changeCarSkin = false;
		}
	}
	
	public override void OnGUIExec(UI self, float time)
	{
		// Checked once per GUI pass and passed to every button handler and to DrawPowerUp.
		bool popupActive = ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup != null; // don't allow to act on buttons
		
		// draw labels
		GUI.Label(new Rect(6.0f, 80.0f, 291.0f, 38.0f), "SPONSORS", "HeaderTitle");
		GUI.Label(new Rect(6.0f, 352.0f, 291.0f, 38.0f), "POWERUPS", "HeaderTitle");
		
		GUI.Label(new Rect(32.0f, 107.0f, 160.0f, 60.0f), "Achieve sponsor goal to get paid.", "LabelMidLeft");
		GUI.Label(new Rect(414.0f, 353.0f, 160.0f, 60.0f), "Click powerups to equip or unequip them on your car.\nPowerups last for 1 race.", "LabelSmallLeft");
		
		GUI.Label(new Rect(504.0f, 92.0f, 160.0f, 60.0f), "Prepare your car for the race.", "PopupLabel");
		
		// get nav buttons
		if (GUI.Button(new Rect(13.0f, 153.0f, 34.0f, 34.0f), string.Empty, "Prev"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.PlayClick();
				// The boolean argument selects the personal sponsor list here and the team list in
				// the second pair of buttons.
				selPersonalSponsor = ElbetiaOffgame.Instance.PrevSponsor(selPersonalSponsor, true);
				changeCarSkin = true;
			}
		}
		if (GUI.Button(new Rect(235.0f, 153.0f, 34.0f, 34.0f), string.Empty, "Next"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.PlayClick();
				selPersonalSponsor = ElbetiaOffgame.Instance.NextSponsor(selPersonalSponsor, true);
				changeCarSkin = true;
			}
		}
		
		if (GUI.Button(new Rect(13.0f, 269.0f, 34.0f, 34.0f), string.Empty, "Prev"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.PlayClick();
				selTeamSponsor = ElbetiaOffgame.Instance.PrevSponsor(selTeamSponsor, false);
				changeCarSkin = true;
			}
		}
		if (GUI.Button(new Rect(235.0f, 269.0f, 34.0f, 34.0f), string.Empty, "Next"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.PlayClick();
				selTeamSponsor = ElbetiaOffgame.Instance.NextSponsor(selTeamSponsor, false);
				changeCarSkin = true;
			}
		}
		
		ElbetiaOffgame.Sponsor s = ElbetiaOffgame.Instance.GetPersonalSponsor(selPersonalSponsor);
		ElbetiaOffgame.Sponsor s2 = ElbetiaOffgame.Instance.GetTeamSponsor(selTeamSponsor);
		
		// The personal sponsor shows its alternative target text when its condition holds for the
		// player's team.
		GUI.Label(new Rect(6.0f+36, 202.0f, 205.0f, 35.0f), s.UseAlternativeCondition(ElbetiaOffgame.Instance.PlayerPilot.teamId) ? s.targetDescAlt : s.targetDesc, "LabelWhite");
		GUI.Label(new Rect(6.0f+36, 315.0f, 205.0f, 35.0f), s2.targetDesc , "LabelWhite");
		
		// get help buttons
		if (GUI.Button(new Rect(300.0f+6.0f, 166.0f+6, 20.0f, 19.0f), string.Empty, "Help"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.UI.ShowTipsPopup(	"Your side sponsors require you to beat another team\n" +
															"or your own teammate.\n" +
															"Watch out for the cars you have to beat,\n" +
															"and do your best to rank above them.");
			}
		}
		if (GUI.Button(new Rect(300.0f+6.0f, 286.0f+6, 20.0f, 19.0f), string.Empty, "Help"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.UI.ShowTipsPopup(	"Your main sponsors require you to finish in a certain position or higher.\n" +
															"Try to guess how high a rank you can get.\n" +
															"But don't take too much of a risk, or you could find yourself broke\n" +
															"for the next race!" );
			}
		}
		if (GUI.Button(new Rect(300.0f+6.0f, 369.0f+6, 20.0f, 19.0f), string.Empty, "Help"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.UI.ShowTipsPopup(	"Purchasing some powerups can give you more speed, fuel, handling or durability.\n" +
															"But remember, each powerup only lasts for one race!\n" +
															"\n" +
															"LONG-LASTING NITRO BOOST:\tnitro duration increased\n" +
															"SUPER NITRO BOOST:\t\t\t\t\tnitro gives faster acceleration\n" +
															"EXTRA GRIP TIRES:\t\t\t\t\t\t\tspecial tires with extra grip\n" +
															"EXTRA SPEED TIRES:\t\t\t\t\t\ttires that enable a higher top speed\n" +
															"EXTRA ROBUST TIRES:\t\t\t\t\ttires last longer without losing performance\n" +
															"GASOLINE PLUS:\t\t\t\t\t\t\tspecial fuel allowing faster acceleration\n" +
															"EXTRA COOLANT:\t\t\t\t\t\t\tspecial liquid keeps temperature lower\n" +
															"ADDITIONAL FAN:\t\t\t\t\t\t\tlowers engine temperature faster\n" +
															"SPECIAL AERO SETUP:\t\t\t\t\tmakes it easier to exploit slipstreams\n" +
															"ENGINE POWERUP:\t\t\t\t\t\thigh-tech engine with increased power" );
			}
		}
		
		// account for powerup button premises
		for (int i=0; i<ElbetiaOffgame.NumPowerUps; i++)
		{
			// Also refreshes powerupStates for OnExec on the next frame.
			DrawPowerUp(i, popupActive);
		}
		
		GUI.Label(new Rect(6.0f+17, 520.0f+6, 100.0f, 15.0f), "Available Cash", "LabelMidLeft");
		GUI.Label(new Rect(6.0f+127, 520.0f+6, 100.0f, 15.0f), "$ "+ElbetiaOffgame.Instance.AvailableCash.ToString(), "LabelMidLeft");
		
		if (GUI.Button(new Rect(559.0f, 522.0f, 219.0f, 60.0f), string.Empty, "Continue"))
		{
			if (!popupActive)
			{
				ElbetiaOffgame.Instance.PlayClick();
				// Leaving through Continue starts the race with qualifications off; OnExit then
				// tears this page down.
				RacingState.Instance.qualifications = false;
				ElbetiaOffgame.Instance.UI.State = RacingState.Instance;
			}
		}
		
		// darken and block background if popup
		if (popupActive)
		{
			// The current GUI colour is saved so the half-transparent black tint below does not
			// affect later GUI drawing.
			Color prevC = GUI.color;
			GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
			GUI.Box(new Rect(0.0f, 0.0f, Screen.width, Screen.height), string.Empty);
			
			// Over the help popup a second tinted box darkens the band from x 100 to 700 and y 142
			// to 440.
			if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name)
			{
				GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
				GUI.Box(new Rect(100, 142, 800-2*100, 298), string.Empty);
			}
			GUI.color = prevC;
			
			// prevent background image from being darkened
			if ("popup_help" == ElbetiaOffgame.Instance.UI.GetPopupHolder("main_holder").FrontPopup.Name)
			{
				// Drawn after the colour is restored, so the popup header appears at full colour.
				GUI.Box(new Rect(150, 142, 291.0f, 38.0f), string.Empty, "BoxHeader");
			}
		}
	}
	
	/// <summary>
	/// Every overlay made in OnEnter is destroyed and nulled. powerUpLines entries are null for
	/// ungrouped powerups, so they are checked first.
	/// </summary>
	public override void OnExit(UI self, float time)
	{
		boxBg1.Destroy(); boxBg2.Destroy(); boxBg3.Destroy();
		boxBg1 = boxBg2 = boxBg3 = null;
		boxBg4.Destroy();
		boxBg4 = null;
		
		foreach (Overlay o in orizBoxBgs)
		{
			o.Destroy();
		}
		orizBoxBgs = null;
		
		header1.Destroy(); header2.Destroy(); header2_1.Destroy(); header2_2.Destroy();
		header1 = header2 = header2_1 = header2_2 = null;
		
		foreach (Overlay o in powerupBgs)
		{
			o.Destroy();
		}
		powerupBgs = null;
		
		foreach (Overlay o in powerUpLines)
		{
			if (o != null)
			{
				o.Destroy();
			}
		}
		powerUpLines = null;
		
		personalSponsor.Destroy(); teamSponsor.Destroy();
		personalSponsor = teamSponsor = null;
		carToBeat.Destroy();
		carToBeat = null;
		
		// Progress is saved after the overlays are released and before sound, vehicles and camera
		// are restored.
		ElbetiaOffgame.Instance.SaveAll();
		
		Singleton<SoundsManager>.Instance.SoundsActive = prevSoundsOn;
		
		RacingGame.Instance.UnlockVehicles();
		// Returns the camera from the garage view to the follow state.
		Singleton<GameCamera>.Instance.FSM.State = CameraStates.FollowClassic2State;
	}
}
