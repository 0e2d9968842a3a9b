// Stand-in for the engine's renderers, materials, shaders and meshes: values only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_material;

		public bool enabled { get; set; } = true;

		/// <summary>This renderer's own material, made blank when it has none.</summary>
		public Material material
		{
			get { return m_material ? m_material : (m_material = new Material()); }
			set { m_material = value; }
		}
	}

	public sealed class TrailRenderer : Renderer { }

	/// <summary>Property values by property id.</summary>
	public class Material : Object
	{
		Dictionary<int, object> m_values = new Dictionary<int, object>();

		internal Material() { }

		/// <summary>
		/// Unlike the engine, which builds the material on the given shader, this stub ignores the
		/// shader argument.
		/// </summary>
		public Material(Shader shader) { }

		public Material(Material source) { m_values = new Dictionary<int, object>(source.m_values); }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Texture GetTexture(string name)
		{
			object v;
			return m_values.TryGetValue(Shader.PropertyToID(name), out v) ? v as Texture : null;
		}

		public void SetTexture(string name, Texture value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_values[nameID] = value; }
		public void SetFloat(int nameID, float value) { m_values[nameID] = value; }
	}

	/// <summary>Global property values and keywords.</summary>
	public sealed class Shader : Object
	{
		static Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static Dictionary<int, object> s_globals = new Dictionary<int, object>();
		static HashSet<string> s_keywords = new HashSet<string>();

		/// <summary>
		/// Unlike the engine, which gives null for a name it cannot find, this stub gives a new
		/// shader for any name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
			return id;
		}

		public static void SetGlobalFloat(string name, float value) { s_globals[PropertyToID(name)] = value; }
		public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
		public static void SetGlobalColor(int nameID, Color value) { s_globals[nameID] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { SetGlobalVector(PropertyToID(name), value); }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_globals[nameID] = value; }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals[PropertyToID(name)] = value; }
		public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
		/// <summary>
		/// Unlike the engine, which prepares shader variants ahead of use, this stub does nothing
		/// here.
		/// </summary>
		public static void WarmupAllShaders() { }
	}

	/// <summary>Holds no vertices; readable, as built meshes are.</summary>
	public sealed class Mesh : Object
	{
		public bool isReadable { get { return true; } }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
