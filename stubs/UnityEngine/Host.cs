// A plain stand-in for the Unity engine: the player loop, the scene's bookkeeping and the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static class Host
	{
		public class Drawn
		{
			public string Kind;
			public Rect Rect;
			public string Style;
			public string Text;
			internal int depth;
		}

		public static string PrefsPath { get; set; } = "playerprefs.txt";

		// Builds the scene of a level; Application.LoadLevel calls it after the unload.
		public static Action<string> LevelBuilder { get; set; }

		// What the last frame drew.
		public static List<Drawn> Screen { get; private set; } = new List<Drawn>();

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<WWW> wwws = new List<WWW>();
		static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static List<GameObject> created;
		static string pendingLevel;
		static bool inFrame;
		static double fixedAcc;
		static List<Drawn> drawing;
		static Vector2? click, typedAt;
		static string typed;
		static HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), releaseAfter = new HashSet<KeyCode>();
		static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();
		static Dictionary<Tuple<Type, string, int>, MethodInfo> methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();

		#region World

		// A fresh world: every object gone without messages, builders kept, time 0, fixed seed, prefs reloaded.
		public static void Reset()
		{
			// The old world is torn down as a destroy does, so its singletons let go of it.
			foreach (GameObject go in objects.ToArray()) if (!go.destroyed) DestroyNow(go);
			foreach (GameObject go in objects) MarkDestroyed(go);
			objects.Clear();
			wwws.Clear();
			touching.Clear();
			Resources.loaded.Clear();
			created = null;
			pendingLevel = null;
			inFrame = false;
			fixedAcc = 0;
			Time.frameDelta = 0;
			Time.frameTime = Time.fixedTime = 0;
			Time.inFixed = false;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Random.Reseed();
			Input.held.Clear(); Input.down.Clear();
			pendingDown.Clear(); releaseAfter.Clear();
			click = typedAt = null;
			typed = null;
			drawing = null;
			Screen = new List<Drawn>();
			GUI.skin = null;
			GUI.color = Color.white;
			RenderSettings.skybox = null;
			RenderSettings.ambientLight = new Color();
			Application.loadedLevelName = "";
			PlayerPrefs.Load();
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			go.live = false;
			foreach (Component c in go.components) c.destroyed = true;
		}

		// Resources.Load(path) gives the prefab (built once, not live); Instantiate builds a fresh copy.
		public static void RegisterPrefab(string path, Func<GameObject> build) { prefabs[path] = build; }

		internal static GameObject Prefab(string path)
		{
			Func<GameObject> build;
			if (!prefabs.TryGetValue(path, out build)) return null;
			GameObject root = null;
			Build(() => root = build(), true);
			root.builder = build;
			return root;
		}

		// Objects made while building join the scene together afterwards, as a loaded scene does.
		internal static void Created(GameObject go)
		{
			if (created != null) { created.Add(go); return; }
			go.live = true;
			objects.Add(go);
		}

		static List<GameObject> Build(Action build, bool asset)
		{
			List<GameObject> outer = created, mine = new List<GameObject>();
			created = mine;
			try { build(); }
			finally
			{
				created = outer;
				if (!asset && outer != null) outer.AddRange(mine);
			}
			return mine;
		}

		static void MakeLive(List<GameObject> list)
		{
			foreach (GameObject go in list)
			{
				if (go.destroyed) continue;
				go.live = true;
				objects.Add(go);
			}
			foreach (GameObject go in list)
				if (go.live && go.active) Activate(go);
		}

		internal static GameObject Clone(GameObject original, Vector3? position, Quaternion rotation, bool setPose)
		{
			Func<GameObject> builder = original.builder;
			GameObject root = null;
			List<GameObject> list = Build(() => root = builder != null ? builder() : Copy(original, null), false);
			root.builder = builder;
			root.name = original.name + "(Clone)";
			if (setPose)
			{
				root.transform.position = position.Value;
				root.transform.rotation = rotation;
			}
			if (created == null) MakeLive(list);
			return root;
		}

		// A plain copy: the hierarchy with member-by-member copies of the components.
		static GameObject Copy(GameObject o, Transform parent)
		{
			GameObject g = new GameObject(o.name);
			g.layer = o.layer;
			g.activeFlag = o.activeFlag;
			Transform t = g.transform, ot = o.transform;
			t.localPosition = ot.localPosition;
			t.localRotation = ot.localRotation;
			t.localScale = ot.localScale;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			for (int i = 1; i < o.components.Count; i++)
			{
				Component c = (Component)o.components[i].ShallowCopy();
				c.go = g;
				c.awoken = c.started = false;
				g.components.Add(c);
			}
			foreach (Transform child in ot.children) Copy(child.gameObject, t);
			return g;
		}

		// OnDisable and OnDestroy to the object's components, then its children's.
		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				foreach (Component c in go.components.ToArray()) End(c);
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				Transform p = go.transform.parentT;
				if (p != null) p.children.Remove(go.transform);
				objects.Remove(go);
				MarkDestroyed(go);
			}
			else if (comp != null && !(comp is Transform))
			{
				End(comp);
				comp.go.components.Remove(comp);
				comp.destroyed = true;
			}
			else if (comp == null) obj.destroyed = true;
		}

		static void End(Component c)
		{
			if (c.destroyed || !c.awoken) return;
			if (c.go.live && c.go.active && Enabled(c)) Send(c, "OnDisable");
			Send(c, "OnDestroy");
		}

		internal static void LoadLevel(string name)
		{
			if (inFrame) { pendingLevel = name; return; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parentT == null && !go.keepOnLoad) DestroyNow(go);
			Application.loadedLevelName = name;
			if (LevelBuilder != null) MakeLive(Build(() => LevelBuilder(name), false));
		}

		// The world-space box around a local box.
		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 e = local.extents;
			Vector3 w = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(m.MultiplyPoint3x4(local.center), w * 2f);
		}

		// The components of type T on the live, active objects.
		internal static List<T> Live<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (GameObject go in objects)
				if (!go.destroyed && go.active)
					foreach (Component c in go.components)
						if (c is T) list.Add((T)c);
			return list;
		}

		#endregion

		#region Messages

		static bool Enabled(Component c) { Behaviour b = c as Behaviour; return b == null || b.enabled; }

		// The method of that name declared on the most derived type (argc -1: none or one parameter).
		static MethodInfo Method(Type type, string name, int argc)
		{
			MethodInfo found;
			Tuple<Type, string, int> key = Tuple.Create(type, name, argc);
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 ? n <= 1 : n == argc)) { found = m; break; }
				}
			methods[key] = found;
			return found;
		}

		// As Unity, an exception in a message is logged and the loop goes on. The value is the first
		// argument; any others are left empty.
		static void Invoke(MethodInfo m, Component c, object value)
		{
			object[] args = new object[m.GetParameters().Length];
			if (args.Length > 0) args[0] = value;
			try { m.Invoke(c, args.Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError(e); }
		}

		internal static void Send(Component c, string name) { Send(c, name, 0, null); }

		static bool Send(Component c, string name, int argc, object value)
		{
			if (!(c is MonoBehaviour)) return false;
			MethodInfo m = Method(c.GetType(), name, argc);
			if (m != null) Invoke(m, c, value);
			return m != null;
		}

		// To the behaviours, enabled or not, of the active objects among targets.
		internal static void Message(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets)
				if (go.active)
					foreach (Component c in go.components.ToArray())
						if (!c.destroyed) received |= Send(c, name, -1, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// Awake, then OnEnable when enabled.
		internal static void Wake(Component c)
		{
			c.awoken = true;
			Send(c, "Awake");
			if (!c.destroyed && Enabled(c) && c.go.active) Send(c, "OnEnable");
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !go.active) continue;
				if (!c.awoken) Wake(c);
				else if (Enabled(c)) Send(c, "OnEnable");
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (!c.destroyed && c.awoken && Enabled(c)) Send(c, "OnDisable");
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.go.active && b.enabled; }

		static void Starts()
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (b.awoken && !b.started && Runs(b))
				{
					b.started = true;
					Send(b, "Start");
				}
		}

		// Each script's OnGUI starts with GUI.matrix identity and GUI.depth 0.
		static void Call(string name)
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (b.started && Runs(b))
				{
					if (name == "OnGUI") { GUI.matrix = Matrix4x4.identity; GUI.depth = 0; }
					Send(b, name);
				}
		}

		#endregion

		#region Loop

		// One frame of 1/60 s scaled by Time.timeScale.
		public static void Frame()
		{
			inFrame = true;
			drawing = new List<Drawn>();
			Input.down = pendingDown;
			pendingDown = new HashSet<KeyCode>();
			Time.frameDelta = Time.timeScale / 60f;
			Time.frameTime += Time.frameDelta;
			foreach (WWW w in wwws) w.done = Math.Min(1f, w.done + 0.25f);
			wwws.RemoveAll(w => w.isDone);

			Starts();
			fixedAcc += Time.frameDelta;
			while (Time.fixedDeltaTime > 0 && fixedAcc >= Time.fixedDeltaTime - 1e-6)
			{
				fixedAcc -= Time.fixedDeltaTime;
				Time.inFixed = true;
				Time.fixedTime += Time.fixedDeltaTime;
				Call("FixedUpdate");
				Step(Time.fixedDeltaTime);
				Time.inFixed = false;
				Starts();
			}
			Call("Update");
			Call("LateUpdate");
			// Each enabled image effect on a camera is handed the frame. Nothing is rendered, so there are
			// no textures: an effect switches itself off, as SystemInfo.supportsImageEffects is false.
			foreach (Camera camera in Live<Camera>())
				foreach (Component c in camera.gameObject.components.ToArray())
					if (c is MonoBehaviour && Runs((MonoBehaviour)c)) Send(c, "OnRenderImage", 2, null);
			Call("OnGUI");

			inFrame = false;
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevel(level);
			}
			foreach (KeyCode k in releaseAfter) Input.held.Remove(k);
			releaseAfter.Clear();
			Input.down.Clear();
			click = typedAt = null;
			typed = null;
			Screen = drawing.OrderByDescending(d => d.depth).ToList();
			drawing = null;
		}

		// Frames for that many seconds of game time (seconds * 60 frames).
		public static void Run(float seconds)
		{
			int n = (int)Math.Round(seconds * 60f);
			for (int i = 0; i < n; i++) Frame();
		}

		// Bodies move by their velocities; colliders of two bodies (or a body and a static collider)
		// whose bounds overlap get OnCollisionEnter, and OnCollisionExit when apart.
		static void Step(float dt)
		{
			foreach (GameObject go in objects.ToArray())
			{
				Rigidbody r = go.destroyed || !go.active ? null : go.GetComponent<Rigidbody>();
				if (r == null || r.isKinematic) continue;
				Transform t = r.transform;
				t.position += r.velocity * dt;
				Vector3 w = r.angularVelocity;
				if (w.sqrMagnitude > 0) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
			}

			List<Collider> cols = Live<Collider>();
			Rigidbody[] bodies = new Rigidbody[cols.Count];
			Bounds[] bounds = new Bounds[cols.Count];
			for (int i = 0; i < cols.Count; i++) { bodies[i] = cols[i].attachedRigidbody; bounds[i] = cols[i].bounds; }
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Rigidbody a = bodies[i], b = bodies[j];
					if (a == b || ((a == null || a.isKinematic) && (b == null || b.isKinematic))) continue;
					if (!bounds[i].Intersects(bounds[j])) continue;
					Tuple<Collider, Collider> pair = Tuple.Create(cols[i], cols[j]);
					now.Add(pair);
					if (touching.Contains(pair)) continue;
					Contact(cols[i], a, bounds[i], b, bounds[j], "OnCollisionEnter");
					Contact(cols[j], b, bounds[j], a, bounds[i], "OnCollisionEnter");
				}
			foreach (Tuple<Collider, Collider> pair in touching)
			{
				if (now.Contains(pair)) continue;
				Exit(pair.Item1);
				Exit(pair.Item2);
			}
			touching = now;
		}

		// One contact at the middle of the overlap; its normal points from the other collider to this one
		// along the axis of least overlap.
		static void Contact(Collider self, Rigidbody body, Bounds bs, Rigidbody otherBody, Bounds bo, string message)
		{
			Vector3 lo = new Vector3(Math.Max(bs.min.x, bo.min.x), Math.Max(bs.min.y, bo.min.y), Math.Max(bs.min.z, bo.min.z));
			Vector3 hi = new Vector3(Math.Min(bs.max.x, bo.max.x), Math.Min(bs.max.y, bo.max.y), Math.Min(bs.max.z, bo.max.z));
			Vector3 ov = hi - lo, d = bs.center - bo.center, n;
			if (ov.x <= ov.y && ov.x <= ov.z) n = new Vector3(d.x < 0 ? -1 : 1, 0, 0);
			else if (ov.y <= ov.z) n = new Vector3(0, d.y < 0 ? -1 : 1, 0);
			else n = new Vector3(0, 0, d.z < 0 ? -1 : 1);
			Collision c = new Collision();
			c.contactArray = new ContactPoint[] { new ContactPoint { p = (lo + hi) * 0.5f, n = n } };
			c.relVelocity = (otherBody != null ? otherBody.velocity : Vector3.zero) - (body != null ? body.velocity : Vector3.zero);
			Deliver(self, body, message, c);
		}

		static void Exit(Collider self)
		{
			if (self.destroyed) return;
			Deliver(self, self.attachedRigidbody, "OnCollisionExit", new Collision { contactArray = new ContactPoint[0] });
		}

		static void Deliver(Collider self, Rigidbody body, string message, Collision c)
		{
			List<GameObject> targets = new List<GameObject> { self.gameObject };
			if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
			foreach (GameObject go in targets)
				if (go.active)
					foreach (Component comp in go.components.ToArray())
						if (!comp.destroyed && comp.awoken) Send(comp, message, 1, c);
		}

		#endregion

		#region Input and GUI

		// A click at (x, y) in GUI space (top-left origin); runs one frame, whose OnGUI gets it.
		public static void Click(float x, float y)
		{
			click = new Vector2(x, y);
			Frame();
		}

		// Types text into the text field at (x, y); runs one frame.
		public static void Type(float x, float y, string text)
		{
			typedAt = new Vector2(x, y);
			typed = text;
			Frame();
		}

		public static void Hold(params KeyCode[] keys)
		{
			foreach (KeyCode k in keys)
				if (Input.held.Add(k)) pendingDown.Add(k);
		}

		public static void Release(params KeyCode[] keys)
		{
			foreach (KeyCode k in keys)
				Input.held.Remove(k);
		}

		// Key down for one frame (runs it); it comes up in the next frame.
		public static void Press(KeyCode key)
		{
			Hold(key);
			releaseAfter.Add(key);
			Frame();
		}

		internal static void Record(string kind, Rect rect, string style, string text)
		{
			if (drawing != null) drawing.Add(new Drawn { Kind = kind, Rect = GUI.OnScreen(rect), Style = style, Text = text, depth = GUI.depth });
		}

		internal static bool TakeClick(Rect rect)
		{
			if (click == null || !GUI.OnScreen(rect).Contains(click.Value)) return false;
			click = null;
			return true;
		}

		internal static string TakeTyped(Rect rect)
		{
			if (typedAt == null || !GUI.OnScreen(rect).Contains(typedAt.Value)) return null;
			string t = typed;
			typedAt = null;
			typed = null;
			return t;
		}

		// One line an item: kind x y width height style text.
		public static string ScreenText()
		{
			StringBuilder s = new StringBuilder();
			foreach (Drawn d in Screen)
				s.Append(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##} {2:0.##} {3:0.##} {4:0.##} {5} {6}\n",
					d.Kind, d.Rect.x, d.Rect.y, d.Rect.width, d.Rect.height, d.Style ?? "-", (d.Text ?? "").Replace("\n", "\\n")));
			return s.ToString();
		}

		#endregion

		#region Commands

		// One typed command; false on quit.
		public static bool Execute(string line)
		{
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			switch (w[0])
			{
				case "wait": Run(Num(w[1])); break;
				case "click": Click(Num(w[1]), Num(w[2])); break;
				case "text":
					Match m = Regex.Match(line, @"^\s*text\s+(\S+)\s+(\S+)\s?(.*)$");
					Type(Num(m.Groups[1].Value), Num(m.Groups[2].Value), m.Groups[3].Value);
					break;
				case "hold": Hold(Keys(w)); break;
				case "release": Release(Keys(w)); break;
				case "press": Press(Keys(w)[0]); break;
				case "screen": Console.Out.Write(ScreenText()); break;
				case "quit": return false;
				default: Console.Error.WriteLine("unknown command: " + line); break;
			}
			return true;
		}

		static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static KeyCode[] Keys(string[] w)
		{
			KeyCode[] keys = new KeyCode[w.Length - 1];
			for (int i = 1; i < w.Length; i++) keys[i - 1] = (KeyCode)Enum.Parse(typeof(KeyCode), w[i], true);
			return keys;
		}

		// Commands until quit or the end of input; then PlayerPrefs are written, as on quit.
		public static void RunCommands(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				try { if (!Execute(line)) break; }
				catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
				{
					Console.Error.WriteLine("bad command: " + line);
				}
			}
			PlayerPrefs.Save();
		}

		#endregion
	}
}
