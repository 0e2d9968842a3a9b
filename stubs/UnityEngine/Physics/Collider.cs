// Stand-in for the engine's colliders: a local box (from center and size or radius) whose world bounds the queries test.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The shape's box in the object's own space.</summary>
		internal virtual Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>World axis-aligned box around the shape's local box, through the object's transform.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds local = localBounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 e = local.extents;
					b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				}
				return b;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			float distance;
			return Raycast(ray, out hitInfo, maxDistance, out distance);
		}

		/// <summary>Ray against the world bounds (slab test); distance is the hit distance, or maxDistance on a miss.</summary>
		internal bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, out float distance)
		{
			hitInfo = new RaycastHit();
			distance = maxDistance;
			Bounds b = bounds;
			Vector3 o = ray.origin, d = ray.direction, lo = b.min, hi = b.max;
			float near = 0f, far = maxDistance;
			if (!Slab(o.x, d.x, lo.x, hi.x, ref near, ref far) || !Slab(o.y, d.y, lo.y, hi.y, ref near, ref far) || !Slab(o.z, d.z, lo.z, hi.z, ref near, ref far)) return false;
			Vector3 p = ray.GetPoint(near), size = b.size;
			hitInfo.collider = this;
			hitInfo.textureCoord = new Vector2(size.x > 0f ? (p.x - lo.x) / size.x : 0f, size.z > 0f ? (p.z - lo.z) / size.z : 0f);
			distance = near;
			return true;
		}

		static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
		{
			if (System.Math.Abs(d) < 1e-8f) return o >= lo && o <= hi;
			float t1 = (lo - o) / d, t2 = (hi - o) / d;
			near = Mathf.Max(near, Mathf.Min(t1, t2));
			far = Mathf.Min(far, Mathf.Max(t1, t2));
			return near <= far;
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds localBounds { get { return new Bounds(center, size); } }
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds localBounds { get { return new Bounds(center, Vector3.one * (2f * radius)); } }
	}

	/// <summary>Upright (Y axis) capsule.</summary>
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		internal override Bounds localBounds { get { return new Bounds(center, new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius)); } }
	}

	/// <summary>Its mesh holds no vertices here, so its shape is the unit box under its transform.</summary>
	public sealed class MeshCollider : Collider { }
}
