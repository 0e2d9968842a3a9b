using System;
using System.Linq;
using System.Reflection;
using BansheeGz.BGSpline.Components;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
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

		/// <summary>J14: the wolf's tree, of the game's own tasks, chases the hero; in reach it swings and its blow hurts the hero.</summary>
		[Fact]
		public void EnemyTreeChasesTheHeroAndStrikesInReach()
		{
			GameFlow.StartToMainMenu();
			var hero = GameFlow.NewGame();
			// The stand-in runs a tree as one sequence, with no selector or abort to switch branches: the real tree's
			// chase and attack branches run as two trees, the second set once the first has brought the wolf in reach.
			var chase = Tree(new SelectTarget(), new MoveToTarget());
			var attack = Tree(new SelectTarget(), new rpg.bd.tasks.IsTargetAtMeleeDistanceEnemy(), new EnemyMelee());
			WolfPrefab(chase);
			var lo = App.game.AddToLocation(GameItemManager.CreateGameItem("enemy_wolf"), new Transformation(hero.transform.position + new Vector3(6, 0, 0), Quaternion.identity));
			GameFlow.RunUntil(() => GameItemObject.GetByLOID(lo.loid), "the wolf's object");
			var wolf = GameItemObject.GetByLOID<Enemy_BD>(lo.loid);
			GameFlow.RunUntil(() => Vector3.Distance(wolf.transform.position, hero.transform.position) < 1.5f, "the wolf at the hero");
			Assert.Equal(EnemyAnimationNames.RunHash, wolf.GetComponent<Animator>().GetStateHash());
			Assert.False(wolf.onAttack);

			wolf.behaviorTree.ExternalBehavior = attack;
			wolf.behaviorTree.EnableBehavior();
			GameHost.Frames(2);
			Assert.Equal(EnemyAnimationNames.MeleeHash, wolf.GetComponent<Animator>().GetStateHash());
			Assert.Equal(EnemyState.Melee, ((SharedEnemyState)wolf.behaviorTree.GetVariable("state")).Value);
			// The damage comes from the melee clip's animation event, which the Animator stand-in never fires: raised here as the clip would.
			var health = App.game.currentHero.health;
			typeof(Enemy_BD).GetMethod("OnAnimationDamage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wolf, null);
			GameHost.Frames(3);
			Assert.True(App.game.currentHero.health < health);
		}

		/// <summary>J29: a random level keeps its seed in dungenParams: entered again it is the same level; left and entered anew, another.</summary>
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

		/// <summary>J12: on the world map the hero marker walks the road from the tutorial to the camp, and the camp's button loads the camp.</summary>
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

		/// <summary>J12: a road point rolling an encounter stops the hero there and shows the encounter, whose button loads the road event level; its spawn brings an enemy, its exit leads back to the map at the point.</summary>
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

		/// <summary>J12: a road point rolling a treasure opens its level on the road; played, its exit leads back to the map at the point.</summary>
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

		/// <summary>J30: a level entered from the map spawns at its spawn point (Core/Spawns); the wolf killed drops from its Drops table.</summary>
		[Fact]
		public void LevelFromTheMapSpawnsAndKillsDrop()
		{
			var map = ToMap(0);
			map.levels.First(l => l.levelID == "level_tutorial_v2").LoadLevel();
			var hero = GameFlow.WaitForPlay("level_tutorial_v2");
			GameHost.Frames(3);
			var spawn = App.game.location.GetBehavior<rpg.location.Spawn>("spawn_1");
			Assert.True(spawn.spawned);
			var wolf = App.game.location.GetObject(spawn.spawnedLOID);
			Assert.Equal("enemy_wolf", wolf.gameItem.itemID);
			Assert.Equal(8f, wolf.transform.position.asVector.x);

			GameHost.Frames(40);	// past the newly spawned enemy's immunity
			QHEvents.SendA2A_Hit(hero.loid, new QHEvents.HitParams { target = wolf.loid, damage = 1000, damageType = DamageType.Attack });
			GameHost.Frames(3);
			var drop = App.game.GetCurrentLocation().GetAllLocationObjects().Where(o => o.behavior is rpg.location.Drop).Select(o => (rpg.location.Drop)o.behavior).Single();
			Assert.Equal("item_sc", drop.dropItem.itemID);
			Assert.Equal(1, drop.dropAmount);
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

		/// <summary>The wolf prefab as it is made: Enemy_BD with its tree, agent, animator, sounds and a target detector (a trigger).</summary>
		static void WolfPrefab(ExternalBehavior tree)
		{
			const string path = "Enemies/enemy_wolf";
			Resources.Load<EnemySounds>(path);
			Resources.Load<UnityEngine.AI.NavMeshAgent>(path);
			Resources.Load<Animator>(path);
			var wolf = Resources.Load<Enemy_BD>(path);
			Set(wolf, "_Fireball", null);
			Set(wolf, "_EnableByRenderer", null);
			Set(wolf.GetComponent<AutoBehaviorTree>(), "_Behavior", tree);
			var trigger = Get<pellavel.unity.TriggerDetector>(wolf, "_TargetDetector").gameObject.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 10;
		}

		/// <summary>An enemy tree asset: the tasks in order, bound to the variables Enemy_BD and the tasks share.</summary>
		static ExternalBehavior Tree(params Task[] tasks)
		{
			var tree = ScriptableObject.CreateInstance<ExternalBehavior>();
			tree.SetVariable("sceneTarget", new SharedSceneTarget());
			tree.SetVariable("targetDetector", new SharedGameObject());
			tree.SetVariable("state", new SharedEnemyState());
			foreach (var t in tasks)
			{
				tree.tasks.Add(t);
				if (t is SelectTarget)
				{
					tree.Bind(t, "_GameObject", "targetDetector");
					tree.Bind(t, "_SceneTaget", "sceneTarget");
				}
				if (t is rpg.bd.tasks.IsTargetAtMeleeDistanceEnemy)
					tree.Bind(t, "_Target", "sceneTarget");
			}
			return tree;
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
