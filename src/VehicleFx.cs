/*
 * Drives the visual effects that follow a racing vehicle: each frame Update lazily creates engine
 * smoke, damage smoke, spark particles and the slipstream and nitro trail meshes, places them from
 * the VehiclePhysics pose and switches or fades them from the vehicle's state. The collision
 * callbacks share the last contact point, normal and time with Update, which uses them to place
 * the sparks and to stop them. Nothing runs until vehiclePhysics is set and reports Initialized.
 * Whenever the object has no ElbetiaVehicle or its race data stops notifying changes, Update
 * destroys every effect object, so the next notifying frame builds them afresh.
 */
using UnityEngine;

public class VehicleFx : MonoBehaviour
{
	protected VehiclePhysics _vehPhysics;
	/// <summary>
	/// Contact point kept in vehicle space, so the sparks follow the car between collisions; zero
	/// when the last collision touched ground.
	/// </summary>
	protected Vector3 lastLocalCollisionPoint = Vector3.zero;
	/// <summary>
	/// Normalized sum of the last collision's contact normals, used to push the sparks away from
	/// the surface that was hit.
	/// </summary>
	protected Vector3 lastContactNormal = Vector3.zero;
	protected GameObject engineParticles;
	protected GameObject damageParticles;
	protected GameObject sparkleParticles;
	protected GameObject slipstream;
	/// <summary>
	/// Smoothed slipstream strength; below 0.05 the trail is hidden.
	/// </summary>
	protected float slipstreamValue = 0.0f;
	/// <summary>
	/// Texture scroll of the trail, grown with speed and reset to zero whenever the trail is
	/// hidden.
	/// </summary>
	protected float slipstreamOffset = 0.0f;
	protected GameObject nitroFx;
	protected float nitroValue = 0.0f;
	protected float nitroOffset = 0.0f;
	/// <summary>
	/// Time the last collision ended, or float.MaxValue while one is ongoing; sparks stop 0.25 s
	/// after it.
	/// </summary>
	protected float lastContactTime = 0.0f;
	
	public VehiclePhysics vehiclePhysics
	{
		get {
			return _vehPhysics;
		}
		set {
			_vehPhysics = value;
		}
	}
	
	private void Start()
	{
		slipstreamValue = 0.0f;
	}
	
	public void Init()
	{
	}
	
	public void Initialize()
	{
	}
	
