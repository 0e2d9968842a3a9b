// Stand-in for the engine's Physics: ray and sphere queries against colliders' world bounds, rigidbody motion, and trigger/collision messages from bounds overlap.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Impulse = 1, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionZ = 8 }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		/// <summary>The hit point's place across the collider's bounds on the ground plane (x, z), 0..1.</summary>
		public Vector2 textureCoord { get; internal set; }
	}

	public class Collision
	{
		internal Collision(GameObject other) { gameObject = other; }

		public GameObject gameObject { get; private set; }
	}

	public sealed class PhysicMaterial : Object { }

	public class Physics
	{
		/// <summary>Pairs that overlapped at the last step, so enter, stay and exit can be told apart.</summary>
		static Dictionary<long, Collider[]> s_touching = new Dictionary<long, Collider[]>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			bool hit = false;
			foreach (var c in Live(layerMask))
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, best, out best)) { hitInfo = h; hit = true; }
			}
			return hit;
		}

		/// <summary>Colliders whose bounds come within radius of position.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			var result = new List<Collider>();
			foreach (var c in Live(layerMask))
			{
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max;
				var p = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
				if ((p - position).sqrMagnitude <= radius * radius) result.Add(c);
			}
			return result.ToArray();
		}

		static List<Collider> Live(int layerMask)
		{
			var list = new List<Collider>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
			return list;
		}

		/// <summary>
		/// Called by the player loop after the FixedUpdate messages: moves non-kinematic bodies by their velocity, then sends
		/// OnTriggerEnter/Stay/Exit for overlapping pairs where one is a trigger, and OnCollisionEnter for solid pairs where
		/// one has a non-kinematic body. Colliders of the same body never pair. Unlike the engine, a trigger pair needs no
		/// rigidbody, as the objects made here seldom carry one.
		/// </summary>
		internal static void OnFixedUpdate()
		{
			float dt = Time.fixedDeltaTime;
			foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
				if (rb.gameObject.activeInHierarchy) rb.Step(dt);

			var all = Live(~0);
			var now = new Dictionary<long, Collider[]>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra ? ra.gameObject : a.gameObject) == (rb ? rb.gameObject : b.gameObject) || !a.bounds.Intersects(b.bounds)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !(ra && !ra.isKinematic) && !(rb && !rb.isKinematic)) continue;
					long key = Key(a, b);
					now[key] = new[] { a, b };
					bool stay = s_touching.ContainsKey(key);
					if (trigger) SendBoth(a, b, stay ? "OnTriggerStay" : "OnTriggerEnter");
					else if (!stay)
					{
						Send(a, "OnCollisionEnter", new Collision(b.gameObject));
						Send(b, "OnCollisionEnter", new Collision(a.gameObject));
					}
				}
			// Pairs that stopped overlapping while both stay live get OnTriggerExit; destroyed or deactivated ones leave quietly.
			foreach (var pair in s_touching)
			{
				Collider a = pair.Value[0], b = pair.Value[1];
				if (!now.ContainsKey(pair.Key) && all.Contains(a) && all.Contains(b) && (a.isTrigger || b.isTrigger)) SendBoth(a, b, "OnTriggerExit");
			}
			s_touching = now;
		}

		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		static void SendBoth(Collider a, Collider b, string message)
		{
			Send(a, message, b);
			Send(b, message, a);
		}

		/// <summary>Calls message(arg) on every MonoBehaviour of the collider's object and of its body's object, when they declare it.</summary>
		static void Send(Collider to, string message, object arg)
		{
			var rb = to.attachedRigidbody;
			var targets = rb && rb.gameObject != to.gameObject ? new Component[] { to, rb } : new Component[] { to };
			foreach (var target in targets)
				foreach (var mb in target.GetComponents<MonoBehaviour>())
					if (mb) Engine.Send(mb, message, arg);
		}
	}
}
