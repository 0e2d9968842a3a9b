// Stand-in for the engine's Object: name, instance id, the "destroyed equals null" rule, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextID;

		internal int m_id;
		internal string m_name;
		internal bool m_destroyed;

		/// <summary>
		/// Ids here count up from 1 for every object. In Unity, objects made at run time get
		/// negative ids.
		/// </summary>
		public Object() { m_id = ++s_nextID; }

		public string name
		{
			get { var c = this as Component; return c != null && c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set { var c = this as Component; if (c != null && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { if (m_id == 0) m_id = ++s_nextID; return m_id; }

		public override string ToString() { return m_destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other)
		{
			var o = other as Object;
			return (other == null || !ReferenceEquals(o, null)) && this == o;
		}

		public override int GetHashCode() { return GetInstanceID(); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.m_id = ++s_nextID; o.m_destroyed = false; return o; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, null, true, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>Destroys at the end of the frame, once t seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t) { if (obj) Engine.s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			// The root of the hierarchy is moved even when target sits on a child. Unity accepts
			// only a root object or a component on one, and warns otherwise.
			if (go) go.transform.root.gameObject.m_scene = SceneManagement.SceneManager.c_dontDestroy;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			var all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>Active objects in the loaded scenes; assets are never found.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var res = new List<T>();
			foreach (var go in Engine.s_objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T) res.Add(go as T);
				foreach (var c in go.m_components) if (c is T) res.Add(c as T);
			}
			return res.ToArray();
		}
	}

	/// <summary>A data object that lives outside the scene: no GameObject, no player-loop messages.</summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		internal static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.m_name = "";
			Engine.Send(so, "Awake");
			Engine.Send(so, "OnEnable");
			return so;
		}
	}

	/// <summary>The text of a resource file.</summary>
	public class TextAsset : Object
	{
		internal string m_text;

		public string text { get { return m_text; } }
	}
}
