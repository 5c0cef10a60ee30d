/*
 * Sets up and runs a race. Before the base initialization it loads the car prefab, creates the
 * token manager and race-data list, picks the lap count and reads token shapes from XML. After it,
 * it builds the track, places one car per pilot on the ground behind the start line, gathers every
 * level object in the "vehicles" category, gives each AI car a skill and tyre bias, and hands
 * every car the vehicle XML. During play, FixedUpdate drives each enabled VehicleAI and
 * OnUpdateBefore ticks the AI groups. The lock, freeze and reset helpers act on the vehicles
 * array, which is filled only at the end of OnInitializationAfter; FixedUpdate is the only member
 * that checks it for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class RacingGame : Game
{
	/// <summary>
	/// Skill range and lap-time values for one track, stored in trackSkills under [difficulty - 1,
	/// race id]; only minSkill and maxSkill are read in this class.
	/// </summary>
	public class TrackSkill
	{
		public TrackSkill( float _minSkill, float _maxSkill, float _lapTime, float _lapTimeDelta )	{ minSkill = _minSkill; maxSkill = _maxSkill; lapTime = _lapTime; lapTimeDelta = _lapTimeDelta; }
		public float minSkill;
		public float maxSkill;
		public float lapTime;
		public float lapTimeDelta;
	};

	/// <summary>
	/// Casts the shared Game singleton, so this yields null when the scene's Game is not a
	/// RacingGame.
	/// </summary>
	public static new RacingGame Instance { get { return Singleton<Game>.Instance as RacingGame; } }
	public TokensManager TokensManager { get { return tokensManager; } }
	public Track Track { get { return track; } }
	public GameObject[] Vehicles { get { return vehicles; } }

	public GameObject PlayerVehicle
	{
		get { return playerVehicle; }
		set { playerVehicle = value; }
	}
	/// <summary>
	/// Filled through AddRaceVehicle; the list is created in OnInitializationBefore and is null
	/// before that.
	/// </summary>
	public IEnumerable<VehicleRaceData> VehicleRaceDatas { get { return vehRaceDataList; } }

	public int Difficulty
	{
		get { return difficulty; }
		set { difficulty = value; }
	}
	public TrackSkill[,] TrackSkills
	{
		get { return trackSkills; }
		set { trackSkills = value; }
	}
	protected TokensManager tokensManager = null;
	protected GameObject[] vehicles = null;
	protected GameObject playerVehicle = null;
	protected Matrix4x4[] startingPositions = null;
	protected List<GroupAI> groups = new List<GroupAI>();
	protected Track track = null;
	protected List<VehicleRaceData> vehRaceDataList;
	/// <summary>
	/// Used as a 1-based row index into trackSkills, so difficulty 1 reads row 0;
	/// OnInitializationAfter overwrites the default.
	/// </summary>
	protected int difficulty = 1;
	/// <summary>
	/// Static, so the key sequence is shared by every instance and is not reset anywhere in this
	/// class.
	/// </summary>
	protected static int uniqueIdCounter = 0;
	protected TrackSkill[,] trackSkills = null;
	protected GameObject vehiclePrefab;

	public TextAsset tokensXml = null;
	public TextAsset vehicleXml = null;
	public TextAsset vehicleAltXml = null;

	/// <summary>
	/// Paths are resolved under LevelRoot's root in OnInitializationAfter; the finish-line names
	/// are compared with checkline names in CheckFinishLine.
	/// </summary>
	public string startPosition = "level_transform_root/start_line/chl_finish1";
	public string finishLine = "chl_finish1";

	public string boxPosition = "level_transform_root/start_line/chl_finish2";
	public string boxFinishLine = "chl_finish2";
	/// <summary>
	/// OnInitializationBefore replaces this value with 9 or 6, so the inspector value has no effect
	/// after startup.
	/// </summary>
	public int laps = 3;

	/// <summary>
	/// A zero vector selects the parameterless AutoLinkByPosition; any other value passes its x, y
	/// and z as the three arguments.
	/// </summary>
	public Vector3 autolinkEpsilon = Vector3.zero;

	protected void ParseTokensXml()
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml( tokensXml.text );
		// The Tokens element must be the document's second child node, so the file needs exactly
		// one node, such as an XML declaration, before it.
		XmlNode node = doc.ChildNodes[1];
		DebugUtils.Assert( "Tokens" == node.Name, "Invalid Tokens xml" );
		
		foreach (XmlNode child in node.ChildNodes)
		{
			if ("TokenDesc" == child.Name)
			{
				// "rect" reads width and length; "curve" reads width, radius, arc and ver. All
				// numbers are parsed with the invariant culture, so "1.5" reads the same on every
				// locale.
				string tokenType = child.Attributes["type"].Value;
				Token.TokenDesc tokenDesc = null;
				
				if ("rect" == tokenType)
				{
					tokenDesc = new Token.TokenRectDesc(
						float.Parse( child.Attributes["width"].Value, CultureInfo.InvariantCulture),
						float.Parse( child.Attributes["length"].Value, CultureInfo.InvariantCulture));
				}
				else if ("curve" == tokenType)
				{
					tokenDesc = new Token.TokenCurveDesc(
						float.Parse( child.Attributes["width"].Value, CultureInfo.InvariantCulture),
						float.Parse( child.Attributes["radius"].Value, CultureInfo.InvariantCulture),
						float.Parse( child.Attributes["arc"].Value, CultureInfo.InvariantCulture) * MathUtils.ToRadians,
						float.Parse( child.Attributes["ver"].Value, CultureInfo.InvariantCulture));
				}
				else
				{
					DebugUtils.Assert( false, "Invalid TokenDesc type" );
				}

				// Each description is registered under its "prefix" attribute.
				tokensManager.AddTokenDesc(child.Attributes["prefix"].Value, tokenDesc );
			}
		}
	}
	
	public void AddRaceVehicle(VehicleRaceData component)
	{
		vehRaceDataList.Add( component );
	}

	public void RemoveRaceVehicle(VehicleRaceData component)
	{
		vehRaceDataList.Remove( component );
	}
	
	/// <summary>
	/// Kinematic rigidbodies ignore forces and collisions, so the cars hold still until
	/// UnlockVehicles clears the flag.
	/// </summary>
	public void LockVehicles()
	{
		foreach (GameObject gameObject in vehicles)
		{
			gameObject.rigidbody.isKinematic = true;
		}
	}

	public void UnlockVehicles()
	{
		foreach (GameObject gameObject in vehicles)
		{
			gameObject.rigidbody.isKinematic = false;
		}
	}

	public void FreezeVehicles(bool resetVelocities)
	{
		foreach (GameObject gameObject in vehicles)
		{
			// DontRequireReceiver lets vehicles with no Freeze handler be skipped without an
			// error.
			gameObject.SendMessage("Freeze", resetVelocities, SendMessageOptions.DontRequireReceiver);
		}
	}
	public void FreezeVehicles()
	{
		FreezeVehicles( true );
	}

	/// <summary>
	/// Each vehicle receives Unfreeze before OnStartRace.
	/// </summary>
	public void UnfreezeVehicles(bool sendStartRace)
	{
		foreach (GameObject gameObject in vehicles)
		{
			gameObject.SendMessage("Unfreeze", SendMessageOptions.DontRequireReceiver);
			if( sendStartRace )
				gameObject.SendMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
		}
	}
	public void UnfreezeVehicles()
	{
		UnfreezeVehicles( true );
	}

	/// <summary>
	/// The caller owns finishlineCounter; it holds net forward crossings of either finish line,
	/// never below 0. A new lap is awarded only when the counter passes the current Lap. With Lap 1
	/// and counter 1, reversing over the line sets 0, and crossing forward again gives 1, which is
	/// not above 1, so NextLap is not called.
	/// </summary>
	public void CheckFinishLine(	VehicleRaceData vehRaceData,
									ChecklinesManager.Message msg,
									ref int finishlineCounter	)
	{
		if( finishLine == msg.checkline.name || boxFinishLine == msg.checkline.name )
		{
			if( msg.front )
			{
				finishlineCounter = Mathf.Max( 0, finishlineCounter + 1 );
				if( finishlineCounter > vehRaceData.Lap )
				{
					vehRaceData.NextLap(laps);
				}
			}
			else
			{
				finishlineCounter = Mathf.Max( 0, finishlineCounter - 1 );
			}
		}
	}

	/// <summary>
	/// Pairs vehicles[i] with startingPositions[i] by index: rotation comes from the matrix,
	/// position from its fourth column. The gearbox goes to gear 0 and the wheels are reset. Only
	/// the vehicle at index 0 gets Initialize(true).
	/// </summary>
	public virtual void ResetVehicles()
	{
		int index = 0;
		foreach (GameObject gameObject in vehicles)
		{
			gameObject.rigidbody.rotation = MathUtils.QuaternionFromMatrix(startingPositions[index]);
			gameObject.rigidbody.position = startingPositions[index].GetColumn(3);
			
			VehiclePhysics vehPhysics = gameObject.GetComponent<VehiclePhysics>();
			if( vehPhysics.GearBox != null )
				vehPhysics.GearBox.ChangeGear(0);
			
			vehPhysics.resetWheels();

			VehicleRaceData vehData = gameObject.GetComponent<VehicleRaceData >();
			if (vehData != null)
				vehData.Initialize(index == 0);

			++index;
		}
	}

	/// <summary>
	/// Case-sensitive test on the vehicle XML asset's name.
	/// </summary>
	public bool isOval()
	{
		return (vehicleXml.name.Contains( "oval" ));
	}
	
	/// <summary>
	/// Ignores both arguments and returns "t_0", "t_1", and so on.
	/// </summary>
	public virtual String GetTokenUniqueKey(string goName, string tokenDescPrefix)
	{
		return "t_" + (uniqueIdCounter++);
	}

	public virtual void LinkTokens()
	{
		if (Vector3.zero == autolinkEpsilon)
		{
			tokensManager.AutoLinkByPosition();
		}
		else
		{
			tokensManager.AutoLinkByPosition( autolinkEpsilon.x, autolinkEpsilon.y, autolinkEpsilon.z );
		}
	}

	protected override void OnInitializationBefore()
	{
		// vehicleXml must already be assigned, because isOval reads its name. tokensManager must
		// exist before ParseTokensXml adds descriptions to it.
		base.OnInitializationBefore();

		vehiclePrefab = Resources.Load( "Prefabs/car", typeof(GameObject) ) as GameObject;
		tokensManager = new TokensManager();
		vehRaceDataList = new List<VehicleRaceData>();
		laps = isOval() ? 9 : 6;

		ParseTokensXml();
	}

	/// <summary>
	/// The prefab must contain veh_chassis, veh_gfx and four wheel children. Setting the chassis
	/// category to "vehicles" is what lets OnInitializationAfter find it with Query("vehicles"), so
	/// the vehicles array holds chassis objects, not the car roots.
	/// </summary>
	protected void InstantiateVehicle( string name, string texture, Vector3 position, Quaternion rotation )
	{
		// Needs the Dynamic and IgnoreShadows layers, which OnInitializationAfter registers before
		// any car is created.
		int mask =  LevelRoot.Instance.Layers.StringToMask("Dynamic;IgnoreShadows");

		GameObject vehicle = Instantiate( vehiclePrefab, position, rotation ) as GameObject;
		Transform vehicleTransform = vehicle.transform;
		vehicleTransform.parent = LevelRoot.Instance.Root;
		vehicleTransform.name = name;

		Transform chassisTransform = vehicleTransform.Find( "veh_chassis" );
		chassisTransform.GetComponent<LevelObject>().Category = "vehicles";
		chassisTransform.GetComponent<LevelObject>().LayersMask = mask;
		chassisTransform.GetComponent<LevelObject>().Initialize();

		VehiclePhysics physics = chassisTransform.GetComponent<VehiclePhysics>();
		physics.SetCamera( GameCamera.Instance.FSM );

		Transform chassisGfxTransform = vehicleTransform.Find( "veh_gfx" );
		chassisGfxTransform.GetComponent<ChassisGraphics>().vehiclePhysics = physics;
		chassisGfxTransform.GetComponent<LevelObject>().LayersMask = mask;
		chassisGfxTransform.GetComponent<LevelObject>().Initialize();

		Texture textureMain = Resources.Load( texture, typeof(Texture) ) as Texture;
		Renderer rendererMain = chassisGfxTransform.GetComponent<Renderer>();
		rendererMain.material.mainTexture = textureMain;
		// Sets the material's _Cube texture to the skybox material's _Tex texture.
		rendererMain.material.SetTexture( "_Cube", RenderSettings.skybox.GetTexture("_Tex") );

		// Wheel indices are front-left 0, front-right 1, back-left 2 and back-right 3.
		WheelGraphics wheel = vehicleTransform.Find( "veh_wheel_fl" ).GetComponent<WheelGraphics>();
		wheel.vehiclePhysics = physics;
		wheel.index = 0;
		wheel.GetComponent<LevelObject>().LayersMask = mask;
		wheel.GetComponent<LevelObject>().Initialize();

		wheel = vehicleTransform.Find( "veh_wheel_fr" ).GetComponent<WheelGraphics>();
		wheel.vehiclePhysics = physics;
		wheel.index = 1;
		wheel.GetComponent<LevelObject>().LayersMask = mask;
		wheel.GetComponent<LevelObject>().Initialize();

		wheel = vehicleTransform.Find( "veh_wheel_br" ).GetComponent<WheelGraphics>();
		wheel.vehiclePhysics = physics;
		wheel.index = 3;
		wheel.GetComponent<LevelObject>().LayersMask = mask;
		wheel.GetComponent<LevelObject>().Initialize();

		wheel = vehicleTransform.Find( "veh_wheel_bl" ).GetComponent<WheelGraphics>();
		wheel.vehiclePhysics = physics;
		wheel.index = 2;
		wheel.GetComponent<LevelObject>().LayersMask = mask;
		wheel.GetComponent<LevelObject>().Initialize();

		chassisTransform.GetComponent<VehicleSounds>().vehiclePhysics = physics;
		chassisTransform.GetComponent<VehicleFx>().vehiclePhysics = physics;
	}

	/// <summary>
	/// vehicle is the chassis, so the graphics and wheels are reached as its siblings through the
	/// parent. The shadow lives under veh_gfx and may be absent.
	/// </summary>
	public virtual void DisableVehicle(GameObject vehicle)
	{
		vehicle.active = false;
		Transform transform = vehicle.transform.parent.Find( "veh_gfx" );
		transform.gameObject.active = false;
		transform = transform.Find( "veh_shadow" );
		if( transform != null )
			transform.gameObject.active = false;

		transform = vehicle.transform.parent.Find( "veh_wheel_fl" );
		transform.gameObject.active = false;
		transform = vehicle.transform.parent.Find( "veh_wheel_fr" );
		transform.gameObject.active = false;
		transform = vehicle.transform.parent.Find( "veh_wheel_br" );
		transform.gameObject.active = false;
		transform = vehicle.transform.parent.Find( "veh_wheel_bl" );
		transform.gameObject.active = false;
	}

	public virtual void EnableVehicle(GameObject vehicle)
	{
		vehicle.active = true;
		Transform transform = vehicle.transform.parent.Find( "veh_gfx" );
		transform.gameObject.active = true;
		transform = transform.Find( "veh_shadow" );
		if( transform != null )
			transform.gameObject.active = true;

		transform = vehicle.transform.parent.Find( "veh_wheel_fl" );
		transform.gameObject.active = true;
		transform = vehicle.transform.parent.Find( "veh_wheel_fr" );
		transform.gameObject.active = true;
		transform = vehicle.transform.parent.Find( "veh_wheel_br" );
		transform.gameObject.active = true;
		transform = vehicle.transform.parent.Find( "veh_wheel_bl" );
		transform.gameObject.active = true;

		// Sound is re-enabled only if the sound manager currently has sounds active.
		vehicle.GetComponent<VehicleSounds>().enabled = Singleton<SoundsManager>.Instance.SoundsActive;
	}

	protected override void OnInitializationAfter()
	{
		base.OnInitializationAfter();

		// The token manager is initialized before the Track is built from the start and box
		// positions.
		tokensManager.Initialize();

		Transform startTransform = LevelRoot.Instance.Root.Find( startPosition );
		Transform boxTransform = LevelRoot.Instance.Root.Find( boxPosition );

		track = new Track( startTransform.position, boxTransform.position );
		track.Build();

		// Layers are registered before InstantiateVehicle builds its mask from them.
		LevelRoot.Instance.Layers.Register( "Dynamic" );
		if( !LevelRoot.Instance.Layers.Exist( "IgnoreShadows" ) )
			LevelRoot.Instance.Layers.Register( "IgnoreShadows" );

		// playerId is 0 when no ElbetiaOffgame object is in the scene. Pilot and difficulty are
		// read only when the OffGame singleton is valid; otherwise difficulty falls back to 1.
		int playerId = (null != GameObject.FindObjectOfType(typeof(ElbetiaOffgame)) ? ElbetiaOffgame.Instance.PlayerId : 0);
		ElbetiaOffgame.Pilot pilot = Singleton<OffGame>.IsValid ? ElbetiaOffgame.Instance.GetPilot(playerId) : null;
		difficulty = Singleton<OffGame>.IsValid ? ElbetiaOffgame.Instance.GetTeamDiff(pilot.teamId) : 1;
		
		Transform startTmp = LevelRoot.Instance.Root.Find( "level_transform_root/start_line/veh_chassis1" );
		// Shifts the grid origin marker 10 units along world z on the scene object itself.
		startTmp.position = new Vector3( startTmp.position.x, startTmp.position.y, startTmp.position.z + 10.0f );
		
		int numVehicles = ElbetiaOffgame.NumPilots;
		startingPositions = new Matrix4x4[ numVehicles ];
		
		for (int i = 0; i < numVehicles; ++i)
		{
			// Compute the position
			Vector3 v = -startTransform.TransformDirection(MathUtils.Vector3Forward) * (300.0f + 8.0f * (numVehicles - 1 - i));
			Vector3 u = startTransform.TransformDirection(MathUtils.Vector3Right) * 3.0f * ((i % 2) <= 0 ? -1.0f : 1.0f);
			
			Vector3 wp = startTmp.position + v + u;
			Quaternion wr = startTmp.rotation;

			{
				Vector3 dir = -MathUtils.Vector3Up;
				Vector3 pos = wp;
				float length = 30.0f;
				
				// Casts 30 units straight down, skipping the Ignore Raycast layer. When there are
				// several hits, it keeps the nearest one whose collider name lacks "_cam" and
				// whose normal is within 75° of up; if none qualifies, the first hit is used.
				RaycastHit[] allHits = Physics.RaycastAll( pos, dir, length, ~(1 << LayerMask.NameToLayer("Ignore Raycast")) );

				if( allHits.Length > 0 )
				{
					// only use hits with normals that are
					// close to walking or finding a valid angle
					int index = 0;
					if (allHits.Length > 1)
					{
						float bestHitDist = float.MaxValue;
						int hitIndex = 0;
						foreach (RaycastHit hit in allHits)
						{
							// ignore cameras
							if (!hit.collider.name.Contains("_cam"))
							{
								if (Vector3.Angle(hit.normal, MathUtils.Vector3Up) < 75.0f)
								{
									if (hit.distance < bestHitDist)
									{
										bestHitDist = allHits[hitIndex].distance;
										index = hitIndex;
									}
								}
							}
							
							++hitIndex;
						}
					}
					
					// Set the position to the point found
					RaycastHit finalHit = allHits[index];
					
					// Lifts the car 1 unit off the ground along the normal and tilts the start
					// rotation so its up axis matches the ground. With no hit, the grid point and
					// start rotation stay as they are.
					wp = finalHit.point + finalHit.normal*1.0f;
					wr = startTmp.rotation * Quaternion.FromToRotation(MathUtils.Vector3Up, startTmp.InverseTransformDirection(finalHit.normal)); // up, normal
				}
			}
			
			// Instantiate and setup car
			string carStr = "car_0" + ((i>>1)+1) + ((i&1) != 0 ? "b_D" : "_D");
			
			// The stored matrix is the pose ResetVehicles restores later.
			startingPositions[i] = MathUtils.MatrixFromQuaternion(wr);
			startingPositions[i].SetColumn( 3, new Vector4( wp.x, wp.y, wp.z, 1.0f ) );
			
			InstantiateVehicle( "car_root" + i, "Textures/" + carStr, startingPositions[i].GetColumn(3), MathUtils.QuaternionFromMatrix(startingPositions[i]) );
		}
		
		Layers layers = LevelRoot.Instance.Layers;
		LevelObject[] all = LevelRoot.Instance.Query("all");
		// Objects from both the "all" and "no_shadows" queries get the IgnoreShadows bit ORed in;
		// that layer is then mapped to the Unity layer "Ignore Shadows".
		foreach (LevelObject o in all)
		{
			o.LayersMask |= layers.StringToMask("IgnoreShadows");
		}
		LevelObject[] noShadows = LevelRoot.Instance.Query("no_shadows");
		foreach (LevelObject o in noShadows)
		{
			o.LayersMask |= layers.StringToMask("IgnoreShadows");
		}
		layers.MapUnityLayer( "Ignore Shadows", layers.StringToMask("IgnoreShadows") );
		
		LevelObject[] lvl_vehicles = LevelRoot.Instance.Query( "vehicles" );
		vehicles = new GameObject[ lvl_vehicles.Length ];
		for (int i = 0; i < lvl_vehicles.Length; ++i)
		{
			vehicles[i] = lvl_vehicles[i].gameObject;
			VehiclePhysics physics = vehicles[i].GetComponent<VehiclePhysics>();

			// Each car gets random tyre slide bias offsets: front in [-0.25, 0.1], rear in [-0.5,
			// 0.05].
			physics.FrontTyreSlideBiasOffs = UnityEngine.Random.Range(-0.25f, 0.1f);
			physics.RearTyreSlideBiasOffs = UnityEngine.Random.Range(-0.50f, 0.05f);

			VehicleAI vAI = vehicles[i].GetComponent<VehicleAI>();
			if(vAI != null)
			{
				// The default range is 0.49–0.55. The table overrides it only when trackSkills is
				// set and OffGame is valid. The final skill is drawn uniformly between min and
				// max, so the defaults give 0.49 up to 0.55.
				float minSkill = 0.49f;
				float maxSkill = 0.55f;

				if( trackSkills != null && Singleton<OffGame>.IsValid )
				{
					int raceId = ElbetiaOffgame.Instance.CurrentRace;

					Debug.Log(raceId);

					minSkill = trackSkills[ difficulty - 1, raceId ].minSkill;
					maxSkill = trackSkills[ difficulty - 1, raceId ].maxSkill;

					Debug.Log("*** SKILLS[" + raceId + "]: min=" + minSkill + " max=" + maxSkill);
				}
				vAI.Initialize(physics, vehicles[i].GetComponent<VehicleTrackData>(), minSkill + UnityEngine.Random.Range(0.0f, maxSkill - minSkill));

				physics.VehicleAI = vAI;
				vAI.enabled = true;
				// AI cars have their track branch mask set to 1.
				vehicles[i].GetComponent<VehicleTrackData>().BranchesMask = 1;
			}
		}

		// Now we can load car data
		{
			// One parsed document is shared by every car's physics.
			XmlDocument vehicleXmlDoc = new XmlDocument();
			vehicleXmlDoc.LoadXml( vehicleXml.text );

			foreach (GameObject vehicle in vehicles)
			{
				VehiclePhysics physics = vehicle.GetComponent(typeof(VehiclePhysics)) as VehiclePhysics;
				if (physics != null)
					physics.VehicleXml = vehicleXmlDoc;
			}
		}
	}

	private void FixedUpdate()
	{
		// Skips the physics steps that run before OnInitializationAfter has built the vehicles
		// array.
		if(vehicles == null)
			return;

		// Fixed update
		foreach (GameObject vehicle in vehicles) {
			VehicleAI vehAI = vehicle.GetComponent(typeof(VehicleAI)) as VehicleAI;
			if (vehAI != null && vehAI.enabled)
				vehAI.UpdateAI();
		}
	}

	protected override void OnUpdateBefore()
	{
		base.OnUpdateBefore();
		// Each group is updated with the total time after the base update step.
		foreach (GroupAI group in groups)
			group.Update( TimeSource.TotalTime );
	}
}
