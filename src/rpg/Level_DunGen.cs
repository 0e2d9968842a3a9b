/*
 * Drives a procedurally generated dungeon level through a state machine that advances one step per
 * Update. It builds the layout from a seed kept in per-level game variables, then registers the
 * generated item placements with the current location. After that it restores the items under
 * their original parents and bakes the navmesh. Once playing, it tracks which tile the hero is in
 * to record visited tiles and drive the wall-fade shader. UpdateGameVariableParams must store the
 * params before GenerateDungeon reads them. m_parents links the object-handling steps by mapping
 * each loid to the transform it belongs under.
 */
namespace rpg
{
	using DunGen;
	using DunGen.Graph;
	using rpg.game;
	using rpg.gameobject;
	using rpg.gameitem;
	using rpg.location;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Runtime.Serialization;
	using pellavel;
	using pellavel.unity;
	using pellavel.utils;
	using UnityEngine;
	using Random = pellavel.math.Random;
	using Tile = DunGen.Tile;
					
	public class Level_DunGen : LevelBase
	{
		/// <summary>
		/// True only after the state machine has passed generation, object creation and the navmesh
		/// bake.
		/// </summary>
		public override bool ready { get { return m_state == State.Game; } }
		public override Bounds mapRenderBounds { get { return m_dungeon.Bounds; } }
		public override bool dungeon { get { return true; } }
		
		public bool isObjectsGenerated { get; private set; }
		public ReadOnlyCollection<Tile> allTiles { get { return m_dungeon.AllTiles; } }
		
		//----------------------------------
		//		public interface
		//----------------------------------
		
		public static string GenerateTileID()
		{
			// Prefix increment, so the first ID after Init is "1", then "2", and so on; the
			// counter is static, so it is shared by every instance.
			return ((++m_lastTileID).ToString());
		}
		
		public static void UpdateGameVariableParams()
		{
			rpg.game.Game game = App.game;
			string level = game.currentLocationID;
			// Non-random levels keep no generator params.
			if (!Game.IsRandomLevel(level)) return;
			
			Variables levelStorage = game.gameVariables.GetLevelVariables(level);
			
			DunGenParams p = levelStorage.GetVariable<DunGenParams>(PARAMS_VARIABLE_NAME, null);
			// Reusing the stored seed makes a reload rebuild the same layout; a forced regenerate
			// gets a new seed and an empty visited set.
			if (p == null || game.regenerateCurrentLocation)
			{
				p = new DunGenParams();
				p.seed = Random.Default.nextInt;
			}
			
			levelStorage.SetVariable(PARAMS_VARIABLE_NAME, p);
		}
		
		/// <summary>
		/// Removing the params makes the next UpdateGameVariableParams for that location pick a
		/// fresh seed.
		/// </summary>
		public static void DeleteGameVariableParams(string locationID)
		{
			if (Game.IsRandomLevel(locationID))
				App.game.gameVariables.GetLevelVariables(locationID).DeleteVariable(PARAMS_VARIABLE_NAME);
		}
		
		public bool IsTileVisited(DungeonTile tile)
		{
			return m_params.visitedTiles.Contains(tile.id);
		}

		public bool IsTileVisited(Tile tile)
		{
			// Unity's overloaded bool check also treats a destroyed tile as absent.
			if (!tile) return false;
			
			DungeonTile dt = tile.GetComponent<DungeonTile>();
			return dt && m_params.visitedTiles.Contains(dt.id);
		}
		
		//----------------------------------
		//			override
		//----------------------------------
		
		public override void Init()
		{
			base.Init();
		
			// Restarts GenerateTileID numbering from "1" for this level.
			m_lastTileID = 0;
			Shaders.SetShaderParams(true);
		}

		//----------------------------------
		//			private
		//----------------------------------
		
