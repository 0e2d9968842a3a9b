using System;
using System.Linq;
using System.Reflection;
using BansheeGz.BGSpline.Components;
using rpg;
using rpg.bd;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using UnityEngine;
using Xunit;
using Resources = UnityEngine.Resources;

namespace Game.Tests
{
	/// <summary>The world around the hero: enemies' trees, random dungeons, the world map, spawns and drops.</summary>
	public class WorldTests : IDisposable
	{
		/// <summary>The game's dice and the scene roots back as a fresh start has them.</summary>
		public void Dispose()
		{
			Set(pellavel.math.Random.Default, "m_generator", new System.Random());
			Program.Setup(GameHost.root);
		}

		/// <summary>
		/// The tutorial entered from the map spawns a wolf at spawn_1 (Core/Spawns), a second comes as the game adds
		/// enemies. Their tree (Behaviors/enemy_wolf) waits while the hero is far, runs at the hero coming near and bites in
		/// reach; struck down by the hero (Space), each dies, leaves the drop of its Drops table and is removed.
		/// </summary>
		[Fact]
		public void SpawnedWolvesRunAtTheHeroBiteAndDieWithTheirDrops()
		{
			var map = ToMap(0);
			map.levels.First(l => l.levelID == "level_tutorial_v2").LoadLevel();
			var hero = GameFlow.WaitForPlay("level_tutorial_v2");
			App.game.currentHero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1);	// the tutorial's shovel
			GameHost.Frames(3);
			var spawn = App.game.location.GetBehavior<rpg.location.Spawn>("spawn_1");
			Assert.True(spawn.spawned);
			var lo = App.game.AddToLocation(GameItemManager.CreateGameItem("enemy_wolf"), new Transformation(new Vector3(10, 0, 8), Quaternion.identity));
			GameFlow.RunUntil(() => GameItemObject.GetByLOID(lo.loid), "the second wolf");
			var wolves = new[] { GameItemObject.GetByLOID<Enemy_BD>(spawn.spawnedLOID), GameItemObject.GetByLOID<Enemy_BD>(lo.loid) };
			Assert.Equal("enemy_wolf", wolves[0].gameItem.itemID);
			Assert.Equal(new Vector3(8, 0, 8), wolves[0].transform.position);
			GameHost.Frames(30);
			Assert.All(wolves, w => Assert.Equal(EnemyAnimationNames.IdleHash, w.GetComponent<Animator>().GetStateHash()));

			UnityEngine.Input.SetKey(KeyCode.W, true);	// the hero walks up to them
			UnityEngine.Input.SetKey(KeyCode.D, true);
			foreach (var wolf in wolves)
				GameFlow.RunUntil(() => wolf.GetComponent<Animator>().GetStateHash() == EnemyAnimationNames.RunHash, "the wolf running at the hero");
			UnityEngine.Input.SetKey(KeyCode.W, false);
			UnityEngine.Input.SetKey(KeyCode.D, false);
			var health = App.game.currentHero.health;
			GameFlow.RunUntil(() => wolves.All(w => w.onAttack) && App.game.currentHero.health < health, "both wolves biting");
			Assert.All(wolves, w => Assert.True(Vector3.Distance(w.transform.position, hero.transform.position) < 1.5f));

			var coins = App.game.currentHero.backpack.GetAmount("item_sc");
			UnityEngine.Input.SetKey(KeyCode.Space, true);	// the hero strikes back
			var loids = wolves.Select(w => w.loid).ToArray();
			GameFlow.RunUntil(() => wolves.All(w => !w) && loids.All(id => App.game.GetCurrentLocation().GetObject(id) == null), "both wolves struck down, dead and removed");
			UnityEngine.Input.SetKey(KeyCode.Space, false);
			Assert.True(App.game.currentHero.alive);
			GameHost.Frames(120);	// the drops fly and land
			var lying = App.game.GetCurrentLocation().GetAllLocationObjects().Select(o => o.behavior).OfType<rpg.location.Drop>().Where(d => d.dropItem.itemID == "item_sc").Sum(d => d.dropAmount);
			Assert.Equal(coins + 2, App.game.currentHero.backpack.GetAmount("item_sc") + lying);	// each its drop_wolf coin, picked up or lying
		}

