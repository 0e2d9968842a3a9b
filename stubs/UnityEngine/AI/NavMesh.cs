// Stand-in for the engine's navigation mesh: open walkable ground everywhere, so a point is always on it and a path is the straight line.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

	public enum NavMeshBuildSourceShape { Mesh = 0, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }

	public struct NavMeshHit
	{
		public Vector3 position { get; internal set; }
		public int mask { get; internal set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_corners = new Vector3[0];

		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public struct NavMeshQueryFilter
	{
		public int agentTypeID { get; set; }
		public int areaMask { get; set; }

		/// <summary>A straight path offers no choice between areas, so costs change nothing.</summary>
		public void SetAreaCost(int areaIndex, float cost) { }
	}

	public sealed class NavMeshData : Object { }

	public struct NavMeshDataInstance
	{
		internal int m_id;

		public bool valid { get { return NavMesh.s_instances.Contains(m_id); } }

		public void Remove() { NavMesh.s_instances.Remove(m_id); }
	}

	public struct NavMeshBuildSource
	{
		public Matrix4x4 transform { get; set; }
		public Vector3 size { get; set; }
		public NavMeshBuildSourceShape shape { get; set; }
		public int area { get; set; }
		public Object sourceObject { get; set; }
	}

	public struct NavMeshBuildSettings
	{
		public float agentRadius { get; internal set; }
		public bool overrideTileSize { get; set; }
		public int tileSize { get; set; }
		public bool overrideVoxelSize { get; set; }
		public float voxelSize { get; set; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>The built-in areas and the project's two; every point of the ground is Walkable.</summary>
		static readonly string[] s_areas = { "Walkable", "Not Walkable", "Jump", "LightArea", "LightAreaExtension" };
		const int k_groundMask = 1 << 0;
		internal static HashSet<int> s_instances = new HashSet<int>();
		static int s_nextInstance;

		public static int GetAreaFromName(string areaName) { return System.Array.IndexOf(s_areas, areaName); }

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit();
			if ((areaMask & k_groundMask) == 0) return false;
			hit.position = sourcePosition;
			hit.mask = k_groundMask;
			return true;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
		{
			return SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			bool found = (areaMask & k_groundMask) != 0;
			path.m_corners = found ? new[] { sourcePosition, targetPosition } : new Vector3[0];
			path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
			return found;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
		{
			return CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);
		}

		public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
		{
			var instance = new NavMeshDataInstance { m_id = ++s_nextInstance };
			s_instances.Add(instance.m_id);
			return instance;
		}

		/// <summary>The default humanoid agent.</summary>
		public static NavMeshBuildSettings GetSettingsByID(int agentTypeID)
		{
			return new NavMeshBuildSettings { agentRadius = 0.5f, tileSize = 256, voxelSize = 1f / 6f };
		}
	}

	/// <summary>Baking has nothing to compute on open ground: it is done at once.</summary>
	public static class NavMeshBuilder
	{
		public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
		{
			return true;
		}

		public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
		{
			return new AsyncOperation(true);
		}

		public static void Cancel(NavMeshData data) { }
	}
}
