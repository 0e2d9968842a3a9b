// Stand-in for the engine's player loop: the host API (Frame/Reset), message dispatch by reflection,
// activation, coroutines, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Folder that Resources.Load reads.</summary>
		public static string resourcesPath;
		/// <summary>Root component types of a scene, by scene name.</summary>
		public static Func<string, Type[]> sceneRoots;
		/// <summary>Scene paths of the build list, by build index (e.g. "Assets/Scenes/empty.unity").</summary>
		public static string[] buildScenes;

		const float c_maxFixedTime = 1f / 3f;	// fixed steps per frame are capped, as the engine caps its step time
		static bool s_running = true, s_inFrame, s_quit;
		static float s_fixedTime;
		internal static List<GameObject> s_objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static List<Coroutine> s_coroutines = new List<Coroutine>();
		static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		/// <summary>False after Application.Quit.</summary>
		public static bool running { get { return s_running; } }

		/// <summary>One frame: Start, FixedUpdate steps, Update, coroutines, LateUpdate, pending destroys.</summary>
		public static void Frame(float dt)
		{
			if (!s_running) return;
			s_inFrame = true;
			try
			{
				SceneManager.LoadPending();
				Time.Advance(dt);
				Broadcast("Start");
				s_fixedTime += Math.Min(Time.deltaTime, c_maxFixedTime);
				while (Time.fixedDeltaTime > 0f && s_fixedTime >= Time.fixedDeltaTime)
				{
					s_fixedTime -= Time.fixedDeltaTime;
					Time.s_inFixed = true;
					Broadcast("FixedUpdate");
					Physics.OnFixedUpdate();
					Time.s_inFixed = false;
				}
				Broadcast("Start");
				Broadcast("Update");
				RunCoroutines();
				Broadcast("LateUpdate");
				var due = s_destroyQueue.FindAll(p => p.Value <= Time.time);
				s_destroyQueue.RemoveAll(p => p.Value <= Time.time);
				foreach (var p in due) DestroyNow(p.Key);
				SceneManager.LoadPending();
				Input.OnFrameEnd();
			}
			finally { s_inFrame = Time.s_inFixed = false; }
			if (s_quit) Quit();
		}

		/// <summary>Destroys every object and clears loop, scene, time and resource state.</summary>
		public static void Reset()
		{
			foreach (var go in s_objects.ToArray()) if (go && go.transform.m_parent == null) DestroyNow(go);
			s_objects.Clear();
			s_destroyQueue.Clear();
			s_coroutines.Clear();
			s_running = true;
			s_inFrame = s_quit = false;
			s_fixedTime = 0f;
			Time.Reset();
			SceneManager.Reset();
			Resources.s_cache.Clear();
		}

		internal static void Quit()
		{
			if (!s_running) return;
			if (s_inFrame) { s_quit = true; return; }
			foreach (var c in Live()) if (c.m_gameObject.activeInHierarchy) Send(c, "OnApplicationQuit");
			foreach (var go in s_objects.ToArray()) if (go && go.transform.m_parent == null && go.scene != 0) DestroyNow(go);
			s_running = false;
		}

		static List<Component> Live()
		{
			var res = new List<Component>();
			foreach (var go in s_objects.ToArray()) if (go.scene != 0) res.AddRange(go.m_components);
			return res;
		}

		static void Broadcast(string message)
		{
			bool start = message == "Start";
			foreach (var c in Live())
			{
				if (c.m_destroyed || !c.m_enableSent || c.m_started != !start) continue;
				if (start) c.m_started = true;
				Send(c, message);
			}
		}

		/// <summary>Calls the named message (public or private, declared anywhere in the class chain) if the target has it.</summary>
		internal static void Send(object target, string message, params object[] args)
		{
			var type = target.GetType();
			var key = type.FullName + ":" + message + ":" + args.Length;
			MethodInfo m;
			if (!s_methods.TryGetValue(key, out m))
			{
				// Only a method with exactly args.Length parameters matches; Unity also calls a
				// collision message declared without its parameter.
				for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
					foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == message && mi.GetParameters().Length == args.Length) { m = mi; break; }
				s_methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		/// <summary>Awake (once) and OnEnable for a component whose object is active in the hierarchy.</summary>
		internal static void AwakeAndEnable(Component c)
		{
			if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
			if (!c.m_awake) { c.m_awake = true; Send(c, "Awake"); }
			if (!c.m_enableSent && c.isOn && !c.m_destroyed && c.m_gameObject.activeInHierarchy) { c.m_enableSent = true; Send(c, "OnEnable"); }
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (var c in go.m_components.ToArray()) AwakeAndEnable(c);
			foreach (var t in go.m_transform.m_children.ToArray()) if (t.m_gameObject.m_activeSelf) Activate(t.m_gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (var c in go.m_components.ToArray()) if (c.m_enableSent) { c.m_enableSent = false; Send(c, "OnDisable"); }
			foreach (var t in go.m_transform.m_children.ToArray()) if (t.m_gameObject.m_activeSelf) Deactivate(t.m_gameObject);
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			var go = o as GameObject;
			var c = o as Component;
			if (go != null)
			{
				var p = go.m_transform.m_parent;
				DestroyTree(go);
				if (p != null) p.m_children.Remove(go.m_transform);
			}
			else if (c is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (c != null)
			{
				if (c.m_enableSent) { c.m_enableSent = false; Send(c, "OnDisable"); }
				if (c.m_awake) Send(c, "OnDestroy");
				c.m_gameObject.m_components.Remove(c);
				c.m_destroyed = true;
			}
			else o.m_destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			if (go.m_destroyed) return;
			foreach (var c in go.m_components.ToArray()) if (c.m_enableSent) { c.m_enableSent = false; Send(c, "OnDisable"); }
			foreach (var c in go.m_components.ToArray()) if (c.m_awake) Send(c, "OnDestroy");
			foreach (var t in go.m_transform.m_children.ToArray()) DestroyTree(t.m_gameObject);
			foreach (var c in go.m_components) c.m_destroyed = true;
			go.m_destroyed = true;
			s_objects.Remove(go);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_owner = owner };
			co.m_stack.Push(routine);
			Advance(co);
			if (!co.m_done) s_coroutines.Add(co);
			return co;
		}

		static void RunCoroutines()
		{
			foreach (var co in s_coroutines.ToArray())
			{
				if (!co.m_owner || !co.m_owner.m_gameObject.activeInHierarchy) co.m_done = true;
				else if (!Waiting(co)) Advance(co);
			}
			s_coroutines.RemoveAll(co => co.m_done);
		}

		static bool Waiting(Coroutine co)
		{
			var w = co.m_wait;
			if (co.m_frame == Time.frameCount) return true;
			if (w is WaitForSeconds) return Time.time < co.m_until;
			if (w is CustomYieldInstruction) return ((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
			if (w is Coroutine) return !((Coroutine)w).m_done;
			return false;
		}

		/// <summary>Steps the routine to its next yield; a yielded IEnumerator runs nested until it ends.</summary>
		static void Advance(Coroutine co)
		{
			co.m_frame = Time.frameCount;
			while (co.m_stack.Count > 0)
			{
				var e = co.m_stack.Peek();
				try
				{
					if (!e.MoveNext()) { co.m_stack.Pop(); continue; }
				}
				catch (Exception ex) { Debug.LogException(ex); break; }
				var y = e.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.m_stack.Push((IEnumerator)y); continue; }
				co.m_wait = y;
				if (y is WaitForSeconds) co.m_until = Time.time + ((WaitForSeconds)y).m_seconds;
				return;
			}
			co.m_done = true;
		}

		/// <summary>Instantiate: clones the object tree, remaps references inside it, then places it in the scene (Awake/OnEnable).</summary>
		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original is Component ? ((Component)original).m_gameObject : null);
			// This copy is shallow, so lists and arrays are shared with the original; Unity's
			// Instantiate gives a ScriptableObject its own copies of serialized data.
			if (src == null) { var copy = original.ShallowCopy(); copy.m_name = original.m_name + "(Clone)"; return copy; }
			var map = new Dictionary<Object, Object>();
			var root = CloneTree(src, map);
			foreach (var p in map) if (p.Key is Component) CopyFields(p.Key, p.Value, map);
			root.m_name = src.m_name + "(Clone)";
			if (!placed && src.m_transform.m_parent != null && parent == null) { placed = true; pos = src.m_transform.position; rot = src.m_transform.rotation; }
			if (parent != null) root.m_transform.SetParent(parent, false);
			else
			{
				if (placed) { root.m_transform.localPosition = pos; root.m_transform.localRotation = rot; }
				root.m_scene = SceneManager.s_active.handle;
				ActiveChanged(root, false);
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.m_name, 0) { layer = src.layer, hideFlags = src.hideFlags };
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			foreach (var c in src.m_components)
			{
				if (c is Transform)
				{
					if (c.GetType() != typeof(Transform)) go.AddComponentSilent(c.GetType());
					go.m_transform.CopyLocal((Transform)c);
					map[c] = go.m_transform;
					continue;
				}
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = go;
				go.m_components.Add(n);
				map[c] = n;
			}
			foreach (var t in src.m_transform.m_children)
			{
				var child = CloneTree(t.m_gameObject, map);
				child.m_transform.m_parent = go.m_transform;
				go.m_transform.m_children.Add(child.m_transform);
			}
			return go;
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
		}

		/// <summary>
		/// The fields the serializer keeps: public or [SerializeField] ones of serializable types; for copying (all = true),
		/// every field of engine types too, as the engine keeps all their state.
		/// </summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool all)
		{
			for (var t = type; !IsEngineBase(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if ((all && IsEngineType(t)) || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) yield return f;
				}
		}

		static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

		internal static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Nested and multidimensional arrays pass here, and lists of lists below, though
			// Unity's serializer keeps none of them.
			if (t.IsArray) return Serializable(t.GetElementType());
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return !t.IsAbstract && !t.IsInterface && (t.IsSerializable || IsEngineType(t));
		}

		/// <summary>A new instance by its parameterless constructor, or uninitialized when it has none.</summary>
		internal static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		/// <summary>Copies the serialized fields; a field holding a value the serializer cannot keep (a dictionary, say) keeps dst's own.</summary>
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in SerializedFields(src.GetType(), true))
			{
				var v = f.GetValue(src);
				if (v != null && !(v is Object) && !v.GetType().IsValueType && !Serializable(v.GetType())) continue;
				f.SetValue(dst, CopyValue(v, map, depth));
			}
			if (src is Behaviour) ((Behaviour)dst).m_enabled = ((Behaviour)src).m_enabled;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			var o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || depth > 10) return v;
			var a = v as Array;
			if (a != null)
			{
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (var i in (IList)v) n.Add(CopyValue(i, map, depth + 1));
				return n;
			}
			if (!Serializable(t)) return v;
			var copy = New(t);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}
}
