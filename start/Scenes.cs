using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// What the editor's scenes held, built in code: the menu scene and, for every level name the menu
/// loads, the same level scene. Start registers them with the stand-in and loads the menu.
/// </summary>
public static class Scenes
{
	public const string Menu = "menu";

	// The main line from the pit lane's fork, 150 m before the start line, heading +Y: the start
	// straight, four right-hand bends of 300 m radius and the back straight; a lap is 3185 m.
	static readonly string[] mainLine = { "straight200", "straight150", "straight30", "bend", "bend", "straight650", "bend", "bend", "straight270" };
	// The pit lane on the right of the start straight, from the fork to the join 350 m on.
	static readonly string[] pitLane = { "pitright", "pitleft", "pit30", "pit120", "pitleft", "pitright" };

	/// <summary>
	/// The game's arguments are the name=value words; then the prefabs, the scene builder and the menu.
	/// </summary>
	public static void Start(string[] args)
	{
		Application.srcValue = "?" + string.Join("&", Array.FindAll(args, a => a.Contains("=")));
		Prefabs.Register();
		Host.LevelBuilder = Build;
		Application.LoadLevel(Menu);
	}

	static void Build(string name)
	{
		if (Menu == name)
			BuildMenu();
		else
			BuildLevel(name);
	}

	static void BuildMenu()
	{
		// The camera comes first: OffGame.Awake keeps GameCamera.Instance through the level loads.
		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(GameCamera), typeof(OverlaysLayer), typeof(DepthOfField), typeof(FSMotionBlur));
		camera.transform.position = new Vector3(0.0f, -8.0f, 2.0f);
		camera.transform.LookAt(Vector3.zero, MathUtils.Vector3Up);

