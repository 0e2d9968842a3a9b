/*
 * Shared level logic. It creates a root for runtime location objects, instantiates missing
 * location items, binds scene item objects to their game items, spawns a share of the idle spawn
 * points, and owns the navmesh. Navmesh sources are collected into a list and baked either
 * synchronously or by a coroutine that swaps in the result when done. Update starts that coroutine
 * when a rebake was requested through UpdateNavMeshAsync or a level event, and onRebakeNavmesh
 * marks a bake in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using pellavel.unity;
using pellavel.utils;
using pellavel.math;
using rpg;
using rpg.game;
using rpg.location;
using rpg.gameitem;
using rpg.gameobject;
using Spawn = rpg.location.Spawn;


using pellavel;
#pragma warning disable 0414


namespace rpg
{
	[ExecuteInEditMode]
	public abstract class LevelBase : SceneEditorLoader
	{
		/// <summary>
		/// Pairs one build-source entry with the NavMeshSource that produced it, so its transform
		/// can be refreshed before a bake.
		/// </summary>
		private class NMSource
		{
			public NavMeshSource	navMeshSource;
			public NavMeshSource.Data				data;
		}

		/// <summary>
		/// Wraps NavMeshData and its registration: Link adds the data to the global NavMesh only
		/// once, and Destroy unregisters it before destroying the data.
		/// </summary>
		private class Navmesh
		{
			public NavMeshData			navMesh;
			public NavMeshDataInstance	navMeshInstance;

			private Navmesh()
			{
			}

			public static Navmesh Create()
			{
				return new Navmesh { navMesh = new NavMeshData() };
			}

			public void Link()
			{
				if (!navMeshInstance.valid)
				{
					navMeshInstance			= NavMesh.AddNavMeshData(navMesh);
				}
			}

			public void Destroy()
			{
				if (navMeshInstance.valid)
				{
					navMeshInstance.Remove();
				}
				UnityEngine.Object.Destroy(navMesh);
				navMesh						= null;
			}
		}

		[SerializeField]
		private AnimationCurve				_Spawns;

		[SerializeField]
		private bool						_OverrideSpawns;


		private List<NMSource>				m_navMeshSources			= new List<NMSource>();
		private Transform					m_locationRuntimeObjects;
		private Navmesh						m_navMesh;
		private Navmesh						m_buildingNavMesh;
		private bool						m_updateNavmeshSourceTransforms;
		private bool						m_rebakeNavmesh;


		protected LevelBase() {}

		public abstract bool ready { get; } 

		public virtual Transform startPoint { get; protected set; }

		public Transform runtimeObjectsRoot { get { return m_locationRuntimeObjects; } }

		public abstract Bounds mapRenderBounds { get; }

		/// <summary>
		/// The render bounds flattened to y 0 with a half-height of 100, so the bake volume spans y
		/// from -100 to 100 whatever the map's height.
		/// </summary>
		public Bounds levelBounds
		{
			get
			{
				Bounds b					= mapRenderBounds;
				Vector3 center				= b.center;
				center.y					= 0;
				b.center					= center;
				Vector3 extents				= b.extents;
				extents.y					= 100;
				b.extents					= extents;
				return b;
			}
		}

		public abstract bool dungeon { get; } 

		public virtual void Init()
		{
			{
				var go						= new GameObject("@LocationRuntimeObjects");
				m_locationRuntimeObjects	= go.transform;
			}

			// Registers for updateNavMeshForObject events, which Update drains each frame.
			ClientEvents.Subscribe("level", "updateNavMeshForObject");
		}

		protected virtual void Update()
		{
			// Any GameObject payload marks source transforms stale and requests a rebake; several
			// events in one frame still cause one bake.
			ClientEvents.PopEvents("level", "updateNavMeshForObject", (eventData) =>
			{
				var obj						= eventData as GameObject;
				if (!obj) return;

				m_updateNavmeshSourceTransforms	= true;
				m_rebakeNavmesh				= true;
			});

			// A request that arrives during a bake stays pending and starts once the running bake
			// ends.
			if (m_rebakeNavmesh && !onRebakeNavmesh)
			{
				DoUpdateNavMeshAsync();
				m_rebakeNavmesh				= false;
			}
		}

		protected virtual void OnDestroy()
		{
			if (m_buildingNavMesh != null)
			{
				NavMeshBuilder.Cancel(m_buildingNavMesh.navMesh);
				m_buildingNavMesh.Destroy();
				m_buildingNavMesh			= null;
			}
			if (m_navMesh != null)
			{
				m_navMesh.Destroy();
				m_navMesh					= null;
			}
		}

		protected void InstantiateLocationGameItems()
		{
			// Collects the loids of item objects already in the scene, destroying DropObject
			// instances instead of keeping them.
			var currGIs						=  new HashSet<string>();
			var allGIO						= UnityTools.GetAllObjects<rpg.gameobject.GameItemObject>();
			foreach (var gio in allGIO)
			{
				if (gio is DropObject)
				{
					ObjectHelper.Destroy(gio);
				}
				else
				{
					currGIs.Add(gio.loid);
				}
			}

			var currWeapon					= App.game.currentHero.weapon;
			var currHat						= App.game.currentHero.hat;
			var objs						= App.game.GetCurrentLocation().GetAllLocationObjects();
			foreach (var obj in objs)
			{
				// Location objects already present in the scene, and the current hero's weapon and
				// hat, are not instantiated again.
				if (currGIs.Contains(obj.loid)) continue;

				var gi						= obj.gameItem;
				if (gi == currWeapon || gi == currHat) continue;

				var go						= gi.InstantiateGIObject(obj.loid, false);
				if (!go) 
				{
					LOG.ErrorF("unable instatiate game object. loid={0} gitype={1} btype={2}", obj.loid, gi.type, obj.behaviorType);
					continue;
				}

				var tr						= obj.transform;
				go.transform.position		= tr.position.asVector;
				go.transform.rotation		= tr.rotation.asQuaternion;
				go.transform.SetParent(m_locationRuntimeObjects, true);
			}
		}

		/// <summary>
		/// Binds each scene item object without a game item to the location's item of the same
		/// loid, and destroys objects whose loid the location does not return an item for.
		/// </summary>
		protected void InitializeLocationGameItemObjects()
		{
			var loc							= App.game.location;
			var allGIO						= UnityTools.GetAllObjects<rpg.gameobject.GameItemObject>();
			
			foreach (var gio in allGIO)
			{
				if (gio.gameItem) continue;
				var gi						= loc.GetGameItem<GameItem>(gio.loid);
				if (!gi) 
				{
					ObjectHelper.Destroy(gio);
					continue;
				}
				gio.InitGameItemObject(gi, gio.loid);
			}
		}

		public void Spawn()
		{
			var spawns						= new List<Spawn>(64);
			var all							= 0;
			var active						= 0;
			// Among active location objects with a Spawn behaviour, those whose s flag is set
			// count as active and the rest become candidates; all counts both.
			foreach (var lobj in App.game.GetCurrentLocation().GetAllLocationObjects())
			{
				if (!lobj.active || lobj.behaviorType != BehaviorType.Spawn) continue;
				
				var sp						= (lobj.behavior as Spawn);
				
				++all;
				if (sp.s)
				{
					++active;
					continue;
				}
				spawns.Add(sp);
			}

			var avgHeroLvl					= (float)App.game.heroes.Average((h) => h.level);
			float v;
			if (_OverrideSpawns)
			{
				v							= Mathf.Clamp01(_Spawns.Evaluate(avgHeroLvl));
			}
			else
			{
				v							= Mathf.Clamp01(GlobalParams.game.defaultSpawnCurve.Evaluate(avgHeroLvl));
			}

			// The target is the curve value at the average hero level, times the multiplier for
			// the hero count, minus the active fraction, times all, rounded up. For example, with
			// 4 spawns, 1 active, curve 0.5 and multiplier 1.5, this gives 0.75 - 0.25 = 0.5, and
			// 0.5 * 4 = 2 spawns.
			v							   *= GlobalParams.game.spawnMultiplier[App.game.heroCount - 1];
			v							   -= (float)active / (float)all;
			var toSpawn						= Mathf.CeilToInt(v * all);
			if (toSpawn <= 0) return;

			// Picks distinct random candidates and removes each pick, so if there are fewer
			// candidates than toSpawn, all of them spawn.
			for (int i = 0; i < toSpawn && spawns.Count > 0; ++i)
			{
				var si						= pellavel.math.Random.Default.Next(0, spawns.Count);
				var s						= spawns[si];
				spawns.RemoveAt(si);
				s.DoSpawn();
			}
		}		

		#region nav mesh
		protected bool		navmeshReady		{ get { return m_navMesh != null; } }

		protected bool		onRebakeNavmesh		{ get { return m_buildingNavMesh != null; } }

		public void UpdateNavMeshSorceTransforms()
		{
			foreach (var source in m_navMeshSources)
			{
				source.navMeshSource.UpdateTransform(source.data);
			}
		}

		public void UpdateNavMesh()												
		{ 
			BakeNavMesh(); 
		}
		/// <summary>
		/// Only sets the request flag; the base Update starts the coroutine on its next run.
		/// </summary>
		public void UpdateNavMeshAsync()										
		{ 
			m_rebakeNavmesh					= true;
		}

		/// <summary>
		/// Rebuilt from scratch each time. It stays empty when the current location's scene is not
		/// loaded, and one source may add several build entries.
		/// </summary>
		protected void CollectNavMeshSources()
		{
			m_navMeshSources.Clear();

			var scene						= SceneManager.GetSceneByName(App.game.currentLocationID);
			if (!scene.IsValid() || !scene.isLoaded) return;

			var buffer						= new List<NavMeshSource.Data>();
			buffer.Capacity					= 4;
			
			var navMeshSources				= UnityTools.GetAllObjects<NavMeshSource>();
			foreach (var src in navMeshSources)
			{
				buffer.Clear();
				if (!src.CreateNavMeshBuildSource(buffer)) continue;

				for (int i = 0; i < buffer.Count; ++i)
				{
					var s					= new NMSource();
					s.navMeshSource			= src;
					s.data					= buffer[i];
					m_navMeshSources.Add(s);
				}
			}
		}

		protected void BakeNavMesh()
		{
			var sources						= PrepareForNavMeshBaking();
			var buildSettings				= GetBuildSettings();
			if (m_navMesh == null)
			{
				m_navMesh					= Navmesh.Create();
			}
			NavMeshBuilder.UpdateNavMeshData(m_navMesh.navMesh, buildSettings, sources, levelBounds);
			m_navMesh.Link();
		}

		private void DoUpdateNavMeshAsync(Action onUpdated = null)
		{
			StartCoroutine(BakeNavMeshAsynk(onUpdated));
		}

		/// <summary>
		/// Returns at once if a build is running. Otherwise it rebuilds into the existing navmesh,
		/// or a new one, and only after completion makes it current and linked; clearing
		/// m_buildingNavMesh then turns onRebakeNavmesh false.
		/// </summary>
		private IEnumerator BakeNavMeshAsynk(Action onBacked)
		{
			if (m_buildingNavMesh != null) yield break;

			var sources						= PrepareForNavMeshBaking();
			var buildSettings				= GetBuildSettings();
			Bounds bounds					= levelBounds;
			m_buildingNavMesh				= m_navMesh != null ? m_navMesh : Navmesh.Create();
			yield return NavMeshBuilder.UpdateNavMeshDataAsync(m_buildingNavMesh.navMesh, buildSettings, sources, bounds);

			m_navMesh						= m_buildingNavMesh;
			m_navMesh.Link();

			m_buildingNavMesh				= null;
			if (onBacked != null) onBacked();
		}

		protected List<NavMeshBuildSource> PrepareForNavMeshBaking()
		{
			// Stale transforms are refreshed once, just before the first bake after a level event.
			if (m_updateNavmeshSourceTransforms)
			{
				UpdateNavMeshSorceTransforms();
				m_updateNavmeshSourceTransforms = false;
			}

			var result						= new List<NavMeshBuildSource>();
			GetNavMeshBuildSources(result);
		
			return result;
		}

		private void GetNavMeshBuildSources(List<NavMeshBuildSource> sources)
		{
			sources.Capacity				= m_navMeshSources.Count;
			foreach (var source in m_navMeshSources)
			{
				// Sources whose component was destroyed, or whose object is inactive in the
				// hierarchy, are left out of this bake but kept for later ones.
				if (!source.navMeshSource || !source.navMeshSource.gameObject.activeInHierarchy) continue;
				sources.Add(source.data.buildSource);
			}
		}

		private NavMeshBuildSettings GetBuildSettings()
		{
			// Uses the settings of agent type 0, with the tile size from global params and the
			// voxel size as a multiple of the agent radius; for example, radius 0.5 and factor
			// 0.25 give a voxel size of 0.125.
			NavMeshBuildSettings buildSettings	= NavMesh.GetSettingsByID(0);
			buildSettings.overrideTileSize	= true;
			buildSettings.tileSize			= GlobalParams.game.navMeshTileSize;
			buildSettings.overrideVoxelSize	= true;
			buildSettings.voxelSize			= GlobalParams.game.navMeshVoxelSize * buildSettings.agentRadius;

			return buildSettings;
		}
		#endregion
	}
}
