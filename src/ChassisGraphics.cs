/*
 * Ties a chassis transform to its vehicle physics, and each frame turns an optional child shadow
 * to face straight down and, when enabled, applies the racing cubemap to the chassis material.
 */
using UnityEngine;


public class ChassisGraphics : MonoBehaviour
{
	protected VehiclePhysics _vehPhysics;
	protected UnityEngine.Transform shadow;
	protected bool dynamicCubemap;
	protected float cubemapSearchRadius = 30.0f;

	public VehiclePhysics vehiclePhysics
	{
		get { return _vehPhysics; }
		set
		{
			// The old physics object is detached before the new one is attached, so only the
			// current vehicle refers to this transform.
			if(_vehPhysics != null)
				_vehPhysics.SetChassisGraphics(null);
			
			_vehPhysics = value;

			if(_vehPhysics != null)
				_vehPhysics.SetChassisGraphics(transform);
		}
	}
	
	void Awake()
	{
		shadow = transform.Find("veh_shadow");
	}

	void Update()
	{
		if(shadow != null)
			shadow.LookAt(shadow.position - MathUtils.Vector3Up, 
				transform.TransformDirection(-MathUtils.Vector3Forward));

		if(dynamicCubemap)
		{
			RenderTexture cube = RacingCubemaps.Instance.CubeMap;
			if(cube != null)
				renderer.material.SetTexture("_Cube", cube);
		}
	}
}
