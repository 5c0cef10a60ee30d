/*
 * Runs the racing HUD and the popup-driven pause, quit, help, skip and confirm flow on top of the
 * UI base class. The constructor loads the skin and registers the texture atlases. It also builds
 * every in-game overlay, warning frame and popup once. The game then calls the setters, which
 * reshape overlay rectangles to show fuel, nitro, damage, tires and temperature. Each frame
 * UpdateBefore times out the short-lived popups and turns button flags raised in the previous
 * GUIUpdate into popup pushes and pauses or resumes of the game's time source. It then polls
 * vehicle race data for the clock, speed needle and wrong-way state, while GUIUpdate draws the
 * labels and buttons that fit the current state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ElbetiaUI : UI {
	/// <summary>
	/// Remembers which tire image the four tire overlays show, so SetTires rewrites their image
	/// rects only when the wear band changes.
	/// </summary>
	protected enum TireColor{
		Green, Yellow, Red
	};

	protected static Rect damageImgRect		= new Rect( 48, 159, 15, 15 );
	/// <summary>
	/// Screen and atlas rectangles of the thermometer fill share the same 18x82 size.
	/// SetTemperature trims the same number of pixels off the top of both, so the visible image
	/// stays aligned with its screen area.
	/// </summary>
	protected static Rect thermoScrRect	= new Rect( 77, 414, 18, 82 );
	protected static Rect thermoBlueRect	= new Rect( 98, 247, 18, 82 );
	protected static Rect thermoRedRect	= new Rect( 80, 247, 18, 82 );

	protected GUISkin skin = null;
	
	/// <summary>
	/// Best lap per race slot. float.MaxValue marks a slot with no recorded lap, and ShowInGame
	/// shows dashes for it.
	/// </summary>
	protected float[] bestLapTimeValue = null;
	protected float lastRaceTime = 0;
	
	protected Popup	pausePopup = null;
	protected Popup	quitPopup = null;
	protected Popup	helpPopup = null;
	protected Popup	skipPopup = null;
	protected Popup confPopup = null;
	protected Popup pitPopup = null;
	protected Popup messagePopup = null;
	protected Popup warningPopup = null;
	
	protected Overlay arrowVel = null;
	protected Vector2 arrowVelCenter = new Vector2( 711, 516 );
	
	protected bool showQuitPopup = false;
	protected bool showHelpPopup = false;
	protected bool showSkipPopup = false;
	protected bool playPauseClicked = false;
	protected bool showWrongWay = false;
	
	protected int playerPos = 1;

	protected Composition offgameFrame	= null;
	protected Overlay smallLogos 	= null;
	protected Overlay raceData   	= null;

	protected bool qualifications = false;
	protected bool ingameVisible = false;
	/// <summary>
	/// ingameOverlays and ingameOverlaysVisibility are parallel lists: entry i of the second holds
	/// the visibility HideInGame saved for overlay i.
	/// </summary>
	protected List<Overlay> ingameOverlays = null;
	protected List<bool> ingameOverlaysVisibility = null;
	
	protected Overlay damageBar		= null;
	/// <summary>
	/// Damage step from 0 to 8 computed in SetDamage. Any value above 6 switches on the damage
	/// frame, the Hi label style and the blinking pit-stop warning.
	/// </summary>
	protected int damageBars		= 0;
	protected Composition damageHiFrame	= null;
	protected Composition nitroLoFrame	= null;
	protected Composition fuelLoFrame	= null;
	
	protected Overlay nitroBar		= null;
	protected Overlay fuelBar		= null;
	/// <summary>
	/// True while the fuel bar shows its low image. SetGas uses it so the image swap and the radio
	/// sound happen only when the threshold is crossed.
	/// </summary>
	protected bool fuelBarLo		= false;
	protected Rect fuelBarOkImg = new Rect(),
				   fuelBarLowImg = new Rect();
	
	protected Overlay[] tireOverlays = null;
	private TireColor tiresColor = TireColor.Green;
	
	protected Rect greenTireImg  = new Rect(12,159,6,13);
	protected Rect yellowTireImg = new Rect(6,159,6,13);
	protected Rect redTireImg    = new Rect(0,159,6,13);
	
	protected string txtPosition = "1";
	protected string txtPositionTot = null;
	protected string txtTime = null;
	protected string txtBestLapTime = "--:--:--";
	protected string txtLap = null;
	protected string txtLapTot = null;
	
	protected bool temperatureHi = false;
	protected Overlay thermometer 	= null;
	
	protected Overlay speedTrapBg1 = null;
	protected Overlay speedTrapBg2 = null;
	/// <summary>
	/// A value of -1 means the speed trap is hidden; otherwise it holds the time source TotalTime
	/// when it was shown. The pit and message popup times below follow the same rule.
	/// </summary>
	protected float speedTrapShowTime = -1;
	protected int speedTrapLap = 0, speedTrapIndex = 0;
	/// <summary>
	/// Keeps the last non-empty ranking, so GUIShowSpeedTrap can still draw if the manager later
	/// reports an empty array.
	/// </summary>
	protected ElbetiaVehicle[] vehiclesByPos = null;
	
	protected float pitPopupShowTime = -1.0f;
	protected float messagePopupShowTime = -1.0f;
	
	/// <summary>
	/// Starts at float.MaxValue so the first value given to BestTime is always kept.
	/// </summary>
	protected float bestTimeValue = float.MaxValue;
	
	public ElbetiaUI(){
		
		// There is one best-lap slot per championship race plus one per race of the week. It is
		// indexed by ElbetiaOffgame CurrentRace, which has to stay inside this range.
		bestLapTimeValue = new float[ ElbetiaOffgame.NumChampionshipRaces + ElbetiaOffgame.NumRaceOfTheWeek ];
		// Every slot starts at float.MaxValue so the first real lap wins the Mathf.Min in
		// SetBestLapTime.
		for( int i=0; i<bestLapTimeValue.Length; ++i ){
			bestLapTimeValue[ i ] = float.MaxValue;
		}
		
		layer = GameCamera.Instance.GetComponent<OverlaysLayer>();
	
		skin = Resources.Load( "Skin", typeof( GUISkin ) ) as GUISkin;		
		
		// Only the handles of atlas 3 and atlas 1 are kept. o3 backs the HUD and the popups, and
		// o1 backs the offgame frame, the logos and the help and speed-trap backgrounds.
		RegisterBatch( "offgame_5", 1, "Offgame/atlas_cups" );
		RegisterBatch( "offgame_4", 512, "Offgame/atlas_4" );
		var o3 = RegisterBatch( "offgame_3", 512, "Offgame/atlas_3" );
		var o1 = RegisterBatch( "offgame_1", 512, "Offgame/atlas_1" );
		RegisterBatch( "offgame_2", 512, "Offgame/atlas_2" );
		
		RegisterBatch( "startpage", 1, "Offgame/StartpageBackground" );
		
		// HideInGame shows this frame and ShowInGame hides it, so it covers the screen whenever
		// the HUD is off.
		offgameFrame	= new Composition( o1, Matrix4x4.identity,
						new Rect(  45, 45, 6, 3 ),
						new Rect(   -2,  0, 804, 600 ),
						new Rect( 293,276, 96, 93 ),
						true, Color.white );
		
		smallLogos	= new Overlay( o1, Matrix4x4.identity,
						new Rect( 0, 0, 310, 59 ),
						new Rect( 135,452, 310, 59 ),
						Color.white );
		
		// Every HUD overlay has to be added before the visibility list is sized from
		// ingameOverlays.Count further down. An overlay added later would have no saved visibility
		// slot.
		ingameOverlays = new List<Overlay>();
		
		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 0, 543, 173, 48 ),
				new Rect( 339, 312, 173, 48 ),
				Color.white
			)
		);
		
		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 22, 517, 82, 24 ),
				new Rect( 141, 315, 82, 24 ),
				Color.white
			)
		);
		
		// The nitro, fuel and damage bars are kept as fields because their setters slide
		// ScreenRect horizontally while the image rect stays. This leaves less of the bar on
		// screen as the value drops.
		ingameOverlays.Add(
			nitroBar = new Overlay( o3, Matrix4x4.identity,
				new Rect( 0, 545, 171, 24 ),
				new Rect( 0, 355, 171, 24 ),
				Color.white
			)
		);
		
		ingameOverlays.Add(
			fuelBar = new Overlay( o3, Matrix4x4.identity,
				new Rect( 0, 577, 142, 13 ),
				new Rect( 0, 329, 142, 13 ),
				Color.white
			)
		);
		
		ingameOverlays.Add(
			damageBar = new Overlay( o3, Matrix4x4.identity,
				new Rect( 24, 522, 77, 16 ),
				new Rect( 141, 339, 77, 16 ),
				Color.white
			)
		);
		
		// Saves the normal fuel image so SetGas can switch back from fuelBarLowImg when fuel rises
		// above the threshold.
		fuelBarOkImg  = fuelBar.ImageRect;
		fuelBarLowImg = new Rect( 0, 342, 142, 13 );
		
		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 0, 517, 215, 75 ),
				new Rect( 297, 361, 215, 75 ),
				Color.white
			)
		);
		
		// Until the first SetDamage call, 8 is above 6, so a visible HUD shows the damage frame
		// and the Hi damage label.
		damageBars = 8;
		
		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 607, 438, 182, 134 ),
				new Rect( 0, 378, 182, 134 ),
				Color.white
			)
		);
		
		// UpdateBefore rotates the speed needle about arrowVelCenter by replacing its Transform
		// each frame.
		ingameOverlays.Add(
			arrowVel = new Overlay( o3, Matrix4x4.identity,
				new Rect( 699, 448, 24, 81 ),
				new Rect( 182, 431, 24, 81 ),
				Color.white
			)
		);
		
		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 12, 412, 43, 88 ),
				new Rect( 0, 237, 43, 88 ),
				Color.white
			)
		);

		greenTireImg  = new Rect(12,159,6,13);
		yellowTireImg = new Rect(6,159,6,13);
		redTireImg    = new Rect(0,159,6,13);

		// All four tire overlays start on the green image and always share one image rect, which
		// SetTires swaps for all of them together.
		tireOverlays = new Overlay[ 4 ];
		tireOverlays[0] =
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 13, 425, 6, 13 ),
				greenTireImg,
				Color.white
			);
		tireOverlays[1] =
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 46, 425, 6, 13 ),
				greenTireImg,
				Color.white
			);
		tireOverlays[2] =
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 46, 474, 6, 13 ),
				greenTireImg,
				Color.white
			);
		tireOverlays[3] =
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 13, 474, 6, 13 ),
				greenTireImg,
				Color.white
			);

		tiresColor = TireColor.Green;
		foreach( Overlay to in tireOverlays ){
			ingameOverlays.Add( to );
		}

		ingameOverlays.Add(
			new Overlay( o3, Matrix4x4.identity,
				new Rect( 70, 407, 33, 97 ),
				new Rect( 47, 232, 33, 97 ),
				Color.white
			)
		);
		
		// The thermometer starts full and blue until the first SetTemperature call.
		ingameOverlays.Add(
			thermometer = new Overlay( o3, Matrix4x4.identity,
				thermoScrRect,
				thermoBlueRect,
				Color.white
			)
		);

		// raceData is 75 pixels tall here. ShowInGame crops it to 60 pixels for qualifications,
		// where GUIUpdate also skips the lap and position labels.
		ingameOverlays.Add(
			raceData = new Overlay( o3, Matrix4x4.identity,
				new Rect( 549, 11, 251, 75 ),
				new Rect( 261, 437, 251, 75 ),
				Color.white
			)
		);
		
		qualifications = false;

		// The list is created with Capacity equal to the overlay count and then filled with that
		// many true entries by counting down.
		ingameOverlaysVisibility = new List<bool>( ingameOverlays.Count );
		for( int i = ingameOverlaysVisibility.Capacity -1; i>=0; --i ){
			ingameOverlaysVisibility.Add( true );
		}
		// The HUD starts visible, so ShowInGame returns at once until a HideInGame call has filled
		// the saved visibility list.
		ingameVisible = true;
		
		// Three warning frames. UpdateBefore toggles them only while the HUD is visible, and
		// HideInGame forces all of them off.
		damageHiFrame	= new Composition( o3, Matrix4x4.identity,
						new Rect(  8, 0, 14, 16 ),
						new Rect( 97, 523, 54, 16 ),
						new Rect( 18,159, 30, 16 ),
						true, Color.white );
		
		nitroLoFrame	= new Composition( o3, Matrix4x4.identity,
						new Rect(  8, 0, 14, 16 ),
						new Rect(167, 549, 42, 16 ),
						new Rect( 18,159, 30, 16 ),
						true, Color.white );
		
		fuelLoFrame		= new Composition( o3, Matrix4x4.identity,
						new Rect(  8, 0, 14, 16 ),
						new Rect(140, 576, 38, 16 ),
						new Rect( 18,159, 30, 16 ),
						true, Color.white );
		
		// This single overlay instance is the backdrop of the pause, quit, skip, confirm and pit
		// popups.
		Overlay popupOverlay = new Overlay( o3, Matrix4x4.identity,
			new Rect( 191, 183, 405, 105 ),
			new Rect( 0, 54, 405, 105 ),
			Color.white
		);
		
		// The help popup background is built from seven pieces: two rows of paired 300x99 tiles, a
		// third row below, and a 291x38 strip over the top.
		Overlay overlayBlueA1 = new Overlay( o1, Matrix4x4.identity,
			new Rect( 100, 142, 300, 99 ),
			new Rect( 0, 175, 300, 99 ),
			Color.white
		);

		Overlay overlayBlueA2 = new Overlay( o1, Matrix4x4.identity,
			new Rect( 100, 241, 300, 99 ),
			new Rect( 0, 175, 300, 99 ),
			Color.white
		);

		Overlay overlayBlueB1 = new Overlay( o1, Matrix4x4.identity,
			new Rect( 400, 142, 300, 99 ),
			new Rect( 100, 74, 300, 99 ),
			Color.white
		);

		Overlay overlayBlueB2 = new Overlay( o1, Matrix4x4.identity,
			new Rect( 400, 241, 300, 99 ),
			new Rect( 100, 74, 300, 99 ),
			Color.white
		);

		Overlay overlayBlueC = new Overlay( o1, Matrix4x4.identity,
			new Rect( 150, 142, 291, 38 ),
			new Rect( 0, 276, 291, 38 ),
			Color.white
		);

		Overlay overlayBlueD = new Overlay( o1, Matrix4x4.identity,
			new Rect( 100, 340, 300, 99 ),
			new Rect( 0, 175, 300, 99 ),
			Color.white
		);

		Overlay overlayBlueE = new Overlay( o1, Matrix4x4.identity,
			new Rect( 400, 340, 300, 99 ),
			new Rect( 100, 74, 300, 99 ),
			Color.white
		);

		Overlay warningOverlay = new Overlay( o3, Matrix4x4.identity,
			new Rect( 191, 83, 405, 105 ),
			new Rect( 0, 54, 405, 105 ),
			Color.white
		);
		

		Overlay warningOverlayB = new Overlay( o3, Matrix4x4.identity,
			new Rect( 191, 283, 405, 105 ),
			new Rect( 0, 54, 405, 105 ),
			Color.white
		);


		// Every popup lives in one holder named "main_holder". The show, hide and update code
		// looks it up by that name each time.
		PopupsHolder holder = RegisterPopupsHolder( "main_holder" );
		
		pausePopup = holder.CreatePopup( "popup_pause" );
		pausePopup.AddOverlay( popupOverlay );
		// The button ids given here ("play", "yes", "no") are the strings UpdateBefore compares
		// with ButtonClicked.
		pausePopup.AddGUIText( string.Empty, new Rect( 191, 228, 405, 20 ), "GAME PAUSED", skin.GetStyle("PopupLabel") );
		pausePopup.AddGUIButton( "play", new Rect( 380, 265, 48, 12 ), "PLAY", skin.GetStyle("ButtonBig") );

		quitPopup = holder.CreatePopup( "popup_quit" );
		quitPopup.AddOverlay( popupOverlay );
		quitPopup.AddGUIText( string.Empty, new Rect( 191, 228, 405, 20 ), "QUIT THE RACE?", skin.GetStyle("PopupLabel") );
		quitPopup.AddGUIButton( "yes", new Rect( 339, 265, 40, 12 ), "YES", skin.GetStyle("ButtonBig") );
		quitPopup.AddGUIButton( "no", new Rect( 403, 265, 34, 12 ), "NO", skin.GetStyle("ButtonBig") );

		helpPopup = holder.CreatePopup( "popup_help" );
		helpPopup.AddOverlay( overlayBlueA1 );
		helpPopup.AddOverlay( overlayBlueA2 );
		helpPopup.AddOverlay( overlayBlueB1 );
		helpPopup.AddOverlay( overlayBlueB2 );
		helpPopup.AddOverlay( overlayBlueC );
		helpPopup.AddOverlay( overlayBlueD );
		helpPopup.AddOverlay( overlayBlueE );
		// The help text item is named "text" and starts empty. Its content arrives in the ItemDesc
		// passed on each Push.
		helpPopup.AddGUIText( "text", new Rect( 137, 194, 530, 202 ), string.Empty, skin.GetStyle("LabelMidLeft"));
		
		skipPopup = holder.CreatePopup( "popup_skip" );
		skipPopup.AddOverlay( popupOverlay );
		skipPopup.AddGUIText( string.Empty, new Rect( 191, 228, 405, 20 ), "SKIP QUALIFICATION?", skin.GetStyle("PopupLabel") );
		skipPopup.AddGUIButton( "yes", new Rect( 339, 265, 40, 12 ), "YES", skin.GetStyle("ButtonBig") );
		skipPopup.AddGUIButton( "no", new Rect( 403, 265, 34, 12 ), "NO", skin.GetStyle("ButtonBig") );
		
		confPopup = holder.CreatePopup( "popup_confirm" );
		confPopup.AddOverlay( popupOverlay );
		confPopup.AddGUIText( string.Empty, new Rect( 191, 228, 405, 20 ), "ARE YOU SURE?", skin.GetStyle("PopupLabel") );
		confPopup.AddGUIButton( "yes", new Rect( 339, 265, 40, 12 ), "YES", skin.GetStyle("ButtonBig") );
		confPopup.AddGUIButton( "no", new Rect( 403, 265, 34, 12 ), "NO", skin.GetStyle("ButtonBig") );
		
		// The help popup's PLAY button is added after the other popups and without a style.
		// UpdateBefore closes the help popup and resumes time when it is clicked.
		helpPopup.AddGUIButton( "play", new Rect( 380, 415, 48, 10 ), "PLAY" );
		
		pitPopup = holder.CreatePopup( "popup_pit" );
		pitPopup.AddOverlay( popupOverlay );
		// The pit, message and warning popups have only a "text" item and no buttons. They close
		// by timeout in UpdateBefore or by an explicit Hide call.
		pitPopup.AddGUIText( "text", new Rect( 191, 228, 405, 20 ), string.Empty, skin.GetStyle("PopupLabel") );
		
		messagePopup = holder.CreatePopup( "popup_message" );
		messagePopup.AddOverlay( warningOverlay );
		messagePopup.AddGUIText( "text", new Rect( 191, 128, 405, 20 ), string.Empty, skin.GetStyle("PopupLabel") );
		
		warningPopup = holder.CreatePopup( "popup_warning" );
		warningPopup.AddOverlay( warningOverlayB );
		warningPopup.AddGUIText( "text", new Rect( 191, 328, 405, 20 ), string.Empty, skin.GetStyle("PopupLabel") );
	}
	
	public Overlay SmallLogos{
		get{ return smallLogos; }
	}
	
	public string Position{
		get{ return txtPosition; }
	}
	
	public string Time{
		get{ return txtTime; }
	}
	
	public float LastRaceTime{
		set{ lastRaceTime = value; }
		get{ return lastRaceTime; }
	}
	
	public float BestTime{
		// Keeps the smaller value: setting 90000 and then 95000 leaves 90000.
		set{ bestTimeValue = Mathf.Min( bestTimeValue, value ); }
		get{ return bestTimeValue; }
	}
	
	public float[] BestLapTime{
		// Returns the array itself, so writes by a caller change what ShowInGame and
		// SetBestLapTime work from.
		get{ return bestLapTimeValue; }
	}
	
	public bool Qualifications{
		get{ return qualifications; }
	}
	
	public void HideInGame(){
		// Without this guard a second call would overwrite the saved visibility with the all-false
		// state set by the first call.
		if( !ingameVisible ) return;
		
		offgameFrame.Visibility = true;
		damageHiFrame.Visibility = false;
		nitroLoFrame.Visibility = false;
		fuelLoFrame.Visibility = false;
			
		// Each overlay's visibility is saved before it is hidden, so ShowInGame can restore
		// overlays that were hidden on their own.
		for( int i = 0; i < ingameOverlays.Count; ++i ){
			ingameOverlaysVisibility[ i ] = ingameOverlays[ i ].Visibility;
			ingameOverlays[ i ].Visibility = false;
		}
		
		ingameVisible = false;
		
		// The speed-trap backgrounds and the pit popup are dismissed now rather than left for the
		// timeouts in UpdateBefore.
		if( speedTrapShowTime > 0 ){
			HideSpeedTrap();
		}
		if( pitPopupShowTime > 0 ){
			HidePitPopup();
		}
	}
	
	public void ShowInGame( bool _qualifications ){
		// Returns at once while the HUD is visible, so the qualifications flag and raceData size
		// change only on a real hidden-to-shown switch.
		if( ingameVisible ) return;
		
		qualifications = _qualifications;
		
		// The shorter 60-pixel panel crops off the lap and position strip during qualifications.
		if( qualifications ){
			raceData.ScreenRect	= new Rect( 549, 11, 251, 60 );
			raceData.ImageRect	= new Rect( 261, 437, 251, 60 );
		}else{
			raceData.ScreenRect	= new Rect( 549, 11, 251, 75 );
			raceData.ImageRect	= new Rect( 261, 437, 251, 75 );
		}
		
		offgameFrame.Visibility = false;
		
		for( int i = 0; i < ingameOverlays.Count; ++i ){
			ingameOverlays[ i ].Visibility = ingameOverlaysVisibility[ i ];
		}
		
		// Reads ElbetiaOffgame.Instance without an OffGame.IsValid check, so ShowInGame needs the
		// offgame instance to exist.
		int race = ElbetiaOffgame.Instance.CurrentRace;
		if( bestLapTimeValue[ race ] == float.MaxValue ){
			txtBestLapTime = "--:--:--";
		}else{
			txtBestLapTime = StringUtils.MillisecondsToTime( bestLapTimeValue[ race ], true );
		}
		
		ingameVisible = true;
	}
	
	public void SetPosition( int pos ){
		playerPos = pos;
		txtPosition = pos.ToString();
	}
	
	public void SetRaceTime( float raceTime ){
		txtTime = StringUtils.MillisecondsToTime( raceTime, true );
	}
	
	public void SetBestLapTime( float time ){
		
		// Laps are recorded only while the offgame instance is valid. For example, slot 72000 and
		// a new lap of 70500 give 70500 and its formatted text.
		if( OffGame.IsValid ){
			int race = ElbetiaOffgame.Instance.CurrentRace;
			bestLapTimeValue[ race ] = Mathf.Min( bestLapTimeValue[ race ], time );
			txtBestLapTime = StringUtils.MillisecondsToTime( bestLapTimeValue[ race ], true );
		}
	}
	
	public void SetLapTime( float time ){
	}
	
	public void SetLap( int lapCount ){
		txtLap = lapCount.ToString();
	}
	
	public void SetTemperature( float temperature ){
		// Temperature is treated as 0 to 1. It counts as hot above 0.7, which also selects the red
		// image.
		temperatureHi = ( temperature > 0.7f );
		
		// Pixels removed from the top, round(65 * (1 - t)). For t = 0.2 this is 52, so the screen
		// rect becomes y 466 and height 30, and the image rect becomes y 299 and height 30. At t =
		// 0 a 17-pixel base is still left.
		int fill = Mathf.RoundToInt( ( thermoScrRect.height -17 ) * ( 1.0f - temperature ) );
		
		Rect newScrRect = new Rect(	thermoScrRect.xMin,
									thermoScrRect.yMin + fill,
									thermoScrRect.width,
									thermoScrRect.height - fill );
		
		Rect newImgRect = ( !temperatureHi ) ? thermoBlueRect : thermoRedRect;
		
		// Rect is a struct, so this change affects only the local copy and not the static blue or
		// red rect.
		newImgRect.y += fill;
		newImgRect.height -= fill;
		
		thermometer.ScreenRect = newScrRect;
		thermometer.ImageRect = newImgRect;
	}
	
	public void SetTires( float tires ){
		// Wear bands: above 0.625 is green, above 0.25 is yellow, and everything else is red, so
		// exactly 0.625 shows yellow. GUIUpdate adds the WORN TIRES label while the band is red.
		if( tires > 0.625f ){
			if( tiresColor != TireColor.Green ){
				foreach( Overlay to in tireOverlays ){
					to.ImageRect = greenTireImg;
				}
				tiresColor = TireColor.Green;
			}
		}else if( tires > 0.25f ){
			if( tiresColor != TireColor.Yellow ){
				foreach( Overlay to in tireOverlays ){
					to.ImageRect = yellowTireImg;
				}
				tiresColor = TireColor.Yellow;
			}
		}else{
			if( tiresColor != TireColor.Red ){
				foreach( Overlay to in tireOverlays ){
					to.ImageRect = redTireImg;
				}
				tiresColor = TireColor.Red;
			}
		}
	}
	
	public void SetGas( float gas  ){
		// The bar is shifted left by round(-142 * (1 - gas)): gas 1 gives x 0 and gas 0.5 gives x
		// -71, which moves half the bar off screen.
		fuelBar.ScreenRect = new Rect( Mathf.RoundToInt( -142 * ( 1.0f - gas ) ), 577, 142, 13 );

		// The two checks cannot both fire in one call because each needs the opposite fuelBarLo
		// state. The radio fuel sound plays only when gas first drops to 0.35405 or below.
		if( fuelBarLo && gas > 0.35405f ){
			fuelBarLo = false;
			fuelBar.ImageRect = fuelBarOkImg;
		}
		if( !fuelBarLo && gas <= 0.35405f ){
			fuelBarLo = true;
			fuelBar.ImageRect = fuelBarLowImg;
			Singleton<SoundsManager>.Instance.PlaySound( TestGame.Instance.sndRadioFuel );
		}
	}
	
	public void SetNitro( float nitro ){
		// The bar shifts by up to 153 pixels: nitro 0 gives x -153. The nitro-low checks use xMin
		// < -150, which holds only when nitro is below about 0.02.
		nitroBar.ScreenRect = new Rect( Mathf.RoundToInt( -153 * ( 1.0f - nitro ) ), 545, 171, 24 );
	}
	
	public void SetDamage( float damage ){
		// Returns while the HUD is hidden, so damageBars keeps its last in-game value.
		if( !ingameVisible ) return;
		
		// x = 24 + round(-70 * (1 - damage)): damage 1 gives 24 and damage 0 gives -46.
		damageBar.ScreenRect = new Rect( 24 + Mathf.RoundToInt( -70 * ( 1.0f - damage ) ), 522, 77, 16 );
		// floor(damage * 8): damage 0.8 gives 6, damage 0.9 gives 7 and damage 1.0 gives 8.
		int bars = Mathf.FloorToInt( damage * 8 );
		if( damageBars != bars ){
			// The crash radio plays on reaching step 7 or 8.
			if( bars == 7 ){
				Singleton<SoundsManager>.Instance.PlaySound( TestGame.Instance.sndRadioCrash );
			}else if( bars == 8 ){
				Singleton<SoundsManager>.Instance.PlaySound( TestGame.Instance.sndRadioCrash );
			}
			damageBars = bars;
		}
	}
	
	public void ShowPitPopup( string text ){
		// Ignored during qualifications. An open pit popup is replaced, and the new show time
		// starts the 1.5-second timeout checked in UpdateBefore.
		if( qualifications ) return;
		
		if( pitPopupShowTime > 0 ){
			HidePitPopup();
		}
		
		Debug.Log( "ShowPitPopup" );
		
		Dictionary<string, Popup.ItemDesc> args = new Dictionary<string, Popup.ItemDesc>();
		args.Add( "text", new Popup.ItemDesc( true, text ) );
		GetPopupHolder("main_holder").Push( "popup_pit", args );
		
		pitPopupShowTime = timeSource.TotalTime; 
	}
	
	public void HidePitPopup(){
		if( qualifications ) return;
		
		Debug.Log( "HidePitPopup" );
		
		GetPopupHolder("main_holder").Remove( "popup_pit" );
		
		pitPopupShowTime = -1;
	}
	
	public void ShowMessagePopup( string text ){
		
		// Works the same way as the pit popup, but during qualifications too, and with a
		// 2.5-second timeout.
		if( messagePopupShowTime > 0 ){
			HideMessagePopup();
		}
		
		Debug.Log( "ShowMessagePopup" );
		
		Dictionary<string, Popup.ItemDesc> args = new Dictionary<string, Popup.ItemDesc>();
		args.Add( "text", new Popup.ItemDesc( true, text ) );
		GetPopupHolder("main_holder").Push( "popup_message", args );
		
		messagePopupShowTime = timeSource.TotalTime; 
	}
	
	public void HideMessagePopup(){
		
		Debug.Log( "HideMessagePopup" );
		
		GetPopupHolder("main_holder").Remove( "popup_message" );
		
		messagePopupShowTime = -1;
	}
	
	public void ShowWarningPopup( string text ){
		// Sets no timer, so the warning stays until HideWarningPopup is called.
		Dictionary<string, Popup.ItemDesc> args = new Dictionary<string, Popup.ItemDesc>();
		args.Add( "text", new Popup.ItemDesc( true, text ) );
		GetPopupHolder("main_holder").Push( "popup_warning", args );
	}
	
	public void HideWarningPopup(){
		GetPopupHolder("main_holder").Remove( "popup_warning" );
	}

	public void ShowSpeedTrap( int lap, int index ){
		if( qualifications ) return;

		// Any current speed trap is destroyed first, so each call leaves exactly one pair of
		// background overlays, which lasts 10 seconds.
		if( speedTrapShowTime > 0 ){
			HideSpeedTrap();
		}
		
		Debug.Log( "ShowSpeedTrap" );
		
		speedTrapShowTime = timeSource.TotalTime;
		
		// The lap and trap index are kept for GUIShowSpeedTrap, which compares every shown car's
		// time at this trap.
		speedTrapLap = lap;
		speedTrapIndex = index;
		
		var o1 = GetBatch( "offgame_1" );
		
		speedTrapBg1 = new Overlay( o1, Matrix4x4.identity,
						new Rect( 490, 89, 400, 99 ),
						new Rect( 0, 175, 400, 99 ),
						Color.white );
		
		speedTrapBg2 = new Overlay( o1, Matrix4x4.identity,
						new Rect( 490, 188, 400, 3 ),
						new Rect( 0, 175, 400, 3 ),
						Color.white );
	}
	
	public void HideSpeedTrap(){
		if( qualifications ) return;
		
		Debug.Log( "HideSpeedTrap" );
		
		// Within this class it is only called when speedTrapShowTime > 0, which keeps both
		// overlays non-null here.
		speedTrapBg1.Destroy();
		speedTrapBg2.Destroy();
		speedTrapBg1 = speedTrapBg2 = null;
		speedTrapShowTime = -1;
	}	
	
	public void Reset(){
		
		txtLap = "1";
		// The totals are stored with a leading slash, so GUIUpdate draws them directly after the
		// lap and position numbers.
		txtPositionTot	= "/" + RacingGame.Instance.Vehicles.Length;
		txtLapTot		= "/" + RacingGame.Instance.laps;
	}
	
	public override void Initialize(){
		base.Initialize();
	}
	
	public override void Destroy() {
		
		base.Destroy();
	}
	
	public void ShowConfirmPopup(){
		// Only pushes the popup. UpdateBefore handles its yes and no buttons.
		if( !confPopup.IsVisible )
			GetPopupHolder("main_holder").Push( "popup_confirm" );
	}
	
	public void ShowTipsPopup( string tips ){
		
		PopupsHolder holder = GetPopupHolder("main_holder");
		
		// Resuming before the old help popup is removed pairs with the Pause made when it was
		// pushed. Each pushed help popup therefore leaves exactly one pause outstanding.
		if( holder.IsInStack( "popup_help" ) ){
			if( Game.IsValid ){
				Game.Instance.TimeSource.Resume();
			}
			holder.Remove( "popup_help" );
		}
		
		Dictionary<string, Popup.ItemDesc> args = new Dictionary<string, Popup.ItemDesc>();
		args.Add( "text", new Popup.ItemDesc( true, tips ) );
		holder.Push( "popup_help", args );
		
		if( Game.IsValid ){
			Game.Instance.TimeSource.Pause();
		}
	}
	
	public override void UpdateBefore(){
		
		Update();
		
		// The order matters: timeouts first, then the button flags set by the previous GUIUpdate,
		// then the pause key. The automatic pause popup and the popup button handling come after
		// those.
		if( messagePopupShowTime > 0 &&
			timeSource.TotalTime > messagePopupShowTime + 2.5f ){
			HideMessagePopup();
		}
		
		if( !qualifications &&
			speedTrapShowTime > 0 &&
			timeSource.TotalTime > speedTrapShowTime + 10.0f ){
			HideSpeedTrap();
		}
		
		if( !qualifications && pitPopupShowTime > 0 && 
			timeSource.TotalTime > pitPopupShowTime + 1.5f ){
			HidePitPopup();
		}
		
		if( showQuitPopup ){
			// Each flag is cleared as soon as it is read, so a single click acts once. A popup
			// that is already visible is not pushed again.
			showQuitPopup = false;
			if( !quitPopup.IsVisible ){
				GetPopupHolder("main_holder").Push( "popup_quit" );
				Game.Instance.TimeSource.Pause();
			}
		}
		
		if( showHelpPopup ){
			showHelpPopup = false;
			if( !helpPopup.IsVisible ){
				PopupsHolder holder = GetPopupHolder("main_holder");
				if( holder.IsInStack( "popup_help" ) ){
					if( Game.IsValid ){
						Game.Instance.TimeSource.Resume();
					}
					holder.Remove( "popup_help" );
				}
								
				Dictionary<string, Popup.ItemDesc> args = new Dictionary<string, Popup.ItemDesc>();
				args.Add( "text", new Popup.ItemDesc( true, "Drive with arrow keys. X for rear view. C to change camera.\nUse Z key for Nitro. When Nitro is empty, refill at a pit stop.\nAlso go into the pit lane to refuel, change tires, and repair damage.\nTake advantage of slipstreams, but watch your car's temperature!" ) );
				holder.Push( "popup_help", args );
				
				if( Game.IsValid ){
					Game.Instance.TimeSource.Pause();
				}
			}
		}
		
		if( showSkipPopup ){
			showSkipPopup = false;
			if( !skipPopup.IsVisible ){
				GetPopupHolder("main_holder").Push( "popup_skip" );
				Game.Instance.TimeSource.Pause();
			}
		}
		
		// P, Escape and the PAUSE/PLAY button toggle pause. When paused, time resumes only if the
		// pause popup is the visible one, so these keys cannot dismiss the quit, help or skip
		// popups. When running, time only pauses, and the next block pushes the pause popup.
		if( Game.IsValid ){
			if( Input.GetKeyDown(KeyCode.P) ||
				Input.GetKeyDown(KeyCode.Escape) ||
				playPauseClicked ){
				
				playPauseClicked = false;
				
				if( Game.Instance.TimeSource.IsPaused ){
					if( pausePopup.IsVisible ){
						GetPopupHolder("main_holder").Pop();
						Game.Instance.TimeSource.Resume();
					}
				}else{
					Game.Instance.TimeSource.Pause();
				}
			}
		}
		
		// Whenever time is paused and no other modal popup explains it, the pause popup is pushed.
		// Any pause then ends up showing PAUSED.
		if( Game.IsValid &&
			Game.Instance.TimeSource.IsPaused &&
			!GetPopupHolder("main_holder").IsInStack( "popup_pause" ) &&
			!quitPopup.IsVisible &&
			!helpPopup.IsVisible &&
			!skipPopup.IsVisible &&
			!confPopup.IsVisible
		){
			GetPopupHolder("main_holder").Push( "popup_pause" );
		}
		
		if( pausePopup.IsVisible ){
			if( "play" == pausePopup.ButtonClicked ){
				GetPopupHolder("main_holder").Pop();
				
				Game.Instance.TimeSource.Resume();
			}
		}
		
		if( helpPopup.IsVisible ){
			if( "play" == helpPopup.ButtonClicked ){
				GetPopupHolder("main_holder").Pop();
				if( Game.IsValid ){
					Game.Instance.TimeSource.Resume();
				}
			}
		}
		
		// Both answers pop the quit popup and resume the pause made when it opened. Yes also
		// clears every popup and ends a race of the week, then resumes until the time source is no
		// longer paused before calling Run.
		string qpb;
		if( quitPopup.IsVisible ){
			qpb = quitPopup.ButtonClicked;
			if( "yes" == qpb || "no" == qpb ){
				GetPopupHolder("main_holder").Pop();
				Game.Instance.TimeSource.Resume();
				
				if( "yes" == qpb ){
				
					GetPopupHolder("main_holder").Clear();
					
					if( ElbetiaOffgame.Instance.RaceOfTheWeek ){
						ElbetiaOffgame.Instance.EndRaceOfTheWeek();
					}
				
					while( Game.Instance.TimeSource.IsPaused ){
						Game.Instance.TimeSource.Resume();
					}
					
					ElbetiaOffgame.Instance.Run();
				}
			}
		}

		// The confirm popup never paused time, so it resumes nothing. Yes starts a new
		// championship, shuffles pilot sponsors and moves the offgame UI to ChoosePilot.
		string cpb;
		if( confPopup.IsVisible ){
			cpb = confPopup.ButtonClicked;
			if( "yes" == cpb || "no" == cpb ){
				GetPopupHolder("main_holder").Pop();
				if( "yes" == cpb ){
					GetPopupHolder("main_holder").Clear();
					
					ElbetiaOffgame.Instance.NewChampionship();
					ElbetiaOffgame.Instance.ShufflePilotSponsors();
					ElbetiaOffgame.Instance.UI.State = ChoosePilot.Instance;
				}
			}
		}

		// Yes ends qualifications with float.MaxValue as the time, unfreezes the vehicles and
		// switches to EndQualifications. Time is resumed for both answers.
		string spb;
		if( skipPopup.IsVisible ){
			spb = skipPopup.ButtonClicked;
			if( "yes" == spb || "no" == spb ){
				GetPopupHolder("main_holder").Pop();
				if( "yes" == spb ){
				
					GetPopupHolder("main_holder").Clear();
				
					ElbetiaOffgame.Instance.EndQualifications( float.MaxValue );
					RacingGame.Instance.FreezeVehicles( false );
					State = EndQualifications.Instance;
				}
				Game.Instance.TimeSource.Resume();
			}
		}
		
		if( !Game.IsValid ) return;
		
		// The frames follow the same thresholds GUIUpdate uses for its Hi label styles.
		if( ingameVisible ) {
			damageHiFrame.Visibility = ( damageBars > 6 );
			nitroLoFrame.Visibility = ( nitroBar.ScreenRect.xMin < -150 );
			fuelLoFrame.Visibility = fuelBarLo;
		}
		
		// Only the first race data with NotifyChanges drives the HUD. The loop breaks after it.
		foreach( VehicleRaceData vehicleRaceData in RacingGame.Instance.VehicleRaceDatas ){
			
			if( vehicleRaceData.NotifyChanges ){
				
				SetRaceTime( vehicleRaceData.RaceTime );
				if( vehicleRaceData.Lap > 0 && !vehicleRaceData.RaceEnded ){
					SetLapTime( vehicleRaceData.CurrentLapTime );
				}
				
				VehiclePhysics physics = vehicleRaceData.gameObject.GetComponent<VehiclePhysics>();
				
				// Speed in mph is clamped to 0..240 and mapped to -120..120 degrees, so 120 mph
				// gives 0 degrees. A vehicle without physics parks the needle at -120.
				float velAngle = ( null != physics )
					? Mathf.Lerp( -120, 120, Mathf.Clamp01( physics.Speed * VehicleUtils.ToMph / 240.0f ) )
					: -120;
				arrowVel.Transform = Overlay.RotateAroundPivot( velAngle, arrowVelCenter );
				
				VehicleTrackData trackData = vehicleRaceData.gameObject.GetComponent<VehicleTrackData>();
				// Wrong way means the forward vector and the track tangent point more than 90
				// degrees apart, which gives a negative dot product.
				showWrongWay = trackData != null && physics != null
								? Vector3.Dot( trackData.TokenTangent, physics.ForwardVector ) < 0 
								: false;
				
				break;
			}
		}

	}
	
	/// <summary>
	/// Lists the leader plus up to five cars around the player, with each car's gap at the chosen
	/// speed trap.
	/// </summary>
	protected void GUIShowSpeedTrap(){
		if( !OffGame.IsValid ) return;
		
		if( TestGame.Instance.VehiclesManager.VehiclesByPosition.Length > 0 ) {
			vehiclesByPos = TestGame.Instance.VehiclesManager.VehiclesByPosition;
		}
		
		if( null == vehiclesByPos || 0 == vehiclesByPos.Length ) return;
		
		// The player's position is 1-based, hence the -1. The player's trap time is the reference
		// for every gap.
		float playerSpeedTrapTime = vehiclesByPos[ playerPos -1 ]
					.GetSpeedTrapTime( speedTrapLap, speedTrapIndex );
		
		int numShow = Mathf.Min( 5, vehiclesByPos.Length );
		// Row 0 is always the leader, so the window starts at position 2 or later. With 8 cars and
		// the player 6th, start is 4 and end is 8. With the player 8th, the end is clamped to 8
		// and the start moved back to 4.
		int startIdx = Mathf.Max( 2, playerPos - numShow/2);
		int endIdx = startIdx + numShow -1;
		if( endIdx > vehiclesByPos.Length ){
			endIdx = vehiclesByPos.Length;
			startIdx = endIdx - numShow +1;
		}
		
		ElbetiaVehicle[] showVehicles = new ElbetiaVehicle[ numShow +1 ];
		
		showVehicles[0] = vehiclesByPos[ 0 ];
		
		int si=startIdx;
		int di=1;
		while( si <= endIdx ){
			showVehicles[ di ] = vehiclesByPos[ si-1 ];
			++si;
			++di;
		}
		
		int xpos = 584;
		int xname = 615;
		int xtime = 718;
		int ypos= 97;
		
		foreach( ElbetiaVehicle vh in showVehicles ){
			
			ElbetiaOffgame.Pilot pilot = ElbetiaOffgame.Instance.GetPilot( vh.pilotId );
			
			// The row whose race data has NotifyChanges is drawn in orange with a fixed zero gap.
			// This is the same flag UpdateBefore uses to pick the car that drives the HUD.
			if( vh.RaceData.NotifyChanges ){
				GUI.Label( new Rect( xpos, ypos, 30, 14 ), vh.RaceData.Position.ToString(), "LabelOrange" );
				GUI.Label( new Rect( xname, ypos, 102, 14 ), pilot.name, "LabelOrange" );
				GUI.Label( new Rect( xtime+7, ypos, 86, 14 ), "00:00:00", "LabelOrange" );
			}else{
				
				bool isValid = vh.IsSpeedTrapTimeValid( speedTrapLap, speedTrapIndex );
				string timediff = "--:--:--";
				if( isValid ){
					float diff = playerSpeedTrapTime -
						vh.GetSpeedTrapTime( speedTrapLap, speedTrapIndex );
					// The sign is "-" when the player's trap time is greater than or equal to the
					// other car's and "+" otherwise, followed by the absolute gap.
					timediff = ( diff >= 0 ) ? "-" : "+";
					timediff += StringUtils.MillisecondsToTime( Mathf.Abs( diff ), true );
				}
				
				GUI.Label( new Rect( xpos, ypos, 30, 14 ), vh.RaceData.Position.ToString(), "LabelWhite" );
				GUI.Label( new Rect( xname, ypos, 102, 14 ), pilot.name, "LabelWhite" );
				GUI.Label( new Rect( xtime, ypos, 86, 14 ), timediff, "LabelWhite" );
			}			
			
			// Rows are 15 pixels apart, starting at y 97.
			ypos+=15;
		}
	}
	
	public override void GUIUpdate(){
		
		// Buttons drawn here only set flags, and the following UpdateBefore turns them into popups
		// and pauses.
		GUI.skin = skin;
		
		base.GUIUpdate();

		if( RacingState.Instance == State ){
			
			// Races 16 and 18 use the RaceNameSmall style with their own x offsets.
			if( OffGame.IsValid && ElbetiaOffgame.Instance.CurrentRace == 16 ){
				GUI.Label( new Rect( 646, 554, 80, 10 ),
					ElbetiaOffgame.Instance.CurrentRaceName, "RaceNameSmall" );
			}else if( OffGame.IsValid && ElbetiaOffgame.Instance.CurrentRace == 18 ){
				GUI.Label( new Rect( 640, 554, 80, 10 ),
					ElbetiaOffgame.Instance.CurrentRaceName, "RaceNameSmall" );
			}else{
				GUI.Label( new Rect( 657, 554, 80, 10 ),
					(!OffGame.IsValid) ? "NEW JERSEY" : ElbetiaOffgame.Instance.CurrentRaceName );
			}
			
			if( qualifications ){
				// Skip and help clicks are ANDed with "not paused", so they do nothing while
				// paused. PAUSE/PLAY is left unguarded so it can resume the game.
				showSkipPopup = GUI.Button( new Rect( 459, 584, 124, 10 ),
					"SKIP QUALIFICATION" ) &&
					( !Game.IsValid || !Game.Instance.TimeSource.IsPaused );
			}
			// Game.Instance is used here without a Game.IsValid check, so the racing state needs a
			// game instance.
			playPauseClicked = GUI.Button( new Rect( 583, 584, 46, 10 ),
				(!Game.Instance.TimeSource.IsPaused) ? "PAUSE" : "PLAY" );
			
			showHelpPopup = GUI.Button( new Rect( 633, 584, 38, 10 ), "HELP" ) && 
				( !Game.IsValid || !Game.Instance.TimeSource.IsPaused );
			showQuitPopup = GUI.Button( new Rect( 754, 584, 36, 10 ), "EXIT" );
			
			if( playPauseClicked || showHelpPopup || showQuitPopup || showSkipPopup ) {
				ElbetiaOffgame.Instance.PlayClick();
			}
			
			if( Singleton<SoundsManager>.Instance.SoundsActive ){
				if( GUI.Button( new Rect( 675, 584, 73, 10 ), "SOUND ON" ) &&
					!Game.Instance.TimeSource.IsPaused ){
					ElbetiaOffgame.Instance.PlayClick();
					Singleton<SoundsManager>.Instance.SoundsActive = false;
				}
			}else{
				if( GUI.Button( new Rect( 675, 584, 73, 10 ), "SOUND OFF" ) &&
					!Game.Instance.TimeSource.IsPaused ){
					ElbetiaOffgame.Instance.PlayClick();
					Singleton<SoundsManager>.Instance.SoundsActive = true;
				}
			}
			
			if( showWrongWay ) {
				
				GUI.Label( new Rect( 191, 378, 405, 20 ),
					"WRONG WAY", "PopupLabel" );
				
			}
			
			if( tiresColor == TireColor.Red ){
				
				GUI.Label( new Rect( 2, 384, 46, 24 ),
					"WORN\nTIRES", "IngameLabelHiBig" );
				
			}

			GUI.Label( new Rect( 103, 526, 40, 10 ),
					"DAMAGE", (damageBars <= 6) ? "IngameLabelLo" : "IngameLabelHi" );

			
			GUI.Label( new Rect( 173, 552, 30, 10 ),
					"NITRO", (nitroBar.ScreenRect.xMin >= -150) ? "IngameLabelLo" : "IngameLabelHi" );
			
			GUI.Label( new Rect( 147, 579, 26, 10 ),
					"FUEL", (!fuelBarLo) ? "IngameLabelLo" : "IngameLabelHi" );
			
			
			ElbetiaVehicle player = RacingGame.Instance.PlayerVehicle.GetComponent<ElbetiaVehicle>();
			
			float now = timeSource.TotalTime;
			
			if( player != null ){
				// The pit-stop warnings appear only while the player's lap is at most the race lap
				// count.
				if( player.RaceData.Lap <= TestGame.Instance.laps ){
					// Each warning blinks on for 1.1 of every 1.5 seconds, and the 500 and 1000 ms
					// offsets stagger the three. At now = 1.3 s damage is hidden (1300), while
					// fuel (300) and tires (800) show.
					if( damageBars > 6 && Mathf.RoundToInt( now*1000 ) % 1500 < 1100 ){
						GUI.Label( new Rect( 14, 140, 140, 20 ),
							"CAR DAMAGED: MAKE A PIT STOP", "LabelWarning" );
					}
					
					if( ( player.gas <= 0.35405f )
					&& Mathf.RoundToInt( now*1000 + 500 ) % 1500 < 1100 ){
						GUI.Label( new Rect( 14, 120, 140, 20 ),
							"LOW FUEL: MAKE A PIT STOP", "LabelWarning" );
					}
					
					if( player.tires <= 0.25f
					&& Mathf.RoundToInt( now*1000+1000 ) % 1500 < 1100 ){
						GUI.Label( new Rect( 14, 100, 140, 20 ),
							"WORN TIRES: MAKE A PIT STOP", "LabelWarning" );
					}
				}
				
				if( player.nitro <= 0.0f ){
					GUI.Label( new Rect( 14, 80, 140, 20 ),
							"NITRO TANK EXHAUSTED", "LabelWarning" );
				}
				
				// prevGas is updated at the end of each pass, so the fuel radio plays only on the
				// pass where gas first reaches zero.
				if( player.gas <= 0.0f && player.prevGas > 0.0f ){
					Singleton<SoundsManager>.Instance.PlaySound( TestGame.Instance.sndRadioFuel );
				}
				
				// Fuel exhaustion takes priority over overheating whenever gas is at or below
				// zero.
				if( ( player.engineOverheated && player.gas <= 0.0f ) || player.gas <= 0.0f ){
					
					GUI.Label( new Rect( 191, 408, 405, 20 ),
						"FUEL EXHAUSTED\nmake a pit stop", "PopupLabelRed" );
					
				}else if( player.engineOverheated ){
					
					GUI.Label( new Rect( 191, 408, 405, 20 ),
						"OVERHEAT\n refresh engine", "PopupLabelRed" );
						
				}
				
				player.prevGas = player.gas;
			}
			
			GUI.Label( new Rect( 666, 20, 72, 11 ),
				txtBestLapTime, "LabelMidOrange" );
			
			GUI.Label( new Rect( 612, 41, 127, 20 ),
				txtTime, "LabelBig" );
			
			if( !qualifications ){
				
				GUI.Label( new Rect( 689, 72, 22, 11 ),
					txtLap, "LabelMidOrange" );
				GUI.Label( new Rect( 712, 74, 22, 10 ),
					txtLapTot );
				
				GUI.Label( new Rect( 616, 72, 22, 11 ),
					txtPosition, "LabelMidOrange" );
				GUI.Label( new Rect( 639, 74, 22, 10 ),
					txtPositionTot );
				
				// Drawn only within the same 10-second window after which UpdateBefore destroys
				// the speed-trap backgrounds.
				if( speedTrapShowTime > 0 && timeSource.TotalTime < speedTrapShowTime + 10.0f ){
					GUIShowSpeedTrap();
				}
			}
			
		}else if( LoadingPage.Instance == state) {
			// The loading page gets only what base.GUIUpdate drew.
			return;
		}else {
			
			// Outside the race the help button sits further left, and the sound toggle gives way
			// to the music toggle.
			showHelpPopup = GUI.Button( new Rect( 587, 584, 38, 10 ), "HELP" ) && 
				( !Game.IsValid || !Game.Instance.TimeSource.IsPaused );
			if( showHelpPopup ) ElbetiaOffgame.Instance.PlayClick();
			// MENU is offered on every non-race page except the start page and end of
			// qualifications, and it does nothing while paused. With a level loaded it ends a race
			// of the week, undoes garage power-ups, resumes fully and calls Run. Without a level
			// it returns to the start page.
			if( StartPage.Instance != state &&
				EndQualifications.Instance != State &&
				GUI.Button( new Rect( 709, 584, 44, 10 ), "MENU" ) ){
				if( !Game.IsValid || !Game.Instance.TimeSource.IsPaused ){
					
					ElbetiaOffgame.Instance.PlayClick();
					
					GetPopupHolder("main_holder").Clear();
					if( ElbetiaOffgame.Instance.RaceOfTheWeek ){
						ElbetiaOffgame.Instance.EndRaceOfTheWeek();
					}
					if( LevelRoot.IsValid ){
						if( GaragePage.Instance == state ){
							ElbetiaOffgame.Instance.UndoPowerUps();
						}
						while( Game.Instance.TimeSource.IsPaused ){
							Game.Instance.TimeSource.Resume();
						}
						ElbetiaOffgame.Instance.Run();
					}else{
						State = StartPage.Instance;
					}
				}
			}
			
			// The music toggle is ignored while the game is paused. Without a game it always
			// works.
			if( Singleton<SoundsManager>.Instance.MusicActive ){
				if( GUI.Button( new Rect( 633, 584, 70, 10 ), "MUSIC ON" ) &&
					( !Game.IsValid || !Game.Instance.TimeSource.IsPaused ) ){
					ElbetiaOffgame.Instance.PlayClick();
					Singleton<SoundsManager>.Instance.MusicActive = false;
				}
			}else{
				if( GUI.Button( new Rect( 633, 584, 70, 10 ), "MUSIC OFF" ) &&
					( !Game.IsValid || !Game.Instance.TimeSource.IsPaused ) ){
					ElbetiaOffgame.Instance.PlayClick();
					Singleton<SoundsManager>.Instance.MusicActive = true;
				}
			}
		}
	}
}