	private void Update()
	{
		// Are we initialized?
		if(null == _vehPhysics || !_vehPhysics.Initialized)
			return;
		
		Vector3 velocity = _vehPhysics.rigidbody.velocity;
		
		// Get vehicle data pointer if this is a racing vehicle
		ElbetiaVehicle veh = _vehPhysics.gameObject.GetComponent<ElbetiaVehicle>();
		// Everything in this branch runs only for a racing vehicle whose race data notifies
		// changes; otherwise the else branch tears the effects down.
		if(null != veh && veh.RaceData.NotifyChanges)
		{
			if(null == engineParticles)
			{
				engineParticles = Object.Instantiate(Resources.Load("Particles/EngineSmoke")) as GameObject;
				engineParticles.transform.parent = Singleton<LevelRoot>.Instance.Root;
			}
			
			if(null != engineParticles)
			{
				engineParticles.transform.position = _vehPhysics.VehicleToWorld(new Vector3(0, 1.8f, -0.2f));
				engineParticles.transform.LookAt(engineParticles.transform.position + MathUtils.Vector3Up, MathUtils.Vector3Up);
				ParticleEmitter emitter = engineParticles.GetComponent<ParticleEmitter>();
				// Smoke only flows while the engine is overheated; its drift is 30% of the car's x
				// and y velocity reversed, with a fixed 1.5 on z.
				emitter.emit = veh.engineOverheated;
				emitter.worldVelocity = new Vector3(-velocity.x * 0.3f, -velocity.y * 0.3f, 1.5f);
			}
			
			if(null == damageParticles)
			{
				damageParticles = Object.Instantiate(Resources.Load("Particles/SmokeBlack")) as GameObject;
				damageParticles.transform.parent = Singleton<LevelRoot>.Instance.Root;				
			}
			
			if(null != damageParticles)
			{
				damageParticles.transform.position = _vehPhysics.VehicleToWorld(new Vector3(0, -1, -0.1f));
				damageParticles.transform.LookAt(damageParticles.transform.position + MathUtils.Vector3Up, MathUtils.Vector3Up);
				ParticleEmitter emitter = damageParticles.GetComponent<ParticleEmitter>();
				// Damage is bucketed into eighths and smoke needs level 8: 0.9 gives floor(7.2) =
				// 7 and no smoke, 1.0 gives 8 and smoke, so only damage of at least 1.0 emits.
				int currentLevel = Mathf.FloorToInt(veh.damage * 8.0f);
				emitter.emit = currentLevel >= 8;
				emitter.worldVelocity = new Vector3(-velocity.x * 0.2f, -velocity.y * 0.2f, 2.5f);
			}
			
			if(null == sparkleParticles)
			{
				sparkleParticles = Object.Instantiate(Resources.Load("Particles/Sparkle")) as GameObject;
				sparkleParticles.transform.parent = Singleton<LevelRoot>.Instance.Root;
				// Sparks start off; only OnCollisionEnter turns them on.
				sparkleParticles.GetComponent<ParticleEmitter>().emit = false;
			}
			
			if(null != sparkleParticles)
			{
				// The stored vehicle-space point is converted every frame, so the sparks ride
				// along with the car.
				sparkleParticles.transform.position = _vehPhysics.VehicleToWorld(lastLocalCollisionPoint);
				
				ParticleEmitter emitter = sparkleParticles.GetComponent<ParticleEmitter>();
				emitter.worldVelocity = lastContactNormal * 1.5f - velocity.normalized * 2.25f + new Vector3(0,0,1.5f);
				// Sparks are switched off here. They stop when the car is nearly still, or 0.25 s
				// after the last collision exit.
				if(emitter.emit)
				{
					if(velocity.magnitude < 0.2f)
					{
						emitter.emit = false;
					}
					else if(Singleton<Game>.Instance.TimeSource.TotalTime > lastContactTime + 0.25f)		// Too long ago since last contact
					{
						emitter.emit = false;
					}
				}
			}

			// If gameobject has been destroyed, create it again
			if(null == slipstream)
			{
				slipstream = Object.Instantiate(Resources.Load("Models/fx_trail",typeof(GameObject))) as GameObject;
				// Unlike the particle objects, the trail meshes are not parented under the level
				// root.
				slipstream.renderer.material = (Resources.Load("Materials/fx_trail",typeof(Material)) as Material);
			}
			
			if(null == nitroFx)
			{
				nitroFx = Object.Instantiate(Resources.Load("Models/fx_nitro",typeof(GameObject))) as GameObject;
				nitroFx.renderer.material = (Resources.Load("Materials/fx_nitro",typeof(Material)) as Material);
			}

			// If we got the graphics thing, then set the transform for the slipstream fx object
			if(null != slipstream)
			{
				slipstream.transform.position = _vehPhysics.GetChassisGraphics().position;
				slipstream.transform.rotation = _vehPhysics.GetChassisGraphics().rotation;
				
				// Target strength scales with speed up to 5 and is full beyond it; the value then
				// closes 4·DeltaTime of the gap each frame. Example: power 1 at speed 10 gives
				// target 1, and with DeltaTime 0.02 a value of 0 rises to 0.08.
				float newValue = veh.slipstreamPower * System.Math.Min(Mathf.Abs(velocity.magnitude) / 5.0f,1.0f);
				slipstreamValue += (newValue - slipstreamValue) * Singleton<Game>.Instance.TimeSource.DeltaTime * 4.0f;

				// The trail shows once the smoothed value reaches 0.05 and the camera is not in
				// its start state; alpha is 0.6 of the value capped at 0.8, so a value of 1 gives
				// 0.6.
				if(slipstreamValue >= 0.050 && CameraStates.StartCamState != Singleton<GameCamera>.Instance.FSM.State)
				{
					slipstreamOffset += Singleton<Game>.Instance.TimeSource.DeltaTime * Mathf.Abs(velocity.magnitude) * 0.1f;
					slipstream.renderer.sharedMaterial.SetColor("_TintColor",new Color(1.0f,1.0f,1.0f,Mathf.Min(slipstreamValue * 0.6f,0.8f)));
					slipstream.renderer.sharedMaterial.SetTextureOffset("_MainTex",new Vector2(slipstreamOffset,0.0f));
				}
				else
				{
					// Hidden by a fully transparent tint; the offset resets so the texture starts
					// from zero when it shows again.
					slipstream.renderer.sharedMaterial.SetColor("_TintColor",new Color(0.0f,0.0f,0.0f,0.0f));
					slipstreamOffset = 0.0f;
				}
			}
			
			// If we got the graphics thing, then set the transform for the nitro fx object
			if(null != nitroFx)
			{
				nitroFx.transform.position = _vehPhysics.GetChassisGraphics().position;
				nitroFx.transform.rotation = _vehPhysics.GetChassisGraphics().rotation;
				
				// Same smoothing as the slipstream; here the tint is yellowish, alpha is 0.375 of
				// the value capped at 0.5, and the texture scrolls at half the slipstream rate.
				float newValue = veh.nitroPower * System.Math.Min(Mathf.Abs(velocity.magnitude) / 5.0f,1.0f);
				nitroValue += (newValue - nitroValue) * Singleton<Game>.Instance.TimeSource.DeltaTime * 4.0f;

				if(nitroValue >= 0.050 && CameraStates.StartCamState != Singleton<GameCamera>.Instance.FSM.State)
				{
					nitroOffset += Singleton<Game>.Instance.TimeSource.DeltaTime * Mathf.Abs(velocity.magnitude) * 0.05f;
					nitroFx.renderer.sharedMaterial.SetColor("_TintColor",new Color(1.0f,1.0f,0.5f,Mathf.Min(nitroValue * 0.375f,0.5f)));
					nitroFx.renderer.sharedMaterial.SetTextureOffset("_MainTex",new Vector2(nitroOffset,0.0f));
				}
				else
				{
					nitroFx.renderer.sharedMaterial.SetColor("_TintColor",new Color(0.0f,0.0f,0.0f,0.0f));
					nitroOffset = 0.0f;
				}
			}
		}
		else
		{
			// Make sure to destroy elements when vehicle is not valid
			if(null != slipstream)
			{
				// DestroyImmediate removes the objects at once, and nulling the fields lets the
				// creating branch above rebuild them; the smoothed values reset so the trails fade
				// in from zero.
				DestroyImmediate(slipstream);
				slipstream = null;
				slipstreamValue = 0.0f;
			}
			
			if(null != nitroFx)
			{
				DestroyImmediate(nitroFx);
				nitroFx = null;
				nitroValue = 0.0f;
			}
			
			if(null != engineParticles)
			{
				DestroyImmediate(engineParticles);
				engineParticles = null;
			}

			if(null != damageParticles)
			{
				DestroyImmediate(damageParticles);
				damageParticles = null;
			}

			if(null != sparkleParticles)
			{
				DestroyImmediate(sparkleParticles);
				sparkleParticles = null;
			}
		}
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		// Get vehicle data pointer if this is a racing vehicle
		ElbetiaVehicle veh = _vehPhysics.gameObject.GetComponent<ElbetiaVehicle>();
		// Collisions only register for a racing vehicle whose race data notifies changes, matching
		// the gate in Update.
		if(null == veh || !veh.RaceData.NotifyChanges)
			return;
		
		lastLocalCollisionPoint = Vector3.zero;
		lastContactNormal = Vector3.zero;
		int i;
		for(i = 0; i < collision.contacts.Length; i++)
		{
			// Is this the ground?
			if(Vector3.Dot(collision.contacts[i].normal,MathUtils.Vector3Up) > 0.75f)
			{
				lastLocalCollisionPoint = Vector3.zero;
				lastContactNormal = Vector3.zero;
				return;
			}
			
			lastLocalCollisionPoint += collision.contacts[i].point;
			lastContactNormal += collision.contacts[i].normal;
		}
		
		lastLocalCollisionPoint /= collision.contacts.Length;
		lastLocalCollisionPoint = vehiclePhysics.WorldToVehicle(collision.contacts[0].point);
		// The summed normals become one unit direction standing for all contacts.
		lastContactNormal.Normalize();
		// While in contact there is no timeout: OnCollisionExit stamps the time it ends.
		lastContactTime = float.MaxValue;
		// The sparks are created by the first Update that finds the race data notifying.
		if(null == sparkleParticles)
			return;
		
		// Sparks are switched on here and switched off only by Update.
		ParticleEmitter emitter = sparkleParticles.GetComponent<ParticleEmitter>();
		if(!emitter.emit)
			emitter.emit = true;
	}
	
	private void OnCollisionExit(Collision collision)
	{
		// Ending contact starts the 0.25 s countdown that Update checks before stopping the
		// sparks.
		lastContactTime = Singleton<Game>.Instance.TimeSource.TotalTime;
	}
}
