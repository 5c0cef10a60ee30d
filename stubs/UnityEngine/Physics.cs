// A plain stand-in for the Unity engine: rigidbodies and colliders that work on bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A non-kinematic body moves by its velocity each fixed step (see Host), carrying its GameObject.
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
	}

	public class Collider : Component
	{
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		/// <summary>
		/// A collider other than a BoxCollider has a zero-size box at its position in this stub; in
		/// Unity it is the world box around its actual shape.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return Host.WorldBounds(transform, new Bounds(center, size)); } }
	}

	public struct ContactPoint
	{
		internal Vector3 p, n;

		public Vector3 point { get { return p; } }
		public Vector3 normal { get { return n; } }
	}

	public class Collision
	{
		internal ContactPoint[] contactArray;
		internal Vector3 relVelocity;

		public ContactPoint[] contacts { get { return contactArray; } }
		public Vector3 relativeVelocity { get { return relVelocity; } }
	}

	public struct RaycastHit
	{
		internal Vector3 p, n;
		internal float d;
		internal Collider c;

		public Vector3 point { get { return p; } }
		public Vector3 normal { get { return n; } }
		public float distance { get { return d; } }
		public Collider collider { get { return c; } }
	}

	public class Physics
	{
		// Hits on the bounds of the colliders of live, active objects in the layers of layerMask; a ray
		// that starts inside a collider does not hit it.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach (Collider c in Host.Live<Collider>())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				// Only world-aligned bounds are tested here, so a rotated box or any other shape
				// is hit at its bounding box, where Unity tests the collider's shape itself.
				Bounds b = c.bounds;
				float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
				float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (Math.Abs(d[i]) < 1e-12f)
					{
						miss = o[i] < lo[i] || o[i] > hi[i];
						continue;
					}
					float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > tmin) { tmin = t1; axis = i; }
					tmax = Math.Min(tmax, t2);
					miss = tmin > tmax;
				}
				if (miss || axis < 0 || tmin < 0 || tmin > distance) continue;
				float[] n = new float[3];
				n[axis] = d[axis] > 0 ? -1 : 1;
				hits.Add(new RaycastHit { p = origin + dir * tmin, n = new Vector3(n[0], n[1], n[2]), d = tmin, c = c });
			}
			return hits.ToArray();
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers and the project's user layer.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Ignore Shadows" };

		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}
}
