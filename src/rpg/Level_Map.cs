/*
 * Holds the world map scene's inspector-assigned references, such as the camera, scroll view,
 * collider, darkness overlay, hero marker and map image. It also queries the MapRoad and MapLevel
 * components beneath its _Roads and _Levels holders.
 */
namespace rpg
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections.Generic;
	using pellavel.unity;
	using rpg.game;
	using rpg.gameitem;
	using pellavel;
					
	public class Level_Map : SceneEditorLoader
	{
		public bool ready { get; set; }
		
		/// <summary>
		/// Recomputed on every access and includes active MapLevel components only.
		/// </summary>
		public MapLevel[] levels	{ get { return _Levels.GetComponentsInChildren<MapLevel>(); } }
		public Camera mapCamera		{ get { return _Camera; } }
		public Bounds mapCameraBounds{ get { return _CameraBounds.bounds; } }
		public ScrollRect mapScrollRect		{ get { return _MapScrollRect; } }
		public MeshCollider mapCollider		{ get { return _MapCollider; } }
		public Vector2 mapCoeff				{ get { return _MapCoeff; } }
		public Image darkness				{ get { return _Darkness; } }
		public GameObject hero				{ get { return _Hero; } }
		public Image mapRenderer			{ get { return _Map; } }
		public MapRoadLevels roadLevels		{ get { return _RoadLevels; } }
		
		/// <summary>
		/// Keeps only roads that have both level1 and level2 assigned.
		/// </summary>
		public MapRoad[] GetRoads()
		{
			List<MapRoad> roads = new List<MapRoad>();
			
			MapRoad[] inRoads = _Roads.GetComponentsInChildren<MapRoad>();
			foreach (MapRoad r in inRoads)
			{
				if (r.level1 && r.level2)
					roads.Add(r);
			}
			
			return roads.ToArray();
		}
		
		/// <summary>
		/// Returns the MapLevel of every road point on every valid road, setting each level's road
		/// as a side effect. A level referenced from several points appears once per point, and its
		/// road ends up as the last road visited.
		/// </summary>
		public MapLevel[] GetRoadLevels()
		{
			List<MapLevel> levels = new List<MapLevel>();
			
			MapRoad[] roads = GetRoads();
			foreach (MapRoad r in roads)
			{
				MapRoadPoint[] points = r.GetComponentsInChildren<MapRoadPoint>();
				foreach (MapRoadPoint p in points)
				{
					if (!p.mapLevel)
						continue;
					
					p.mapLevel.road = r;
					levels.Add(p.mapLevel);
				}
			}
			
			return levels.ToArray();
		}
		
		#region Private
		
		[SerializeField] Transform		_Levels;
		[SerializeField] Transform		_Roads;
		[SerializeField] Camera			_Camera;
		[SerializeField] BoxCollider	_CameraBounds;
		[SerializeField] ScrollRect		_MapScrollRect;
		[SerializeField] MeshCollider	_MapCollider;
		[SerializeField] Vector2		_MapCoeff;
		[SerializeField] Image			_Darkness;
		[SerializeField] GameObject		_Hero;
		[SerializeField] Image			_Map;
		[SerializeField] MapRoadLevels	_RoadLevels;
		
		#endregion
	}
}