		new GameObject("offgame", typeof(ElbetiaOffgame), typeof(RacingSoundsMng));
		new GameObject("light", typeof(Light));
	}

	static void BuildLevel(string name)
	{
		// Oval levels run 9 laps: RacingGame looks for "oval" in the vehicle data's name.
		bool oval = name.Contains("oval");
		GameObject level = new GameObject(name, typeof(LevelRoot));
		TestGame game = level.AddComponent<TestGame>();
		game.tokensXml = Data("tokens");
		game.vehicleXml = Data(oval ? "vehicle_oval" : "vehicle");
		game.vehicleAltXml = Data(oval ? "vehicle_alt_oval" : "vehicle_alt");
		game.startPosition = "level_transform_root/start_line/chl_finish1";
		game.finishLine = "chl_finish1";
		game.boxPosition = "level_transform_root/start_line/chl_finish2";
		game.boxFinishLine = "chl_finish2";
		game.laps = 6;	// RacingGame sets it again from the vehicle data
		game.autolinkEpsilon = Vector3.zero;
		Transform root = level.transform;

		// The main line's tokens first, then the pit lane's.
		Dictionary<string, Token.TokenDesc> descs = TokenDescs(game.tokensXml.text);
		LayTokens(root, descs, mainLine, new Vector3(0.0f, -150.0f, 0.0f), 0.0f);
		Transform[] pit = LayTokens(root, descs, pitLane, new Vector3(0.0f, -150.0f, 0.0f), 0.0f);

		// The start line across the main line at the origin, the pit lane's line level with it on the
		// lane's long straight, and the grid's marker.
		Transform startLine = Child(Child(root, "level_transform_root").transform, "start_line").transform;
		Child(startLine, "chl_finish1", typeof(CheckLine)).GetComponent<CheckLine>().width = 20.0f;
		GameObject boxLine = Child(startLine, "chl_finish2", typeof(CheckLine));
		boxLine.transform.position = new Vector3(pit[3].position.x, 0.0f, 0.0f);
		boxLine.GetComponent<CheckLine>().width = 12.0f;
		Child(startLine, "veh_chassis1");

		BoxCollider ground = Child(root, "ground", typeof(BoxCollider)).GetComponent<BoxCollider>();
		ground.center = new Vector3(300.0f, -120.0f, -0.5f);
		ground.size = new Vector3(1400.0f, 1800.0f, 1.0f);

		// Track-side things whose materials TestGame dresses with the track's own textures.
		Prop(root, "sponsor_big_a", new Vector3(-25.0f, 0.0f, 4.0f), new Vector3(1.0f, 12.0f, 6.0f));
		Prop(root, "riddle", new Vector3(-25.0f, -60.0f, 4.0f), new Vector3(1.0f, 12.0f, 6.0f));
		Prop(root, "barrier_concrete", new Vector3(15.5f, 25.0f, 0.5f), new Vector3(0.6f, 150.0f, 1.0f));
		Prop(root, "curve_sign", new Vector3(-15.0f, 190.0f, 1.5f), new Vector3(0.2f, 2.0f, 2.0f));
		Prop(root, "barrier_tireswall", new Vector3(70.0f, 460.0f, 0.5f), new Vector3(30.0f, 30.0f, 1.0f));
		Prop(root, "sponsor_wide_a", new Vector3(625.0f, -100.0f, 3.0f), new Vector3(1.0f, 30.0f, 4.0f));

		Material sky = Material("sky", "RenderFX/Skybox Cubed");
		sky.SetTexture("_Tex", sky.mainTexture);
		RenderSettings.skybox = sky;
	}

	/// <summary>
	/// A data file beside the program.
	/// </summary>
	static TextAsset Data(string name)
	{
		return new TextAsset(name, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name + ".xml")));
	}

	/// <summary>
	/// The token shapes by prefix, read as RacingGame.ParseTokensXml reads them.
	/// </summary>
	static Dictionary<string, Token.TokenDesc> TokenDescs(string xml)
	{
		Dictionary<string, Token.TokenDesc> descs = new Dictionary<string, Token.TokenDesc>();
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("TokenDesc"))
		{
			float width = Number(e, "width");
			if ("rect" == e.GetAttribute("type"))
				descs[e.GetAttribute("prefix")] = new Token.TokenRectDesc(width, Number(e, "length"));
			else
				descs[e.GetAttribute("prefix")] = new Token.TokenCurveDesc(width, Number(e, "radius"), Number(e, "arc") * MathUtils.ToRadians, Number(e, "ver"));
		}
		return descs;
	}

	static float Number(XmlElement e, string name)
	{
		return float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Tokens named tok_prefix_n, laid end to end: each piece starts where the one before ended.
	/// </summary>
	static Transform[] LayTokens(Transform root, Dictionary<string, Token.TokenDesc> descs, string[] pieces, Vector3 position, float heading)
	{
		Transform[] tokens = new Transform[pieces.Length];
		for (int i = 0; i < pieces.Length; ++i)
		{
			GameObject token = Child(root, "tok_" + pieces[i] + "_" + root.childCount, typeof(LevelObject), typeof(Token));
			tokens[i] = token.transform;
			tokens[i].position = position;
			tokens[i].rotation = Quaternion.AngleAxis(heading, MathUtils.Vector3Up);

			Vector3 end, tangent;
			descs[pieces[i]].ToLocal(1.0f, 0.0f, out end, out tangent);
			position = tokens[i].TransformPoint(end);
			heading += Mathf.Atan2(-tangent.x, tangent.y) * Mathf.Rad2Deg;
		}
		return tokens;
	}

	static void Prop(Transform root, string material, Vector3 position, Vector3 size)
	{
		GameObject prop = Child(root, material, typeof(MeshFilter), typeof(MeshRenderer));
		prop.transform.position = position;
		prop.GetComponent<MeshFilter>().mesh = Box(size);
		prop.renderer.sharedMaterial = Material(material, "Diffuse");
	}

	internal static GameObject Child(Transform parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name, components);
		child.transform.parent = parent;
		child.transform.localPosition = Vector3.zero;
		return child;
	}

	/// <summary>
	/// A mesh reduced to what the stand-in reads of it: its bounds.
	/// </summary>
	internal static Mesh Box(Vector3 size)
	{
		Mesh mesh = new Mesh();
		mesh.bounds = new Bounds(Vector3.zero, size);
		return mesh;
	}

	/// <summary>
	/// A material with a blank texture of the same name.
	/// </summary>
	internal static Material Material(string name, string shader)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.name = name;
		Material material = new Material(Shader.Find(shader));
		material.name = name;
		material.mainTexture = texture;
		return material;
	}
}
