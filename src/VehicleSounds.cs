using UnityEngine;

/// <summary>
/// The engine sound of a car: a looping clip whose pitch follows the revs of the gear box. It plays
/// while the component is enabled.
/// </summary>
public class VehicleSounds : MonoBehaviour
{
	public VehiclePhysics vehiclePhysics;

	protected AudioSource engine;

	void OnEnable()
	{
		if( null == engine )
		{
			engine = gameObject.AddComponent<AudioSource>();
			engine.clip = Resources.Load( "Sounds/engine", typeof(AudioClip) ) as AudioClip;
			engine.loop = true;
			engine.playOnAwake = false;
		}
		engine.Play();
	}

	void OnDisable()
	{
		engine.Stop();
	}

	void Update()
	{
		if( null == vehiclePhysics || !vehiclePhysics.Initialized )
			return;

		engine.pitch = 0.5f + vehiclePhysics.GearBox.Rpm;
		engine.volume = 0.4f + 0.6f * vehiclePhysics.GearBox.Rpm;
	}
}
