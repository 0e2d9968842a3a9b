using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Hero = rpg.gameobject.Hero;

namespace Game.Tests
{
	/// <summary>The hero and the camp's objects: doors, a treasure, loot, the elder's quest, the torch and the exit.</summary>
	public class InteractTests
	{
		/// <summary>The HUD's action button at the house door, which needs wood: without wood it stays shut; with wood it opens and takes it.</summary>
		[Fact]
		public void DoorNeedingAnItem_StaysShutWithoutIt_OpensAndTakesItWith()
		{
			var hero = InCamp();
			var door = App.game.location.GetBehavior<rpg.location.Interactable_Door>("door_house");
			Act(hero, "door_house");
			Assert.Equal("closed", door.state);

			var wood = GameItemManager.CreateGameItem("item_wood");
			App.game.currentHero.PutToBackpack(wood, 1);
			Act(hero, "door_house");
			Assert.Equal("open", door.state);
			Assert.Equal("open", Get<string>(GameItemObject.GetByLOID("door_house"), "m_currentState"));	// the scene object follows
			Assert.False(door.availableForInteraction);
			Assert.False(App.game.currentHero.backpack.HasItem("item_wood"));
		}

		/// <summary>The dig button outside any treasure digs up nothing; inside treasure_1's trigger it drops drop_treasure, which the hero picks up.</summary>
		[Fact]
		public void Dig_OutsideATreasureGivesNothing_InsideItsLootReachesTheBackpack()
		{
			var hero = InCamp();
			var treasure = App.game.location.GetBehavior<rpg.location.Interactable_Treasure>("treasure_1");
			Dig(hero);
			Assert.False(treasure.digged);
			Assert.False(App.game.currentHero.backpack.HasItem("item_sc"));

			Place(hero, "treasure_1");
			Dig(hero);
			Assert.True(treasure.digged);
			WalkOver(hero, Landed());	// the loot flies off the dig point
			Assert.True(App.game.currentHero.backpack.GetAmount("item_sc") >= 10);	// drop_treasure: 10-20 item_sc
			// The pit (Objects/pit) never appears: nothing sends M2A_CreatePit, as Game.OnA2A_Dig is empty.
		}

		/// <summary>Walking over a pile of two kinds with one backpack slot left picks it all: one kind fills the slot, the other flies off again out of reach.</summary>
		[Fact]
		public void PickUpLoot_APileOfTwoKindsIntoTheLastFreeSlot_TheOverflowFliesOutOfReach()
		{
			var hero = InCamp();
			var backpack = App.game.currentHero.backpack;
			while (backpack.GetEmptySlotCount() > 1) App.game.currentHero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1);
			QHEvents.SendM2M_Drop(null, new QHEvents.DropParams { dropID = "drop_treasure", position = new Position(new Vector3(0, 0, -6)) });	// as a dug treasure
			GameHost.Frames(3);
			var drops = Landed();
			Assert.Equal(new[] { "item_sc", "item_stone" }, drops.Select(d => d.dropItem.itemID).Distinct().OrderBy(s => s));

			WalkOver(hero, drops);
			Assert.Equal(0, backpack.GetEmptySlotCount());
			var kept = backpack.HasItem("item_sc") ? "item_sc" : "item_stone";
			var left = Landed();	// the overflow, dropped at the hero's feet, lands out of reach and stays
			Assert.NotEmpty(left);
			Assert.All(left, d => Assert.NotEqual(kept, d.dropItem.itemID));
			Assert.Equal(drops.Count(d => d.dropItem.itemID != kept), left.Sum(d => d.dropAmount));
		}

		/// <summary>The tutorial's quest opened the camp; the action button at the elder opens his dialog with his name and speech; Next through it gives the torch task; lighting the torch completes it with 60 XP.</summary>
		[Fact]
		public void ElderDialog_GivesTheTorchTask_LightingTheTorchCompletesItWithExperience()
		{
			var hero = InCamp();
			Assert.True(App.game.gameVariables.IsLevelOpen("level_camp"));	// opened by the tutorial quest's OpenLevelNode
			var hud = GameFlow.hud;
			Act(hero, "npc_elder", false);
			GameFlow.RunUntil(() => State(hud) == "Dialog", "the elder's dialog");
			var dialog = Get<Dialog>(hud, "_NPCDialog");
			for (int i = 0; i < 2; i++)	// the elder's two speeches
			{
				GameHost.Frames(3);
				Assert.Equal("Elder", Get<UnityEngine.UI.Text>(dialog, "_NPCName").text);
				Assert.Equal(i == 0 ? "Welcome to the camp, " + Localization.heroName + "." : "Night is coming. Light the torch by the path.", Get<UnityEngine.UI.Text>(dialog, "_Text").text);
				dialog.Next();	// the dialog's Next button
			}
			GameHost.Frames(3);
			Assert.Equal("Default", State(hud));
			Assert.Equal(new[] { "task_torch" }, hud.tasks.Select(t => t.taskID));

			Act(hero, "torch_1");
			GameHost.Frames(3);
			Assert.Empty(hud.tasks);
			Assert.Equal(60, App.game.currentHero.levelExperience);
		}

