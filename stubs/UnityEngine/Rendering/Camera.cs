// Stand-in for the engine's Camera and GeometryUtility: projections and frustum tests are real math for a perspective camera (60 degrees, clip 0.3..1000) over the screen's size; other settings are values only, and nothing is drawn.
namespace UnityEngine
{
	public enum TransparencySortMode { Default = 0, CustomAxis = 3 }

	public sealed class Camera : Behaviour
	{
		internal const float k_fieldOfView = 60f, k_near = 0.3f, k_far = 1000f;

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }
		public Vector3 transparencySortAxis { get; set; } = Vector3.forward;

		internal static float tanHalfFov { get { return Mathf.Sin(k_fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(k_fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		internal static float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		/// <summary>Draws nothing, so its target stays as cleared.</summary>
		public void Render() { }

		/// <summary>World to the camera's view space, which looks down -z.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		/// <summary>Pixels from the bottom-left corner; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
			float depth = -v.z, t = tanHalfFov, d = depth != 0f ? depth : 1e-6f;
			return new Vector3((v.x / (d * t * aspect) + 1f) * 0.5f * Screen.width, (v.y / (d * t) + 1f) * 0.5f * Screen.height, depth);
		}

		/// <summary>From the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float t = tanHalfFov;
			var local = new Vector3((2f * position.x / Screen.width - 1f) * t * aspect, (2f * position.y / Screen.height - 1f) * t, 1f);
			Vector3 d = transform.rotation * local;
			return new Ray(transform.position + d * k_near, d);
		}
	}

	public static class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near, far; normals point into the frustum.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform tr = camera.transform;
			Vector3 p = tr.position, f = tr.rotation * Vector3.forward, r = tr.rotation * Vector3.right, u = tr.rotation * Vector3.up;
			float tv = Camera.tanHalfFov, th = tv * Camera.aspect;
			return new[]
			{
				new Plane(r + f * th, p), new Plane(-r + f * th, p), new Plane(u + f * tv, p), new Plane(-u + f * tv, p),
				new Plane(f, p + f * Camera.k_near), new Plane(-f, p + f * Camera.k_far),
			};
		}

		/// <summary>False when the box lies wholly behind one of the planes.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (var pl in planes)
			{
				Vector3 n = pl.normal;
				if (Vector3.Dot(n, c) + pl.distance + Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z < 0f) return false;
			}
			return true;
		}
	}
}