		protected override void Update ()
		{
			base.Update();

			switch (m_state)
			{
			case State.Initial:
				m_state = State.Generate;
				break;
			case State.Generate:
				// generate
				GenerateDungeon();
				DestroyNonActiveGlobalPropObjects();

				// With a save present, generated placements are destroyed but their parents are
				// recorded, so saved objects can later be put back in the same spots.
				if (App.game.hasCurrentLocationSave)
					DestroyLocationObjects();
				
				m_state = State.WaitForGeneration;
				break;
			case State.WaitForGeneration:
				// create objects
				CreateLocationObjects();
				isObjectsGenerated = true;
				m_state = State.BuildNavmesh;
				break;
			case State.BuildNavmesh:
				// build navmesh
				InstantiateLocationGameItems();
				// Must follow instantiation so the items exist to be reparented; m_parents is then
				// released.
				SetParents();
				m_parents = null;
				CollectNavMeshSources();
				UpdateNavMeshAsync();
				m_state = State.WaitForNavMesh;
				break;
			case State.WaitForNavMesh:
				// Stays in this state across frames while the asynchronous bake is still running.
				if (onRebakeNavmesh) break;
				InitializeLocationGameItemObjects();
				m_state = State.Game;
				break;
			case State.Game:
				UpdateGame();
				break;
			}
		}

		void UpdateGame()
		{
			// The hero is looked up every frame until found, and again if it gets destroyed.
			if (!m_hero)
				m_hero = GameItemObject.GetByLOID(App.game.currentHeroID);
			
			if (m_hero)
			{
				Vector3 heroPos = m_hero.transform.position;
				UpdateCurrentTile(heroPos);
			}
		}
		
		/// <summary>
		/// Fast path: stay on the current tile while its bounds still contain the hero. Otherwise
		/// the first tile containing the hero becomes current, the old one becomes previous, the
		/// fade timer restarts and the tile is marked visited. If no tile contains the hero,
		/// nothing changes.
		/// </summary>
		void UpdateCurrentTile(Vector3 heroPos)
		{
			// Counts time since the last tile change; it is reset only when a new tile is entered.
			m_wallParamsTime += GameTime.gameDeltaTime;
			if (m_currentTile)
			{
				if (m_currentTile.Placement.Bounds.Contains(heroPos))
				{
					SetDungeonWallsShaderParams();
					return;
				}
			}
			
			foreach (Tile t in m_dungeon.AllTiles)
			{
				if (!t.Placement.Bounds.Contains(heroPos)) continue;
				
				m_prevTile = m_currentTile;
				m_currentTile = t;
				m_wallParamsTime = 0;
				
				DungeonTile dt = t.GetComponent<DungeonTile>();
				if (dt && !m_params.visitedTiles.Contains(dt.id))
					m_params.visitedTiles.Add(dt.id);

				break;
			}
			
			// On the first tile found, previous equals current, so the shader has both tiles.
			if (!m_prevTile)
				m_prevTile = m_currentTile;
			
			SetDungeonWallsShaderParams();
		}
		
		/// <summary>
		/// Fades walls in two halves of equal length. Example with duration 0.5 and max alpha 0.3:
		/// at 0 s, alpha is 0.3 at the previous tile's min z; at 0.25 s, it is 0.65; at 0.5 s, it
		/// switches to the current tile's z with alpha 1; at 1 s, it is back to 0.3. Mathf.Lerp
		/// clamps, so alpha then stays at 0.3.
		/// </summary>
		void SetDungeonWallsShaderParams()
		{
			if (!m_currentTile || !m_prevTile) return;

			GlobalParams.Game param = GlobalParams.game;
			
			float alpha, z;
			float halfTime = param.dungeonWallAlphaSwitchDuration;
			if (m_wallParamsTime < halfTime)
			{
				alpha = Mathf.Lerp(param.dungeonWallMaxAlpha, 1f, m_wallParamsTime / halfTime);
				z = m_prevTile.Placement.Bounds.min.z;
			}
			else
			{
				alpha = Mathf.Lerp(1f, param.dungeonWallMaxAlpha, (m_wallParamsTime - halfTime) / halfTime);
				z = m_currentTile.Placement.Bounds.min.z;
			}
			
			// Packs the inverse fade distance, the alpha and the shifted z threshold; w is 0.
			Vector4 wallParams = new Vector4(
				1f / param.dungeonWallMaxAlphaDist,
				alpha,
				z + param.dungeonWallAlphaZShift,
				0f
			);
			
			Shader.SetGlobalVector("_DungeonWallParams", wallParams);
		}
		
