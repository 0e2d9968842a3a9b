// Stand-in for the engine's scene management: one active scene at a time, whose roots are the components the host names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int handle;

		internal Scene(int handle) { this.handle = handle; }

		public string name { get { string n; return SceneManager.s_loaded.TryGetValue(handle, out n) ? n : null; } }

		public bool isLoaded { get { return IsValid(); } }

		public bool IsValid() { return SceneManager.s_loaded.ContainsKey(handle); }

		public GameObject[] GetRootGameObjects()
		{
			var h = handle;
			return Engine.s_objects.Where(go => go.m_transform.m_parent == null && go.m_scene == h).ToArray();
		}

		/// <summary>Clears the list, then adds this scene's roots.</summary>
		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			rootGameObjects.AddRange(GetRootGameObjects());
		}
	}

	public class SceneManager
	{
		internal const int c_dontDestroy = 1;
		static int s_nextHandle = 2;
		static string s_pending;
		internal static Dictionary<int, string> s_loaded = new Dictionary<int, string> { { 2, "" } };
		internal static Scene s_active = new Scene(2);

		/// <summary>The build list is the one the host names (Engine.buildScenes).</summary>
		public static int sceneCountInBuildSettings { get { return Engine.buildScenes == null ? 0 : Engine.buildScenes.Length; } }

		public static int sceneCount { get { return s_loaded.Count; } }

		public static Scene GetActiveScene() { return s_active; }

		public static Scene GetSceneAt(int index) { return new Scene(s_loaded.Keys.ElementAt(index)); }

		public static Scene GetSceneByName(string name) { return new Scene(s_loaded.FirstOrDefault(p => p.Value == name).Key); }

		/// <summary>Takes effect at the end of the frame: the old scene's objects (not DontDestroyOnLoad) go, the named roots come.</summary>
		public static void LoadScene(string sceneName) { s_pending = sceneName; }

		internal static void LoadPending()
		{
			if (s_pending == null) return;
			// Any name is loaded here and the old scene is cleared, even if the name is not in
			// Engine.buildScenes. Unity logs an error for a scene that is not in the build and
			// keeps the current scene.
			var name = s_pending;
			s_pending = null;
			foreach (var go in Engine.s_objects.ToArray())
				if (go && go.m_transform.m_parent == null && go.m_scene > c_dontDestroy) Engine.DestroyNow(go);
			s_loaded.Clear();
			s_active = new Scene(++s_nextHandle);
			s_loaded[s_active.handle] = name;
			var roots = new List<GameObject>();
			foreach (var type in (Engine.sceneRoots == null ? null : Engine.sceneRoots(name)) ?? new Type[0])
			{
				var go = new GameObject(type.Name, 0);
				go.AddComponentSilent(type);
				Resources.FillObject(go, null);
				roots.Add(go);
			}
			foreach (var go in roots) go.m_scene = s_active.handle;
			foreach (var go in roots) Engine.ActiveChanged(go, false);
		}

		internal static void Reset()
		{
			s_pending = null;
			s_loaded.Clear();
			s_nextHandle = 2;
			s_active = new Scene(2);
			s_loaded[2] = "";
		}
	}

	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < SceneManager.sceneCountInBuildSettings ? Engine.buildScenes[buildIndex] : "";
		}
	}
}
