// A plain stand-in for the Unity engine: Resources (blank placeholders and registered prefabs),
// TextAsset, AssetBundle and WWW.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// A registered prefab path gives its prefab; otherwise null.
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }

		// Textures, materials, audio clips and GUI skins are blank objects named after the path.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			string key = systemTypeInstance.Name + ":" + path;
			if (loaded.TryGetValue(key, out o)) return o;
			if (systemTypeInstance == typeof(GameObject)) o = Host.Prefab(path);
			else if (systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Texture2D)) o = new Texture2D(1, 1);
			else if (systemTypeInstance == typeof(Material)) o = new Material(Shader.Find("Diffuse"));
			else if (systemTypeInstance == typeof(AudioClip)) o = new AudioClip();
			else if (systemTypeInstance == typeof(GUISkin)) o = new GUISkin();
			if (o == null) return null;
			if (!(o is GameObject)) o.name = path;
			loaded[key] = o;
			return o;
		}
	}

	public class TextAsset : Object
	{
		// For the start's data files.
		public TextAsset(string name, string text) { this.name = name; this.text = text; }

		public string text { get; private set; }
	}

	public sealed class AssetBundle : Object
	{
	}

	// Completes over four frames with rising progress; reads nothing.
	public sealed class WWW
	{
		internal float done;

		public WWW(string url)
		{
			this.url = url;
			Host.wwws.Add(this);
		}

		public string url { get; private set; }
		public float progress { get { return done; } }
		public bool isDone { get { return done >= 1f; } }

		public AssetBundle assetBundle
		{
			get { return isDone ? new AssetBundle { name = url } : null; }
		}
	}
}
