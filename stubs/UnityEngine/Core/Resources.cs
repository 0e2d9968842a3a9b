// Stand-in for the engine's Resources: files under Engine.resourcesPath as text and JSON assets, blank placeholders for the rest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public sealed class Resources
	{
		const int c_fillDepth = 3;
		internal static Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static JsonSerializer s_json = JsonSerializer.Create(new JsonSerializerSettings {
			ContractResolver = new FieldResolver(), Converters = { new PathConverter() }, TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new TypeBinder(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor, ObjectCreationHandling = ObjectCreationHandling.Replace });

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>Every asset in the folder (and below), in file-name order.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var dir = Engine.resourcesPath == null ? null : Path.Combine(Engine.resourcesPath, path);
			if (dir == null || !Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Path.Combine(path, Path.GetDirectoryName(Path.GetRelativePath(dir, f)), Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'))
				.Distinct().Select(Load<T>).Where(o => o != null).ToArray();
		}

		public static void UnloadAsset(Object asset)
		{
			foreach (var k in s_cache.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) s_cache.Remove(k);
		}

		/// <summary>
		/// TextAsset (or untyped): the file named path plus one extension, else null. GameObject or component: the prefab,
		/// from path.json (a list of its components, or the asked component's fields) or blank, holding the asked component.
		/// Other types: path.json (ScriptableObject) or blank.
		/// </summary>
		internal static Object Load(string path, Type type)
		{
			bool text = type == typeof(TextAsset) || type == typeof(Object);
			bool prefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			var key = path + "|" + (text ? "text" : prefab ? "prefab" : type.FullName);
			var file = Find(path);
			Object asset;
			if (!s_cache.TryGetValue(key, out asset) || !asset)
			{
				var name = Path.GetFileName(path);
				if (text)
				{
					if (file == null) return null;
					asset = new TextAsset { m_name = name, m_text = File.ReadAllText(file) };
				}
				else if (prefab) asset = IsList(file) ? Build(JArray.Parse(File.ReadAllText(file)), name, null) : new GameObject(name, 0);
				else
				{
					asset = Placeholder(type, name);
					if (asset != null && file != null && file.EndsWith(".json") && (asset is ScriptableObject || asset is RuntimeAnimatorController)) Populate(asset, file);
				}
				if (asset == null) return null;
				s_cache[key] = asset;
			}
			var go = asset as GameObject;
			if (go == null || type == typeof(GameObject)) return asset;
			var c = go.GetComponent(type);
			if (c == null && Concrete(type) != null)
			{
				c = go.AddComponentSilent(Concrete(type));
				bool json = file != null && file.EndsWith(".json") && !IsList(file);
				if (json) Populate(c, file);
				FillObject(go, json ? c : null);
			}
			return c;
		}

		static string Find(string path)
		{
			if (Engine.resourcesPath == null) return null;
			var full = Path.Combine(Engine.resourcesPath, path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		}

		static bool IsList(string file) { return file != null && file.EndsWith(".json") && File.ReadAllText(file).TrimStart().StartsWith("["); }

		[ThreadStatic] static Transform s_parent;

		/// <summary>
		/// A prefab written as a list of its components, each {"$type": type full name, fields...}; a component or
		/// GameObject field written as such a list is a child object. Fields left out get blanks. "$layer" names the object's layer.
		/// </summary>
		static GameObject Build(JArray list, string name, Transform parent)
		{
			var go = new GameObject(name, 0);
			foreach (var j in list) if (j["$layer"] != null) go.layer = LayerMask.NameToLayer((string)j["$layer"]);
			if (parent != null) go.m_transform.SetParent(parent, false);
			if (parent is RectTransform) go.AddComponentSilent(typeof(RectTransform));
			var comps = list.Select(j => typeof(Resources).Assembly.GetType((string)j["$type"], true)).Select(t => go.GetComponent(t) ?? go.AddComponentSilent(t)).ToList();
			var outer = s_parent;
			s_parent = go.m_transform;
			try
			{
				for (int i = 0; i < comps.Count; i++) using (var r = list[i].CreateReader()) s_json.Populate(r, comps[i]);
				for (int i = 0; i < comps.Count; i++) Fill(comps[i], new HashSet<string>(((JObject)list[i]).Properties().Select(p => p.Name)), 1, new List<Component>(), null);
			}
			finally { s_parent = outer; }
			return go;
		}

		/// <summary>Reads the JSON's fields into target (object references as resource paths); fields it leaves out get blanks.</summary>
		static void Populate(Object target, string file)
		{
			var jo = JObject.Parse(File.ReadAllText(file));
			using (var r = jo.CreateReader()) s_json.Populate(r, target);
			var written = new HashSet<string>(jo.Properties().Select(p => p.Name));
			Fill(target, written, target is Component ? 1 : 0, new List<Component>(), null);
		}

		internal static Type Concrete(Type t)
		{
			if (!t.IsAbstract && !t.IsInterface) return t;
			return t.Assembly.GetTypes().FirstOrDefault(s => !s.IsAbstract && t.IsAssignableFrom(s) && typeof(Object).IsAssignableFrom(s));
		}

		/// <summary>A blank instance of an Object type that has no file (art and the like).</summary>
		internal static Object Placeholder(Type t, string name)
		{
			t = Concrete(t);
			if (t == null) return null;
			var o = (Object)Engine.New(t);
			o.m_name = name;
			o.GetInstanceID();
			return o;
		}

		/// <summary>Blanks for the null serialized fields of every component on a placeholder prefab or scene root (before Awake).</summary>
		internal static void FillObject(GameObject go, Component skip)
		{
			foreach (var c in go.m_components.ToArray()) if (c != skip) Fill(c, null, 1, new List<Component>(), null);
		}

		static void Fill(object target, ICollection<string> written, int depth, List<Component> path, GameObject host)
		{
			var comp = target as Component;
			if (comp != null) { path.Add(comp); host = comp.m_gameObject; }
			foreach (var f in Engine.SerializedFields(target.GetType(), false))
			{
				var v = f.GetValue(target);
				if (v == null && (written == null || !written.Contains(f.Name)))
				{
					v = Blank(f.FieldType, f.Name, target, depth, path, host);
					if (v != null) f.SetValue(target, v);
				}
				// plain serializable values written in the JSON (or set by the class) get blanks in their own null fields
				else if (v != null && !(v is Object) && !(v is string) && depth <= c_fillDepth)
					foreach (var e in v as IEnumerable ?? new[] { v })
						if (e != null && !(e is Object) && !(e is string) && !e.GetType().IsValueType && Engine.Serializable(e.GetType())) Fill(e, null, depth + 1, path, host);
			}
			if (comp != null) path.Remove(comp);
		}

		static object Blank(Type t, string name, object owner, int depth, List<Component> path, GameObject host)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				// a sibling on the same object or a component of an object further up, as prefabs are wired; never the field's own owner
				if (host != null && t != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(t))
					for (var up = host.m_transform; up != null; up = up.parent)
						foreach (var sib in up.gameObject.m_components) if (sib != owner && t.IsInstanceOfType(sib)) return sib;
				foreach (var p in path) if (p != owner && t.IsInstanceOfType(p)) return p;
				if (depth > c_fillDepth || Concrete(t) == null) return null;
				var go = new GameObject(name, 0);
				if (host != null) go.m_transform.SetParent(host.m_transform, false);
				// under a UI object (a RectTransform) every child is a UI object too
				if (host != null && host.m_transform is RectTransform) go.AddComponentSilent(typeof(RectTransform));
				if (t == typeof(GameObject)) return go;
				var c = go.GetComponent(t) ?? go.AddComponentSilent(typeof(Transform).IsAssignableFrom(t) ? t : Concrete(t));
				foreach (var sib in go.m_components.ToArray()) Fill(sib, null, depth + 1, path, go);
				return c;
			}
			if (typeof(Object).IsAssignableFrom(t)) return Placeholder(t, name);
			if (t.IsValueType || !Engine.Serializable(t) || depth > c_fillDepth) return null;
			var o = Engine.New(t);
			Fill(o, null, depth + 1, path, host);
			return o;
		}

		/// <summary>Fields only (private included), never the engine's own bookkeeping.</summary>
		class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var res = new List<MemberInfo>();
				for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					res.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				return res;
			}

			// an engine object (a Transform lists its children) is always read as its fields
			protected override JsonContract CreateContract(Type t) { return typeof(Object).IsAssignableFrom(t) ? CreateObjectContract(t) : base.CreateContract(t); }

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
			{
				var p = base.CreateProperty(member, ms);
				p.Readable = p.Writable = true;
				if (member.Name.EndsWith(">k__BackingField")) p.PropertyName = member.Name.Substring(1, member.Name.IndexOf('>') - 1);
				return p;
			}
		}

		/// <summary>A value of an abstract type (a tree's task, a shared variable) names its type, first: {"$type": full name, fields...}.</summary>
		class TypeBinder : DefaultSerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName) { return typeof(Resources).Assembly.GetType(typeName, true); }
		}

		/// <summary>A reference to another asset is written as its resource path.</summary>
		class PathConverter : JsonConverter
		{
			public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }

			public override bool CanWrite { get { return false; } }

			public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
			{
				var path = reader.Path;
				var token = JToken.Load(reader);
				if (token.Type == JTokenType.Array && s_parent != null)
				{
					var child = Build((JArray)token, path.Substring(path.LastIndexOf('.') + 1), s_parent);
					return t == typeof(GameObject) ? (object)child : child.GetComponent(t);
				}
				return token.Type == JTokenType.String ? Load((string)token, t) : null;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
		}
	}
}
