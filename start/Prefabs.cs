using System;
using UnityEngine;

/// <summary>
/// The prefabs the scripts load from Resources, built in code.
/// </summary>
public static class Prefabs
{
	public static void Register()
	{
		Host.RegisterPrefab("Prefabs/car", Car);
		Host.RegisterPrefab("Prefabs/car_preview", CarPreview);
		Host.RegisterPrefab("Prefabs/floor", Floor);
		Host.RegisterPrefab("Particles/EngineSmoke", () => Particles("EngineSmoke"));
		Host.RegisterPrefab("Particles/SmokeBlack", () => Particles("SmokeBlack"));
		Host.RegisterPrefab("Particles/Sparkle", () => Particles("Sparkle"));
		Host.RegisterPrefab("Models/fx_trail", () => Model("fx_trail"));
		Host.RegisterPrefab("Models/fx_nitro", () => Model("fx_nitro"));
	}

	/// <summary>
	/// The race car: the chassis with the physics and race components, and the graphics and the
	/// wheels beside it. RacingGame.InstantiateVehicle links them.
	/// </summary>
	static GameObject Car()
	{
		GameObject car = new GameObject("car");
		Transform root = car.transform;

		GameObject chassis = Scenes.Child(root, "veh_chassis", typeof(MovableLevelObject), typeof(Rigidbody), typeof(BoxCollider),
			typeof(VehicleTrackData), typeof(VehicleRaceData), typeof(VehicleAI), typeof(VehiclePhysics),
			typeof(VehicleSounds), typeof(VehicleFx), typeof(ElbetiaVehicle));
		chassis.GetComponent<BoxCollider>().size = new Vector3(2.0f, 4.6f, 1.0f);

		GameObject gfx = Body(root, "veh_gfx", new Vector3(2.0f, 4.6f, 1.0f), "car");
		gfx.AddComponent<ChassisGraphics>();
		gfx.AddComponent<MovableLevelObject>();
		Body(gfx.transform, "veh_shadow", new Vector3(2.2f, 4.8f, 0.0f), "car_shadow");

		string[] wheels = { "veh_wheel_fl", "veh_wheel_fr", "veh_wheel_bl", "veh_wheel_br" };
		for (int i = 0; i < wheels.Length; ++i)
		{
			GameObject wheel = Body(root, wheels[i], new Vector3(0.3f, 0.66f, 0.66f), "wheel");
			wheel.AddComponent<WheelGraphics>().index = i;
			wheel.AddComponent<MovableLevelObject>();
		}
		return car;
	}

	/// <summary>
	/// The car the pilot page shows: only the shape that ApplyPilotTextures dresses.
	/// </summary>
	static GameObject CarPreview()
	{
		GameObject car = new GameObject("car_preview");
		Scenes.Child(car.transform, "veh_chassis");
		Body(car.transform, "veh_gfx", new Vector3(2.0f, 4.6f, 1.0f), "car");
		return car;
	}

	static GameObject Floor()
	{
		GameObject floor = Body(null, "floor", new Vector3(20.0f, 20.0f, 0.0f), "floor");
		floor.transform.position = new Vector3(0.0f, 0.0f, -0.65f);
		return floor;
	}

	static GameObject Particles(string name)
	{
		return new GameObject(name, typeof(ParticleEmitter));
	}

	/// <summary>
	/// The slipstream and nitro shapes; VehicleFx gives them their materials.
	/// </summary>
	static GameObject Model(string name)
	{
		GameObject model = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		model.GetComponent<MeshFilter>().mesh = Scenes.Box(new Vector3(2.0f, 8.0f, 1.0f));
		return model;
	}

	/// <summary>
	/// An object with a mesh of that size and its own material.
	/// </summary>
	static GameObject Body(Transform parent, string name, Vector3 size, string material)
	{
		GameObject body = parent != null ? Scenes.Child(parent, name, typeof(MeshFilter), typeof(MeshRenderer)) : new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		body.GetComponent<MeshFilter>().mesh = Scenes.Box(size);
		body.renderer.sharedMaterial = Scenes.Material(material, "Diffuse");
		return body;
	}
}
