// A plain stand-in for the Unity engine: renderers, meshes, materials, textures, cameras and lights (no GPU).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		// Local bounds; Renderer.bounds puts them in the world.
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		Material[] materials = new Material[0];
		bool instanced;

		public Material sharedMaterial
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new Material[] { value }; instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials.Clone(); }
			set { materials = (Material[])value.Clone(); instanced = false; }
		}

		// As Unity: the first use makes this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!instanced && sharedMaterial != null)
				{
					materials = (Material[])materials.Clone();
					materials[0] = new Material(materials[0]);
					materials[0].name += " (Instance)";
					instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}

		// The mesh bounds of the MeshFilter beside it, in world space.
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return Host.WorldBounds(transform, f != null && f.mesh != null ? f.mesh.bounds : new Bounds());
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}

		// No GPU in the stand-in.
		public bool isSupported { get { return false; } }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}

		public Shader shader { get; set; }
		/// <summary>
		/// Always 1 here; in Unity it is the number of passes in the material's shader.
		/// </summary>
		public int passCount { get { return 1; } }

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			object o;
			return props.TryGetValue(propertyName, out o) ? o as Texture : null;
		}

		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 vector) { props[propertyName] = vector; }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { props[propertyName] = matrix; }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { props[propertyName + "_Offset"] = offset; }
		/// <summary>
		/// Does nothing and always returns true here; in Unity it makes the given shader pass
		/// active for drawing.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		internal int w, h;

		public int width { get { return w; } }
		public int height { get { return h; } }
		public float mipMapBias { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * w + x] = color; }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }

		/// <summary>
		/// Always makes a new texture here, and ReleaseTemporary does nothing, where Unity hands
		/// back pooled textures that were released.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture { get; set; }

		// The camera being rendered with; the stand-in renders nothing.
		public static Camera current { get { return null; } }

		// OpenGL style: the camera looks along its -z.
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; }
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				float f = 1f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), n = nearClipPlane, r = farClipPlane;
				Matrix4x4 m = new Matrix4x4();
				m.m00 = f * Screen.height / Screen.width;
				m.m11 = f;
				m.m22 = -(r + n) / (r - n);
				m.m23 = -2 * r * n / (r - n);
				m.m32 = -1;
				return m;
			}
		}
	}

	public class Light : Behaviour
	{
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
		public Vector3 worldVelocity { get; set; }
	}

	public sealed class RenderSettings : Object
	{
		public static Material skybox { get; set; }
		public static Color ambientLight { get; set; }
	}

	public class Graphics
	{
		/// <summary>
		/// Both Blit overloads and DrawMeshNow draw nothing here; in Unity they render into the
		/// destination or the current target.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }

		// Recorded in this frame's screen list.
		public static void DrawTexture(Rect screenRect, Texture texture) { Host.Record("image", screenRect, null, texture != null ? texture.name : ""); }

		/// <summary>
		/// The source rectangle, borders and color are ignored here, unlike Unity, which uses them
		/// to pick, slice and tint the texture.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
		{
			DrawTexture(screenRect, texture);
		}
	}

	public sealed class SystemInfo
	{
		/// <summary>
		/// These are always false here, whatever the machine; Unity reports what the graphics
		/// device supports.
		/// </summary>
		public static bool supportsImageEffects { get { return false; } }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return false; }
		public static string graphicsDeviceVersion { get { return "none"; } }
	}
}