		/// <summary>A random level keeps its seed in dungenParams: entered again it is the same level; left and entered anew, another.</summary>
		[Fact]
		public void RandomDungeonFromItsSeed()
		{
			GameFlow.StartToMainMenu();
			Extend("level_random_", typeof(DunGenScene));
			GameFlow.NewGame();
			Set(pellavel.math.Random.Default, "m_generator", new System.Random(1));	// the game's dice, so that the seeds drawn differ
			GameFlow.EnterLocation("level_random_1");
			int seed = Seed();
			var level = Layout();
			Assert.Contains("1:chest:inter_treasure", level);
			Assert.True(App.game.hasCurrentLocationSave);

			App.LoadLevel("level_random_1", null);	// the same level again (as the death window's restart does)
			GameHost.Frames(1);
			GameFlow.WaitForPlay("level_random_1");
			Assert.Equal(seed, Seed());
			Assert.Equal(level, Layout());

			GameFlow.EnterLocation("level_tutorial_v2");
			Set(pellavel.math.Random.Default, "m_generator", new System.Random(2));
			GameFlow.EnterLocation("level_random_1");
			Assert.NotEqual(seed, Seed());
			Assert.NotEqual(level, Layout());
		}

		/// <summary>On the world map the hero marker walks the road from the tutorial to the camp, and the camp's button loads the camp.</summary>
		[Fact]
		public void HeroWalksTheRoadToTheCampAndEntersIt()
		{
			var map = ToMap(0.99);	// no road events this session
			var camp = map.levels.First(l => l.levelID == "level_camp");
			camp.Select();
			GameHost.Frames(30);
			Assert.InRange(map.hero.transform.position.x, 0.5f, 19f);
			camp.LoadLevel();
			Assert.Equal("Map", GameFlow.state);	// still walking: the button waits for the hero
			GameFlow.RunUntil(() => map.hero.transform.position.x >= 20f, "the camp");
			GameHost.Frames(2);
			camp.LoadLevel();
			GameFlow.WaitForPlay("level_camp");
		}

		/// <summary>A road point rolling an encounter stops the hero there and shows the encounter, whose button loads the road event level; its spawn brings an enemy, its exit leads back to the map at the point.</summary>
		[Fact]
		public void RoadPointEncounterStopsTheHero()
		{
			var map = ToMap(0);
			var ui = UnityEngine.Object.FindObjectOfType<rpg.ui.Map>();
			var encounter = Get<GameObject>(ui, "_EncounterUI");
			encounter.SetActive(false);	// hidden in the prefab
			map.levels.First(l => l.levelID == "level_camp").Select();
			GameFlow.RunUntil(() => encounter.activeSelf, "the encounter");
			GameHost.Frames(30);
			Assert.InRange(map.hero.transform.position.x, 9.8f, 10.2f);
			ui.LoadRoadEventLocation();
			Assert.Equal("level_road_encounter_1", App.game.currentLocationID);
			GameFlow.WaitForPlay("level_road_encounter_1");
			GameHost.Frames(3);
			Assert.True(App.game.location.GetBehavior<rpg.location.Spawn>("spawn_1").spawned);
			BackToTheMapAtThePoint();
		}

		/// <summary>A road point rolling a treasure opens its level on the road; played, its exit leads back to the map at the point.</summary>
		[Fact]
		public void RoadPointTreasureIsPlayedAndLeft()
		{
			var map = ToMap(0);
			var point = UnityEngine.Object.FindObjectOfType<MapRoadPoint>();
			Set(point, "_PointType", MapRoadPoint.PointType.Treasure);
			Set(point, "_Scenes", new[] { "level_road_treasure_1" });
			map.levels.First(l => l.levelID == "level_camp").Select();
			GameFlow.RunUntil(() => point.mapLevel.levelID == "level_road_treasure_1", "the treasure");
			point.mapLevel.LoadLevel();
			GameFlow.WaitForPlay("level_road_treasure_1");
			Assert.NotNull(App.game.location.GetBehavior<rpg.location.Interactable_Treasure>("treasure_1"));
			BackToTheMapAtThePoint();
		}

		// ---- the scenes' content, as the scenes would hold it ----

		/// <summary>level_map: the tutorial and the camp, joined by a road with an encounter point halfway.</summary>
		public class MapScene : MonoBehaviour
		{
			void Awake()
			{
				var map = FindObjectOfType<Level_Map>();
				var tutorial = Level(map, "level_tutorial_v2", new Vector3(0, 0, 0));
				var camp = Level(map, "level_camp", new Vector3(20, 0, 0));
				var go = new GameObject("road");
				go.transform.SetParent(Get<Transform>(map, "_Roads"), false);
				var curve = go.AddComponent<BGCcCursorChangeLinear>().Curve;
				var road = go.AddComponent<MapRoad>();
				Set(road, "_Level1", tutorial);
				Set(road, "_Level2", camp);
				var point = Instantiate(Resources.Load<MapRoadPoint>("Map/road_point"), go.transform);
				Set(point, "_PointType", MapRoadPoint.PointType.Encounter);
				Set(point, "_Scenes", new[] { "level_road_encounter_1" });
				Set(point, "_MapLevel", Instantiate(Resources.Load<MapLevel>("Map/level"), point.transform));	// the spot a treasure opens
				point.mapLevel.transform.position = new Vector3(10, 0, 0);
				curve.AddPoint(tutorial.transform.position);
				curve.AddPoint(new Vector3(10, 0, 0), "roadPoint", point.gameObject);
				curve.AddPoint(camp.transform.position);
			}

