/*
 * Runs one racing scene on top of RacingGame: it fills the AI skill table, swaps track-specific
 * textures into scene materials, picks or creates the UI, sets up the grid, AI groups, camera and
 * sounds, and places the cars. The order matters: OnInitializationBefore fills trackSkills before
 * calling the base, and OnInitializationAfter sets UI and its TimeSource before calling the base.
 * After the base call it changes startingPositions, which ResetVehicles then reads. During the
 * race, lap and position events from VehicleRaceData drive UI state changes, from racing to end of
 * qualifications or the reward page. Pause and resume toggle most behaviours in the scene, and
 * destruction clears the swapped textures.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Collections.Generic;

public class TestGame : RacingGame
{
	// Audio sources
	public AudioSource sndMusic;
	/// <summary>
	/// InitializeSounds replaces these sources with new components added to this object, so any
	/// values set in the inspector are overwritten. sndMusic is the only one it does not create.
	/// </summary>
	public AudioSource sndJinglePos;
	public AudioSource snd321;
	public AudioSource sndGo;
	public AudioSource[]	sndRadioRandom;
	public AudioSource	 sndRadioCrash;
	public AudioSource	sndRadioFuel;
	public AudioSource 	sndLastLap;
	public AudioSource 	sndFinish;
	public AudioSource	sndCrowd;
  public AudioSource sndStart;
  public AudioSource sndBox;

  /// <summary>
  /// Created in OnInitializationBefore and updated once per frame in OnUpdateBefore.
  /// OnRaceLapChanged tells it which vehicle finished.
  /// </summary>
  protected ElbetiaVehiclesMng vehiclesManager;

	/// <summary>
	/// Holds the shared materials whose main texture was replaced by a per-track one, so OnDestroy
	/// can clear them. The same material can be added more than once if several mesh filters use
	/// it.
	/// </summary>
	protected List<Material>	dynamicMaterials = new List<Material>();


	#region Properties

  /// <summary>
  /// Hides the base Instance by casting the Game singleton with "as", so it yields null when the
  /// running game is another Game subclass.
  /// </summary>
  public static new TestGame Instance {
    get { return Singleton<Game>.Instance as TestGame; }
  }

  public ElbetiaVehiclesMng VehiclesManager {
    get { return vehiclesManager; }
  }

	#endregion
	
	#region Callbacks

  /// <summary>
  /// Expects UI to be an ElbetiaUI, as OnInitializationAfter sets it up.
  /// </summary>
  protected void OnRacePosChanged(VehicleRaceData sender) {
    (UI as ElbetiaUI).SetPosition(sender.Position);
  }

  protected void OnRaceLapChanged(VehicleRaceData sender) {
    ElbetiaUI ui = UI as ElbetiaUI;
    // Lap events count only while racing: on the grid and reward pages, later crossings are ignored.
    if (ui.State != RacingState.Instance) return;

    // Clamps the shown lap to the race length; with laps = 3, the crossing that makes Lap 4 still
    // shows 3.
    ui.SetLap(Mathf.Min(laps, sender.Lap));
    
    if(ui.State == RacingState.Instance) {
      // The first crossing of the line, which makes Lap 1, starts the race with a popup and
      // RacingState.GO.
      if (sender.Lap == 1) {
        ui.ShowMessagePopup("START");
        RacingState.Instance.GO();
      }

      // Fires once, when Lap reaches laps (for example 3 of 3), and only outside qualifications.
      if (sender.Lap == laps && !ui.Qualifications) {
        SoundsManager.Instance.PlaySound(TestGame.Instance.sndLastLap);
        ui.ShowMessagePopup("FINAL LAP");
      }

      // In qualifications, each crossing re-sends OnStartRace to every vehicle.
      // DontRequireReceiver keeps objects without that handler from raising an error.
      if (ui.Qualifications) {
        foreach (GameObject vehicle in vehicles) {
          vehicle.SendMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
        }
      }
    }

    // From Lap 2 on, a full lap has been driven, so LastLapTime holds a real value. In
    // qualifications, that first full lap ends the session and moves the UI to EndQualifications.
    if (sender.Lap > 1) {
      ui.SetBestLapTime(sender.LastLapTime);

      if (ui.Qualifications) {
        ElbetiaOffgame.Instance.EndQualifications(sender.LastLapTime);
        RacingGame.Instance.FreezeVehicles(false);
        ui.State = EndQualifications.Instance;
      }
    }

    // Can run in the same call as the qualification branch above, and then the final UI state is
    // RewardPage. The vehicle's race time is kept on the UI for the reward page.
    if (sender.RaceEnded) {
			SoundsManager.Instance.PlaySound(TestGame.Instance.sndFinish);

      vehiclesManager.OnRaceEnded(sender.GetComponent<ElbetiaVehicle>());
      ElbetiaOffgame.Instance.OnRaceEnded();
      ui.LastRaceTime = sender.RaceTime;
      ui.State = RewardPage.Instance;
    }
  }

	/// <summary>
	/// Fills trackSkills before the base initialisation runs. It then replaces the main texture of
	/// named materials with a texture for the current track, and forces every main texture in the
	/// scene to trilinear filtering with a fixed mip bias.
	/// </summary>
	protected override void OnInitializationBefore() {
    vehiclesManager = new ElbetiaVehiclesMng();
    // Offsets for the second and third rows of the table: each raises the first two values and
    // lowers the third. For example, the first entry of row three becomes (0.574, 0.624, 83), from
    // (0.560 + 0.014, 0.605 + 0.019, 85 − 2).
    float lapTimeOfs2 = -1f;
    float lapTimeOfs3 = -2f;
    float minSkillOfs2 = 0.01f;
    float maxSkillOfs2 = 0.01f;
    float minSkillOfs3 = 0.014f;
    float maxSkillOfs3 = 0.019f;
    // Rows are indexed by difficulty − 1 and columns by CurrentRace (see OnInitializationAfter).
    // Each row has 24 entries, so CurrentRace must stay below 24 when that lookup runs.
    trackSkills = new TrackSkill[,] {
      {
        new TrackSkill(0.560000f, 0.605000f, 85f, 2f),
        new TrackSkill(0.612000f, 0.655000f, 80f, 2f),
        new TrackSkill(0.610000f, 0.672000f, 46f, 2f),
        new TrackSkill(0.595000f, 0.660000f, 75f, 2f),
        new TrackSkill(0.675000f, 0.755000f, 54f, 2f),
        new TrackSkill(0.585000f, 0.635000f, 83f, 2f),
        new TrackSkill(0.645000f, 0.715000f, 46f, 2f),
        new TrackSkill(0.575000f, 0.635000f, 80f, 2f),
        new TrackSkill(0.590000f, 0.636000f, 94f, 2f),
        new TrackSkill(0.565000f, 0.630000f, 71f, 2f),
        new TrackSkill(0.562000f, 0.608000f, 78f, 2f),
        new TrackSkill(0.590000f, 0.720000f, 44f, 2f),
        new TrackSkill(0.590000f, 0.635000f, 81f, 2f),
        new TrackSkill(0.575000f, 0.633000f, 88f, 2f),
        new TrackSkill(0.665000f, 0.745000f, 51f, 2f),
        new TrackSkill(0.575000f, 0.615000f, 78f, 2f),
        new TrackSkill(0.663000f, 0.743000f, 53f, 2f),
        new TrackSkill(0.580000f, 0.640000f, 80f, 2f),
        new TrackSkill(0.625000f, 0.703000f, 49f, 2f),
        new TrackSkill(0.555000f, 0.590000f, 79f, 2f),
        new TrackSkill(0.560000f, 0.630000f, 81f, 2f),
        new TrackSkill(0.573000f, 0.630000f, 81f, 2f),
        new TrackSkill(0.570000f, 0.616000f, 75f, 2f),
        new TrackSkill(0.667000f, 0.743000f, 53f, 2f)
      },

      {
        new TrackSkill(0.560000f+minSkillOfs2, 0.605000f+maxSkillOfs2, 85f+lapTimeOfs2, 2f),
        new TrackSkill(0.612000f+minSkillOfs2, 0.655000f+maxSkillOfs2, 80f+lapTimeOfs2, 2f),
        new TrackSkill(0.610000f+minSkillOfs2, 0.672000f+maxSkillOfs2, 46f+lapTimeOfs2, 2f),
        new TrackSkill(0.595000f+minSkillOfs2, 0.660000f+maxSkillOfs2, 75f+lapTimeOfs2, 2f),
        new TrackSkill(0.675000f+minSkillOfs2, 0.755000f+maxSkillOfs2, 54f+lapTimeOfs2, 2f),
        new TrackSkill(0.585000f+minSkillOfs2, 0.635000f+maxSkillOfs2, 83f+lapTimeOfs2, 2f),
        new TrackSkill(0.645000f+minSkillOfs2, 0.715000f+maxSkillOfs2, 46f+lapTimeOfs2, 2f),
        new TrackSkill(0.575000f+minSkillOfs2, 0.635000f+maxSkillOfs2, 80f+lapTimeOfs2, 2f),
        new TrackSkill(0.590000f+minSkillOfs2, 0.636000f+maxSkillOfs2, 94f+lapTimeOfs2, 2f),
        new TrackSkill(0.565000f+minSkillOfs2, 0.630000f+maxSkillOfs2, 71f+lapTimeOfs2, 2f),
        new TrackSkill(0.562000f+minSkillOfs2, 0.608000f+maxSkillOfs2, 78f+lapTimeOfs2, 2f),
        new TrackSkill(0.590000f+minSkillOfs2, 0.720000f+maxSkillOfs2, 44f+lapTimeOfs2, 2f),
        new TrackSkill(0.590000f+minSkillOfs2, 0.635000f+maxSkillOfs2, 81f+lapTimeOfs2, 2f),
        new TrackSkill(0.575000f+minSkillOfs2, 0.633000f+maxSkillOfs2, 88f+lapTimeOfs2, 2f),
        new TrackSkill(0.665000f+minSkillOfs2, 0.745000f+maxSkillOfs2, 51f+lapTimeOfs2, 2f),
        new TrackSkill(0.575000f+minSkillOfs2, 0.615000f+maxSkillOfs2, 78f+lapTimeOfs2, 2f),
        new TrackSkill(0.663000f+minSkillOfs2, 0.743000f+maxSkillOfs2, 53f+lapTimeOfs2, 2f),
        new TrackSkill(0.580000f+minSkillOfs2, 0.640000f+maxSkillOfs2, 80f+lapTimeOfs2, 2f),
        new TrackSkill(0.625000f+minSkillOfs2, 0.703000f+maxSkillOfs2, 49f+lapTimeOfs2, 2f),
        new TrackSkill(0.555000f+minSkillOfs2, 0.590000f+maxSkillOfs2, 79f+lapTimeOfs2, 2f),
        new TrackSkill(0.560000f+minSkillOfs2, 0.630000f+maxSkillOfs2, 81f+lapTimeOfs2, 2f),
        new TrackSkill(0.573000f+minSkillOfs2, 0.630000f+maxSkillOfs2, 81f+lapTimeOfs2, 2f),
        new TrackSkill(0.570000f+minSkillOfs2, 0.616000f+maxSkillOfs2, 75f+lapTimeOfs2, 2f),
        new TrackSkill(0.667000f+minSkillOfs2, 0.743000f+maxSkillOfs2, 53f+lapTimeOfs2, 2f)
      },

      {
        new TrackSkill(0.560000f+minSkillOfs3, 0.605000f+maxSkillOfs3, 85f+lapTimeOfs3, 2f),
        new TrackSkill(0.612000f+minSkillOfs3, 0.655000f+maxSkillOfs3, 80f+lapTimeOfs3, 2f),
        new TrackSkill(0.610000f+minSkillOfs3, 0.672000f+maxSkillOfs3, 46f+lapTimeOfs3, 2f),
        new TrackSkill(0.595000f+minSkillOfs3, 0.660000f+maxSkillOfs3, 75f+lapTimeOfs3, 2f),
        new TrackSkill(0.675000f+minSkillOfs3, 0.755000f+maxSkillOfs3, 54f+lapTimeOfs3, 2f),
        new TrackSkill(0.585000f+minSkillOfs3, 0.635000f+maxSkillOfs3, 83f+lapTimeOfs3, 2f),
        new TrackSkill(0.645000f+minSkillOfs3, 0.715000f+maxSkillOfs3, 46f+lapTimeOfs3, 2f),
        new TrackSkill(0.575000f+minSkillOfs3, 0.635000f+maxSkillOfs3, 80f+lapTimeOfs3, 2f),
        new TrackSkill(0.590000f+minSkillOfs3, 0.636000f+maxSkillOfs3, 94f+lapTimeOfs3, 2f),
        new TrackSkill(0.565000f+minSkillOfs3, 0.630000f+maxSkillOfs3, 71f+lapTimeOfs3, 2f),
        new TrackSkill(0.562000f+minSkillOfs3, 0.608000f+maxSkillOfs3, 78f+lapTimeOfs3, 2f),
        new TrackSkill(0.590000f+minSkillOfs3, 0.720000f+maxSkillOfs3, 44f+lapTimeOfs3, 2f),
        new TrackSkill(0.590000f+minSkillOfs3, 0.635000f+maxSkillOfs3, 81f+lapTimeOfs3, 2f),
        new TrackSkill(0.575000f+minSkillOfs3, 0.633000f+maxSkillOfs3, 88f+lapTimeOfs3, 2f),
        new TrackSkill(0.665000f+minSkillOfs3, 0.745000f+maxSkillOfs3, 51f+lapTimeOfs3, 2f),
        new TrackSkill(0.575000f+minSkillOfs3, 0.615000f+maxSkillOfs3, 78f+lapTimeOfs3, 2f),
        new TrackSkill(0.663000f+minSkillOfs3, 0.743000f+maxSkillOfs3, 53f+lapTimeOfs3, 2f),
        new TrackSkill(0.580000f+minSkillOfs3, 0.640000f+maxSkillOfs3, 80f+lapTimeOfs3, 2f),
        new TrackSkill(0.625000f+minSkillOfs3, 0.703000f+maxSkillOfs3, 49f+lapTimeOfs3, 2f),
        new TrackSkill(0.555000f+minSkillOfs3, 0.590000f+maxSkillOfs3, 79f+lapTimeOfs3, 2f),
        new TrackSkill(0.560000f+minSkillOfs3, 0.630000f+maxSkillOfs3, 81f+lapTimeOfs3, 2f),
        new TrackSkill(0.573000f+minSkillOfs3, 0.630000f+maxSkillOfs3, 81f+lapTimeOfs3, 2f),
        new TrackSkill(0.570000f+minSkillOfs3, 0.616000f+maxSkillOfs3, 75f+lapTimeOfs3, 2f),
        new TrackSkill(0.667000f+minSkillOfs3, 0.743000f+maxSkillOfs3, 53f+lapTimeOfs3, 2f)
      }
    };


		base.OnInitializationBefore();

    // Each row maps a material name to the base name of the texture to load. Both "riddle" and
    // "riddle01" load the riddle01 texture.
    string[,] dynamicTextures = new string[,]{
      {"riddle",          "riddle01"},
      {"riddle01",        "riddle01"},
      {"sponsor_big_a",   "sponsor_big_a"},
      {"sponsor_big_b",   "sponsor_big_b"},
      {"sponsor_wide_a",  "sponsor_wide_a"},
      {"sponsor_wide_b",  "sponsor_wide_b"},
      {"barrier_concrete", "barrier_concrete"},
      {"barrier_tireswall", "barrier_tireswall"},
      {"curve_sign", "curve_sign"}
    };

    // Length on a two-dimensional array counts every cell, so 18 cells / 2 gives one flag per row,
    // 9 in all.
    bool[] found = new bool[dynamicTextures.Length / 2];
    for (int i = 0; i < found.Length; i++) 
      found[i] = false;

    // CurrentRace is zero-based and the texture suffix is one-based: race 4 loads, for example,
    // "sponsor_big_a_5". With no OffGame, the suffix is 1.
    int trackNumber = Singleton<OffGame>.IsValid ? ElbetiaOffgame.Instance.CurrentRace : 0;
    trackNumber++;

    float textureBias = -1.5f;

    // Any race past the championship count reuses the textures of track 13.
    if (trackNumber > ElbetiaOffgame.NumChampionshipRaces) {
      trackNumber = 13;
    }

    // Walks every MeshFilter in the scene. Its renderer's sharedMaterials are the material assets
    // themselves, so one change affects every object using them.
    MeshFilter[] filters = FindObjectsOfType(typeof(MeshFilter)) as MeshFilter[];
    foreach (MeshFilter filter in filters) {
      foreach (Material m in filter.renderer.sharedMaterials) {
        if(m != null && m.mainTexture != null) {
          // Writes only when the value differs by more than 0.01, so textures already set are left
          // untouched.
          if(Mathf.Abs(m.mainTexture.mipMapBias - textureBias) > 0.01f) {
            m.mainTexture.mipMapBias = textureBias;
          }
          if(m.mainTexture.filterMode != FilterMode.Trilinear) {
            m.mainTexture.filterMode = FilterMode.Trilinear;
          }
        }

        // find dynamic textures
        for (int i = 0; i < found.Length; i++) {
          string textureName = dynamicTextures[i,0];
          if(null == m) continue;
          if (m.name == textureName) {
            m.mainTexture = Resources.Load("Textures/Dynamic/" + dynamicTextures[i,1] + "_" + trackNumber, typeof(Texture)) as Texture;
            dynamicMaterials.Add(m);
            found[i] = true;
            break;
          }
        }
      }
    }
	}

	/// <summary>
	/// Puts every vehicle back on its grid slot, at rest in neutral, with wheels reset, race data
	/// re-initialised and camera and AI wired.
	/// </summary>
	public override void ResetVehicles() {
    int i = 0;
    // With no ElbetiaOffgame object, player id 0 is used, so the first vehicle is the player's.
    int playerId = (FindObjectOfType(typeof(ElbetiaOffgame)) != null) ? ElbetiaOffgame.Instance.PlayerId : 0;

    foreach (GameObject vehicle in vehicles) {
      ElbetiaVehicle elbetiaVehicle = vehicle.GetComponent<ElbetiaVehicle>();
      ElbetiaOffgame.Pilot pilot = (Singleton<OffGame>.IsValid) ? ElbetiaOffgame.Instance.GetPilot(elbetiaVehicle.pilotId) : null;
      // Uses the pilot's grid position when the off-game data exists, else the loop index. For
      // example, the third vehicle takes slot 2.
      int position = (pilot != null) ? pilot.gridPosition : i;

			vehicle.rigidbody.velocity = Vector3.zero;
			vehicle.rigidbody.angularVelocity = Vector3.zero;
      // Each starting position is a matrix: its rotation part sets the heading and column 3 holds
      // the position.
      vehicle.rigidbody.rotation = MathUtils.QuaternionFromMatrix(startingPositions[position]);
      vehicle.rigidbody.position = startingPositions[position].GetColumn(3);

      if (RacingState.Instance.qualifications) {
        // In qualifications, the car starts 200 units ahead along the slot's forward vector.
        vehicle.rigidbody.position += startingPositions[position].MultiplyVector(MathUtils.Vector3Forward) * 200f;
      }

			VehiclePhysics physics = vehicle.GetComponent<VehiclePhysics>();
			if(physics.GearBox != null) {
				physics.GearBox.ChangeGear(0);
			}
		
      physics.resetWheels();

      VehicleRaceData raceData = vehicle.GetComponent<VehicleRaceData>();
      if (raceData != null) {
        raceData.Initialize(playerId == elbetiaVehicle.pilotId);
      }

      // Only the vehicle whose race data notifies changes gets the game camera and becomes
      // CameraStates' player vehicle. AI is enabled in both branches.
      if (raceData.NotifyChanges) {
        CameraStates.SetPlayerVehicle(physics);
        physics.SetCamera(Singleton<GameCamera>.Instance.FSM);
        physics.VehicleAI.enabled = true;
      } else {
        physics.SetCamera(null);
        physics.VehicleAI.enabled = true;
      }

      if(physics != null) {
				physics.LimitSpeed = -1f;
        if (RacingState.Instance.qualifications) {
          // The qualifying start uses 180 and the race start 100, each scaled by ToKmh / ToMph.
          physics.DynamicStart = (180f * VehicleUtils.ToKmh / VehicleUtils.ToMph);
        } else {
          physics.DynamicStart = (100f * VehicleUtils.ToKmh / VehicleUtils.ToMph);
        }
			}

      Debug.Log("***** RESET VEHICLES *****");

      i++;
    }
	}

	/// <summary>
	/// Adds one AudioSource per clip loaded from Resources/Sounds to this object. Each is set to
	/// play once at full volume and not to start by itself, so it waits for
	/// SoundsManager.PlaySound.
	/// </summary>
	protected void InitializeSounds() {
		sndJinglePos = gameObject.AddComponent<AudioSource>();
		sndJinglePos.clip = Resources.Load("Sounds/jingle_positivo", typeof(AudioClip)) as AudioClip;
		sndJinglePos.loop = false;
		sndJinglePos.volume = 1f;
		sndJinglePos.playOnAwake = false;

		snd321 = gameObject.AddComponent<AudioSource>();
		snd321.clip = Resources.Load("Sounds/321", typeof(AudioClip)) as AudioClip;
		snd321.loop = false;
		snd321.volume = 1f;
		snd321.playOnAwake = false;

		sndGo = gameObject.AddComponent<AudioSource>();
		sndGo.clip = Resources.Load("Sounds/go", typeof(AudioClip)) as AudioClip;
		sndGo.loop = false;
		sndGo.volume = 1f;
		sndGo.playOnAwake = false;

		// Four radio clips are loaded, named radio_random1 to radio_random4.
		sndRadioRandom = new AudioSource[4];
		
		AudioSource tAudio;
		for(int i = 0; i < 4; i++) {
			tAudio = gameObject.AddComponent<AudioSource>();
			tAudio.clip = Resources.Load("Sounds/radio_random" + (i+1), typeof(AudioClip)) as AudioClip;
			tAudio.loop = false;
			tAudio.volume = 1f;
			tAudio.playOnAwake = false;
			
			sndRadioRandom[i] = tAudio;
		}
		
		sndRadioCrash = gameObject.AddComponent<AudioSource>();
		sndRadioCrash.clip = Resources.Load("Sounds/radio_crash", typeof(AudioClip)) as AudioClip;
		sndRadioCrash.loop = false;
		sndRadioCrash.volume = 1f;
		sndRadioCrash.playOnAwake = false;
		
		sndRadioFuel = gameObject.AddComponent<AudioSource>();
		sndRadioFuel.clip = Resources.Load("Sounds/radio_fuel", typeof(AudioClip)) as AudioClip;
		sndRadioFuel.loop = false;
		sndRadioFuel.volume = 1f;
		sndRadioFuel.playOnAwake = false;
		
		sndLastLap = gameObject.AddComponent<AudioSource>();
		sndLastLap.clip = Resources.Load("Sounds/last_lap", typeof(AudioClip)) as AudioClip;
		sndLastLap.loop = false;
		sndLastLap.volume = 1f;
		sndLastLap.playOnAwake = false;

		sndFinish = gameObject.AddComponent<AudioSource>();
		sndFinish.clip = Resources.Load("Sounds/finish", typeof(AudioClip)) as AudioClip;
		sndFinish.loop = false;
		sndFinish.volume = 1f;
		sndFinish.playOnAwake = false;

		sndCrowd = gameObject.AddComponent<AudioSource>();
		sndCrowd.clip = Resources.Load("Sounds/crowd", typeof(AudioClip)) as AudioClip;
		sndCrowd.loop = false;
		sndCrowd.volume = 1f;
		sndCrowd.playOnAwake = false;

    sndStart = gameObject.AddComponent<AudioSource>();
    sndStart.clip = Resources.Load("Sounds/start", typeof(AudioClip)) as AudioClip;
    sndStart.loop = false;
    sndStart.volume = 1f;
    sndStart.playOnAwake = false;

    sndBox = gameObject.AddComponent<AudioSource>();
    sndBox.clip = Resources.Load("Sounds/box", typeof(AudioClip)) as AudioClip;
    sndBox.loop = false;
    sndBox.volume = 1f;
    sndBox.playOnAwake = false;
	}

	/// <summary>
	/// Decides whether this scene runs inside the off-game flow, which depends on an ElbetiaOffgame
	/// object existing. It then sets up the UI, grid, AI groups, pilots, camera, sounds and the
	/// starting UI state.
	/// </summary>
	protected override void OnInitializationAfter() {
    bool offgame = (FindObjectOfType(typeof(ElbetiaOffgame)) != null);
    if(offgame) {
      this.UI = ElbetiaOffgame.Instance.UI;
      // TimeSource is copied before base.OnInitializationAfter, so the UI has its clock when the
      // base code runs.
      this.UI.TimeSource = this.TimeSource;
    } else {
      this.UI = new ElbetiaUI();
      this.UI.TimeSource = this.TimeSource;
    }

    base.OnInitializationAfter();

    if (offgame) {
      // move grid
      if (ElbetiaOffgame.Instance.CurrentRace == 2 || 
        ElbetiaOffgame.Instance.CurrentRace == 14 || 
        ElbetiaOffgame.Instance.CurrentRace == 18 ||
        ElbetiaOffgame.Instance.CurrentRace == 23) 
      {
        // On the listed races, race of the week resets each slot's rotation columns to identity
        // while keeping its position. On race 2 otherwise, every slot moves 0.55 back on z. Races
        // 14, 18 and 23 outside race of the week stay unchanged.
        for (int i = 0; i < startingPositions.Length; i++) {
          if (ElbetiaOffgame.Instance.RaceOfTheWeek) {
            startingPositions[i].SetColumn(0, new Vector4(1f, 0f, 0f, 0f));
            startingPositions[i].SetColumn(1, new Vector4(0f, 1f, 0f, 0f));
            startingPositions[i].SetColumn(2, new Vector4(0f, 0f, 1f, 0f));
          } else if (ElbetiaOffgame.Instance.CurrentRace == 2) {
            Vector3 position = startingPositions[i].GetColumn(3);

            position.z -= 0.55f;

            startingPositions[i].SetColumn(3, position);
          }
        }
      }
    }

    // pilotId is the vehicle's index (set below), so the player's car is vehicles[playerId]; the
    // groups follow it.
    int playerId = (FindObjectOfType(typeof(ElbetiaOffgame)) != null) ? ElbetiaOffgame.Instance.PlayerId : 0;
    PlayerVehicle = vehicles[playerId];
    // Three groups share the player vehicle as reference, spaced 0, 3 and 6 apart.
    groups.Add(new GroupAI(playerVehicle));
    groups.Add(new GroupAI(playerVehicle));
    groups.Add(new GroupAI(playerVehicle));
    groups[0].GroupDistance = 0.0f;
    groups[1].GroupDistance = 3.0f;
    groups[2].GroupDistance = 6.0f;
    // The groups keep the AI within this race's skill range, the one RacingGame draws each skill from.
    if (trackSkills != null && Singleton<OffGame>.IsValid) {
      // For example, difficulty 2 on CurrentRace 0 reads the entry (0.570, 0.615, 84).
      TrackSkill skills = trackSkills[difficulty - 1, ElbetiaOffgame.Instance.CurrentRace];
      foreach (GroupAI group in groups)
        group.Setup(skills.minSkill, skills.maxSkill, 1.0f, 0.05f, 0.125f, 0.3f);
    }

    // Non-player cars are dealt to groups round robin by index. With the player at 0, vehicles 1,
    // 2, 3 and 4 go to groups 1, 2, 0 and 1.
    int vehicleId = -1;
    foreach (GameObject vehicle in vehicles) {
      vehicleId++;
      vehicle.GetComponent<ElbetiaVehicle>().pilotId = vehicleId;

      if(vehicleId == playerId) {
        PlayerVehicle = vehicle;
      }

      if (playerId != vehicleId) {
        groups[vehicleId % 3].AddVehicle(vehicle);
      }
    }

    if(PlayerVehicle != null) {
      ElbetiaOffgame.Pilot playerPilot = Singleton<OffGame>.IsValid ? ElbetiaOffgame.Instance.GetPilot(PlayerVehicle.GetComponent<ElbetiaVehicle>().pilotId) : null;
      // A player who is not the first pilot drives with the alternate vehicle XML loaded from
      // vehicleAltXml.
      if (playerPilot != null && !playerPilot.firstPilot) {
        Debug.Log("***** SECOND PILOT");
        System.Xml.XmlDocument newXml = new System.Xml.XmlDocument();
        newXml.LoadXml(vehicleAltXml.text);

        VehiclePhysics physics = PlayerVehicle.GetComponent(typeof(VehiclePhysics)) as VehiclePhysics;
        if (physics != null) {
          physics.VehicleXml = newXml;
        }
      } else {
        Debug.Log("***** FIRST PILOT");
      }
    }
    
    // Fader texture
    Texture2D fadeTexture = new Texture2D(1,1);
    // Apply uploads the pixel so the 1×1 black texture can be drawn by the fader.
    fadeTexture.SetPixel(0, 0, Color.black);
    fadeTexture.Apply();
    
    Singleton<GameCamera>.Instance.Fader.FadeTexture = fadeTexture;
    // The camera FSM is stepped manually on the game's TimeSource and starts in the classic follow
    // state.
    Singleton<GameCamera>.Instance.FSM.ManualUpdate = true;
    Singleton<GameCamera>.Instance.FSM.TimeSource = TimeSource;
    Singleton<GameCamera>.Instance.FSM.State = CameraStates.FollowClassic2State;

    // checklines for dynamic props
    foreach (CheckLine c in ChecklinesManager.Checklines) {
      // Checklines react only to objects on the "Dynamic" layer.
      c.layersMask = Singleton<LevelRoot>.Instance.Layers.StringToMask("Dynamic");
    }

    // Runs after the UI exists and before the first state change, so state code can use the sound
    // fields.
    InitializeSounds();

    if (FindObjectOfType(typeof (ElbetiaOffgame)) != null) {
      // Race of the week goes straight to racing in qualification mode without calling
      // ResetVehicles here. A normal off-game race resets the cars and opens the briefing.
      // Standalone play clears qualifications before ResetVehicles, which reads that flag.
      if (ElbetiaOffgame.Instance.RaceOfTheWeek) {
        RacingState.Instance.qualifications = true;
        UI.State = RacingState.Instance;
      } else {
        ResetVehicles();
        UI.State = BriefingPage.Instance;
      }
    } else {
      RacingState.Instance.qualifications = false;
      UI.State = RacingState.Instance;
      ResetVehicles();
    }

    TokensManager.TrasversalExt = 3f;
  }

  /// <summary>
  /// Advances the vehicles manager each frame and handles the camera toggle. The C key switches
  /// between follow and the other camera state only while the player's AI is off. When AI is on,
  /// the camera is forced back to follow.
  /// </summary>
  protected override void OnUpdateBefore() {
    base.OnUpdateBefore();

    vehiclesManager.Update();

    FiniteStateMachine cameraFsm = Singleton<GameCamera>.Instance.FSM;
    if (PlayerVehicle != null) {
      VehicleAI ai = PlayerVehicle.GetComponent<VehicleAI>();
      if (!ai.enabled) {
        if (Input.GetKeyDown(KeyCode.C)) {
          if (CameraStates.FollowClassic2State == cameraFsm.State) {
            cameraFsm.State = CameraStates.OnState;
          } else if (CameraStates.OnState == cameraFsm.State) {
            cameraFsm.State = CameraStates.FollowClassic2State;
          }
        }
      } else if (CameraStates.OnState == cameraFsm.State) {
        cameraFsm.State = CameraStates.FollowClassic2State;
      }
    }
  }

  /// <summary>
  /// Pauses sounds first, then disables every MonoBehaviour except this one and those of the
  /// excluded types, so the pause flow and VehicleAI keep their state.
  /// </summary>
  public override void OnGamePaused() {
    SoundsManager.Instance.Pause();

    UnityEngine.Object[] objects = FindObjectsOfType(typeof(MonoBehaviour));
    foreach (UnityEngine.Object o in objects) {
      if (o != this && !(o is LevelObject) && !(o is OffGame) && !(o is OverlaysLayer) && !(o is VehicleAI)) {
        ((MonoBehaviour)o).enabled = false;
      }
    }
  }

  /// <summary>
  /// Mirrors OnGamePaused in reverse order. It re-enables every matching behaviour, including any
  /// that were already disabled before the pause.
  /// </summary>
  public override void OnGameResumed() {
    UnityEngine.Object[] objects = FindObjectsOfType(typeof(MonoBehaviour));
    foreach (UnityEngine.Object o in objects) {
      if (o != this && !(o is LevelObject) && !(o is OffGame) && !(o is OverlaysLayer) && !(o is VehicleAI)) {
        ((MonoBehaviour)o).enabled = true;
      }
    }
    SoundsManager.Instance.Resume();
  }

	/// <summary>
	/// The swapped textures were set on shared materials, so they are cleared here before the base
	/// cleanup runs; otherwise they would stay on those materials after this object is gone.
	/// </summary>
	private void OnDestroy() {
		foreach(Material m in dynamicMaterials) {
			m.mainTexture = null;
		}
		
		base.OnDestroy();
	}

	#endregion
}