		void GenerateDungeon()
		{
			// Reads the params stored by UpdateGameVariableParams.
			m_params = App.game.gameVariables.GetLevelVariables(App.game.currentLocationID).GetVariable<DunGenParams>(PARAMS_VARIABLE_NAME, null);
			try
			{
				DungeonGenerator gen = new DungeonGenerator();
				gen.DungeonFlow = _DungeonFlow;
				gen.Seed = m_params.seed;
				// With randomization off, the stored seed is used, so the same seed gives the same
				// layout.
				gen.ShouldRandomizeSeed = false;
				gen.Generate();
				m_dungeon = gen.CurrentDungeon;

				// The first main-path tile supplies the hero start point.
				DungeonTile dt = m_dungeon.MainPathTiles[0].GetComponent<DungeonTile>();
				startPoint = dt.startPoint;
			}
			catch (Exception e) {
				// Errors are logged rather than rethrown; Update still moves to the next state.
				LOG.Exception("DunGen generation", e);
			}
		}
		
		void DestroyNonActiveGlobalPropObjects()
		{
			// The true argument includes inactive children.
			GlobalProp[] gps = m_dungeon.transform.GetComponentsInChildren<GlobalProp>(true);
			foreach (GlobalProp p in gps)
			{
				if (!p.gameObject.activeSelf)
					ObjectHelper.Destroy(p, 0);
			}
		}

		void DestroyLocationObjects()
		{
			GameItemObject[] objects = m_dungeon.transform.GetComponentsInChildren<GameItemObject>(true);
			foreach (GameItemObject o in objects)
			{
				string loid = null;
				if (GetLoid(o, ref loid))
					m_parents[loid] = o.transform.parent;
				ObjectHelper.Destroy(o, 0);
			}
		}
		
		void CreateLocationObjects()
		{
			GameItemObject[] objects = m_dungeon.transform.GetComponentsInChildren<GameItemObject>(true);
			foreach (GameItemObject o in objects)
				CreateLocationObject(o);
		}
		
		/// <summary>
		/// The loid comes from the DungeonGameItemUID on the object's parent, and the parent's
		/// override component, if any, runs first. Returns false when there is no parent or no UID.
		/// </summary>
		bool GetLoid(GameItemObject gio, ref string loid)
		{
			if (!gio) return false;
			
			Transform parent = gio.transform.parent;
			if (!parent) return false;
			
			DungeonGameItemUID uid = GetDGIUID(gio.transform);
			if (!uid)
			{
				LOG.ErrorF("Level_DunGen: object {0} has no DungeonGameItemUID. location {1}", gio.itemID, App.game.currentLocationID);
				return false;
			}

			DungeonGameItemUIDOverride uido = parent.GetComponent<DungeonGameItemUIDOverride>();
			if (uido)
				uido.Override();

			loid = uid.id;
			return true;
		}
		
