// Stand-in for the engine's GameObject: components, active state with OnEnable/OnDisable cascading, layer, scene membership.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal int m_scene;	// scene handle of a root object; 0 = asset, outside every scene

		/// <summary>
		/// Any int is kept here. Unity's layer is a property that rejects a value outside 0 to 31
		/// with an error.
		/// </summary>
		public int layer;

		public GameObject(string name) : this(name, SceneManagement.SceneManager.s_active.handle) { }

		internal GameObject(string name, int scene)
		{
			m_name = name;
			m_scene = scene;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_activeSelf; } }

		internal int scene { get { return transform.root.gameObject.m_scene; } }

		public bool activeInHierarchy
		{
			get
			{
				for (var t = m_transform; t != null; t = t.m_parent) if (!t.m_gameObject.m_activeSelf) return false;
				return scene != 0;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds the [RequireComponent] types first; Awake/OnEnable run at once when the object is active.</summary>
		public Component AddComponent(Type type)
		{
			var c = AddComponentSilent(type);
			Engine.AwakeAndEnable(c);
			return c;
		}

		internal Component AddComponentSilent(Type type)
		{
			// Only the first type named by each RequireComponent is added here. Unity adds every
			// type the attribute names, up to three.
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			if (c is Transform) m_transform.ReplaceWith((Transform)c);
			else m_components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			var res = new List<T>();
			foreach (var c in m_components) if (c is T) res.Add((T)(object)c);
			return res.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			var all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var res = new List<T>();
			Collect(typeof(T), includeInactive, c => res.Add((T)(object)c));
			return res.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			var res = new List<Component>();
			Collect(type, false, res.Add);
			return res.ToArray();
		}

		void Collect(Type type, bool includeInactive, Action<Component> add)
		{
			if (!includeInactive && !activeInHierarchy && scene != 0) return;
			if (!includeInactive && !m_activeSelf) return;
			foreach (var c in m_components) if (type.IsInstanceOfType(c)) add(c);
			foreach (var t in m_transform.m_children) t.m_gameObject.Collect(type, includeInactive, add);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy && scene != 0) continue;
				var c = t.m_gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		/// <summary>A blank object named after the shape, with a blank mesh and the collider that shape has.</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// The mesh is a blank placeholder and no MeshRenderer is added. Unity gives the
			// primitive its built-in mesh and a MeshRenderer as well as the collider.
			go.AddComponent<MeshFilter>().sharedMesh = (Mesh)Resources.Placeholder(typeof(Mesh), type.ToString());
			if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad) go.AddComponent<MeshCollider>();
			else go.AddComponent<CapsuleCollider>();
			return go;
		}
	}
}