			static MapLevel Level(Level_Map map, string id, Vector3 pos)
			{
				var level = Instantiate(Resources.Load<MapLevel>("Map/level"), Get<Transform>(map, "_Levels"));
				level.transform.position = pos;
				level.SetLevelID(id);
				return level;
			}
		}

		/// <summary>level_random_*: the generator's flow of 4 to 8 tiles from three tile prefabs, each with a chest under its DungeonGameItemUID.</summary>
		public class DunGenScene : MonoBehaviour
		{
			void Awake()
			{
				var flow = ScriptableObject.CreateInstance<DunGen.Graph.DungeonFlow>();
				flow.minLength = 4;
				flow.maxLength = 8;
				foreach (var name in new[] { "room_a", "room_b", "room_c" })
				{
					var tile = Resources.Load<DungeonTile>("Tiles/" + name);
					var uid = Resources.Load<DungeonGameItemUID>("Tiles/" + name + "_uid");
					Set(uid, "m_id", "chest");
					uid.transform.SetParent(tile.transform, false);
					var chest = Resources.Load<GameItemObject>("Tiles/" + name + "_chest");
					Set(chest, "_ItemID", "inter_treasure");
					chest.transform.SetParent(uid.transform, false);
					flow.tiles.Add(tile.gameObject);
				}
				Set(FindObjectOfType<Level_DunGen>(), "_DungeonFlow", flow);
			}
		}

		// ---- helpers ----

		/// <summary>New game, the camp opened, the tutorial's exit to the map (with the game's dice fixed at roll); returns the map.</summary>
		static Level_Map ToMap(double roll)
		{
			GameFlow.StartToMainMenu();
			Extend("level_map", typeof(MapScene));
			GameFlow.NewGame();
			App.game.gameVariables.OpenLevel("level_camp");
			Set(pellavel.math.Random.Default, "m_generator", new Dice(roll));
			App.LoadMap();
			GameFlow.RunUntil(() => GameFlow.state == "Map", "the map");
			return UnityEngine.Object.FindObjectOfType<Level_Map>();
		}

		/// <summary>The road level's exit: its window's button leads back to the map, the hero at the road point.</summary>
		static void BackToTheMapAtThePoint()
		{
			GameHost.Frames(100);	// HUD takes an exit only after 1.5 s of game time
			GameFlow.gameplay.hero.transform.position = GameItemObject.GetByLOID("exit_map").transform.position;
			GameHost.Frames(5);
			Assert.True(Get<rpg.ui.LevelCompleteWindow>(GameFlow.hud, "_ExitWindow").open);
			GameFlow.hud.ExitLevel_LevelComplete();
			GameFlow.RunUntil(() => GameFlow.state == "Map", "the map");
			Assert.InRange(UnityEngine.Object.FindObjectOfType<Level_Map>().hero.transform.position.x, 9.8f, 10.2f);
		}

		static string Layout()
		{
			var level = UnityEngine.Object.FindObjectOfType<Level_DunGen>();
			return string.Join(" ", level.allTiles.Select(t => t.name + "@" + t.transform.position.z)) + " | "
				+ string.Join(" ", App.game.GetCurrentLocation().GetAllLocationObjects().Select(o => o.loid + ":" + o.gameItem.itemID).Where(s => s.Contains("chest")).OrderBy(s => s));
		}

		static int Seed()
		{
			return Get<int>(App.game.gameVariables.GetLevelVariables("level_random_1").GetVariable<object>("dungenParams", null), "seed");
		}

		/// <summary>Adds a content root to the scenes whose name starts so, beside the roots player/ names.</summary>
		static void Extend(string scene, Type root)
		{
			var roots = Engine.sceneRoots;
			Engine.sceneRoots = s => s.StartsWith(scene) ? roots(s).Concat(new[] { root }).ToArray() : roots(s);
		}

		/// <summary>The game's dice (pellavel.math.Random) always rolling the same value.</summary>
		class Dice : System.Random
		{
			readonly double m_roll;
			public Dice(double roll) { m_roll = roll; }
			protected override double Sample() { return m_roll; }
		}

		static void Set(object o, string field, object value) { Field(o, field).SetValue(o, value); }

		static T Get<T>(object o, string field) { return (T)Field(o, field).GetValue(o); }

		static FieldInfo Field(object o, string field)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}
	}
}