		bool CreateLocationObject(GameItemObject gio)
		{
			string loid = null;
			if (!GetLoid(gio, ref loid)) return false;
			
			Location location = App.game.GetCurrentLocation();
			// A placement whose loid the location has deleted is destroyed instead of being
			// recreated.
			if (location.IsDeleted(loid))
			{
				// NOTE: object deleted but generated random again
				//		delete unused gio and return
				ObjectHelper.Destroy(gio, 0);
				return false;
			}
			
			// Assigns the loid if it is empty; a differing loid that is already set is logged and
			// the object is skipped.
			if (string.IsNullOrEmpty(gio.loid))
				gio.SetLOID(loid);
			else if (gio.loid != loid)
			{
				LOG.ErrorF("Level_DunGen: object {0} already has loid {1}. new loid {2}. location {3}", gio.itemID, gio.loid, loid, App.game.currentLocationID);
				return false;
			}
			
			Transform parent = gio.transform.parent;
			// An object the location already holds, such as one from a save, only needs its parent
			// recorded; no new game item is made.
			if (location.Exist(loid))
			{
				m_parents[loid] = parent;
				return false;
			}
			
			if (gio.gameItem)
			{
				LOG.ErrorF("Level_DunGen: object {0} already has game item. location {1}", gio.itemID, App.game.currentLocationID);
				return false;
			}
			
			GameItem gi = GameItemManager.CreateGameItem(gio.itemID);
			if (!gi)
			{
				LOG.ErrorF("Level_DunGen: unable to create game item {0}. location {1}", gio.itemID, App.game.currentLocationID);
				return false;
			}
			
			// Instance params are taken from the parent first, then from the object itself; the
			// result is null if neither adds any.
			LocationObjectParams param = new LocationObjectParams();
			GameItemLocationParams.ApplyGameInstanceParams(parent.gameObject, param);
			if (param.paramCount == 0)
			{
				GameItemLocationParams.ApplyGameInstanceParams(gio.gameObject, param);
				if (param.paramCount == 0)
					param = null;
			}
			
			location.AddRuntimeObject(gi, new Transformation(gio.transform), param, loid);
			
			// Placements that are inactive in the hierarchy are stored as inactive objects.
			if (!gio.gameObject.activeInHierarchy)
				location.SetObjectState_Active(loid, false);
			
			m_parents[loid] = parent;
			return true;
		}
		
		void SetParents()
		{
			// Every GameItemObject in the scene whose loid has a recorded parent is moved under
			// it. Of those without one, DropObject instances and items whose ID contains "grave"
			// are skipped silently, and the rest are logged.
			GameItemObject[] objects = UnityTools.GetAllObjects<GameItemObject>();
			foreach (GameItemObject o in objects)
			{
				Transform t;
				if (o.loid != null && m_parents.TryGetValue(o.loid, out t))
				{
					// The true argument keeps the world position and rotation while reparenting.
					o.transform.SetParent(t, true);
				}
				else
				{
					if (o is DropObject || o.itemID.Contains("grave"))
						continue;
					
					LOG.ErrorF("parent not found for LOID={0}  name={1}", o.loid, o.name);
				}
			}
		}
		
		/// <summary>
		/// Looks only on the immediate parent, not further up the hierarchy.
		/// </summary>
		DungeonGameItemUID GetDGIUID(Transform t)
		{
			Transform parent = t.parent;
			return parent ? parent.GetComponent<DungeonGameItemUID>() : null;
		}
		
		//----------------------------------
		//
		//----------------------------------
		
		[SerializeField] DungeonFlow _DungeonFlow;

		Dungeon m_dungeon;
		State m_state;
		DunGenParams m_params;
		GameItemObject m_hero;
		Tile m_currentTile;
		float m_wallParamsTime;
		Tile m_prevTile;
		/// <summary>
		/// Maps each loid to the transform it must be placed under; filled during creation or
		/// destruction and consumed by SetParents.
		/// </summary>
		Dictionary<string, Transform> m_parents = new Dictionary<string, Transform>();
		
		static int m_lastTileID;

		const string PARAMS_VARIABLE_NAME = "dungenParams";

		/// <summary>
		/// Serialized with the level's game variables; visitedTiles holds DungeonTile ids.
		/// </summary>
		[DataContract] class DunGenParams
		{
			[DataMember] public int seed;
			[DataMember] public HashSet<string> visitedTiles = new HashSet<string>();
		};
		
		/// <summary>
		/// Update walks these states in declaration order, one per frame until Game.
		/// </summary>
		enum State
		{
			Initial,
			Generate,
			WaitForGeneration,
			BuildNavmesh,
			WaitForNavMesh,
			Game,
		}
		
		class GIO
		{
			public GameItemObject gio;
			public bool active;
		}
	}
}