		/// <summary>Lighting the torch saves the camp to the cloud with the hero there and a hurt wolf's health; a later run continues at the torch, lit.</summary>
		[Fact]
		public void TorchCheckpoint_SavesTheCampWithTheHeroThere_AContinueStartsThere()
		{
			var hero = InCamp();
			var wolf = App.game.AddToLocation(GameItemManager.CreateGameItem("enemy_wolf"), new Transformation(hero.transform.position + new Vector3(0, 0, 30), Quaternion.identity));
			((rpg.location.ITarget)wolf.behavior).OnDamage(10, DamageType.Attack);
			Act(hero, "torch_1");
			var place = hero.transform.position;
			GameHost.Frames(3);

			var menu = GameFlow.StartAgain();
			GameFlow.Slots(menu).GetChild(0).GetComponent<GameSlot>().UI_OnButton();
			hero = GameFlow.WaitForPlay("level_camp");
			Assert.True(Vector3.Distance(place, hero.transform.position) < 0.1f, "hero at " + hero.transform.position);
			Assert.True(App.game.location.GetBehavior<rpg.location.Interactable_Torch>("torch_1").interacted);
			Assert.Equal(20f, App.game.location.GetBehavior<rpg.location.Enemy>(wolf.loid).health);
		}

		/// <summary>Walking into the camp's exit opens the level-complete window; its exit button leaves for the world map.</summary>
		[Fact]
		public void ExitTrigger_OpensLevelComplete_ItsButtonLeavesForTheMap()
		{
			var hero = InCamp();
			GameHost.Frames(100); // HUD takes an exit only after 1.5 s of game time
			hero.transform.position = GameItemObject.GetByLOID("exit_map").transform.position;
			GameHost.Frames(5);
			Assert.True(Get<LevelCompleteWindow>(GameFlow.hud, "_ExitWindow").open);
			GameFlow.hud.ExitLevel_LevelComplete();
			GameFlow.RunUntil(() => SceneManager.GetActiveScene().name == "level_map", "the map's scene");
		}

		/// <summary>Walking into treasure_1's trigger passes the camp quest's trigger to its SecretFoundNode: the HUD shows the secret notification and the level counts it found; a second notice shows after it.</summary>
		[Fact]
		public void SecretSpotInTheQuest_WalkingInShowsTheHUDNotification()
		{
			var hero = InCamp();
			hero.transform.position = GameItemObject.GetByLOID("treasure_1").transform.position;
			GameHost.Frames(5);
			Assert.Equal("You found a secret!", Get<string>(GameFlow.hud, "m_lastNotificationText"));
			int count, found;
			GameHelpers.GetSecrets(out count, out found);
			Assert.Equal(1, found);

			Act(hero, "door_house");	// no wood: a second notice, shown once the first has gone
			var text = Get<UnityEngine.UI.Text>(Get<UINotification>(GameFlow.hud, "_Notification"), "_Text");
			GameFlow.RunUntil(() => text.text.StartsWith(Localization.GetUIText("notif_need")), "the second notice");
		}

		// ---- helpers ----

		static Hero InCamp()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			var hero = GameFlow.EnterLocation("level_camp", "resurrect_pos");
			GameFlow.RunUntil(() => State(hero) == "Idle", "the hero standing");
			return hero;
		}

		/// <summary>The hero a step before the object, facing it.</summary>
		static void Place(Hero hero, string loid)
		{
			hero.transform.position = GameItemObject.GetByLOID(loid).transform.position + new Vector3(0, 0, -1);
			GameHost.Frames(2);
		}

		/// <summary>At the object, Space; the action clip's event does the action.</summary>
		static void Act(Hero hero, string loid, bool untilIdle = true)
		{
			Place(hero, loid);
			UnityEngine.Input.SetKey(KeyCode.Space, true);
			GameHost.Frames(2);
			UnityEngine.Input.SetKey(KeyCode.Space, false);
			Assert.Equal("Action", State(hero));
			if (untilIdle) GameFlow.RunUntil(() => State(hero) == "Idle", "the action's end");
		}

		/// <summary>Frames until every drop has landed (or was picked where it landed); returns them.</summary>
		static rpg.location.Drop[] Landed()
		{
			var drops = Drops();
			GameFlow.RunUntil(() => drops.All(d => !GameItemObject.GetByLOID(d.me.loid) || GameItemObject.GetByLOID(d.me.loid).GetComponent<DropObject>().pickable), "the loot on the ground");
			return drops;
		}

		/// <summary>The hero walked onto each landed drop in turn.</summary>
		static void WalkOver(Hero hero, rpg.location.Drop[] drops)
		{
			foreach (var d in drops)
			{
				var at = d.me.transform.position.asVector;
				hero.transform.position = new Vector3(at.x, 0, at.z);
				GameHost.Frames(3);
			}
		}

		/// <summary>The HUD's dig button; digging takes 3 s.</summary>
		static void Dig(Hero hero)
		{
			GameFlow.hud.Dig();
			GameHost.Frames(2);
			Assert.Equal("Dig", State(hero));
			GameFlow.RunUntil(() => State(hero) == "Idle", "the dig's end");
			GameHost.Frames(3);
		}

		static rpg.location.Drop[] Drops()
		{
			return App.game.GetCurrentLocation().GetAllLocationObjects().Select(o => o.behavior as rpg.location.Drop).Where(d => d != null).ToArray();
		}

		static string State(object o)
		{
			var m = Get<object>(o, "m_stateMachine");
			return m.GetType().GetProperty("state").GetValue(m).ToString();
		}

		static T Get<T>(object o, string field)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new System.MissingFieldException(o.GetType().Name, field);
		}
	}
}
