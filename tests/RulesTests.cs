using System.Collections.Generic;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.location;
using rpg.questsystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Rules resting on the project's own core types, through the game's code that uses them.</summary>
	public class RulesTests
	{
		[Fact]
		public void DropTable_AlwaysRowAlwaysDrops_HeldBackItemNeverDrops()
		{
			GameHost.Reset();
			GameParamManager.Init();
			var drops = new DropManager();
			drops.Init(GameParamManager.GetDropItems(), GameParamManager.GetDrops());
			Assert.Null(drops.Drop("drop_unknown"));
			for (int i = 0; i < 100; i++)
			{
				// drop_treasure: prob 1, item_sc always (10-20), item_stone the only weighted row (2-4)
				var d = drops.Drop("drop_treasure");
				Assert.InRange(d["item_sc"], 10, 20);
				Assert.InRange(d["item_stone"], 2, 4);
			}
			// drop_wolf picks one of item_sc (weight 1) and item_hc (0.5); a dropped item_hc weighs 0
			// for the table's next 2 or 3 drops (DropItems next_drop 2 to 4, exclusive).
			int lastHc = -10, hcCount = 0;
			for (int i = 0; i < 300; i++)
			{
				var d = drops.Drop("drop_wolf");
				if (d == null)
					continue;
				Assert.Single(d);
				if (d.ContainsKey("item_sc"))
				{
					Assert.InRange(d["item_sc"], 1, 3);
					continue;
				}
				Assert.True(i - lastHc >= 3, "item_hc dropped while held back");
				lastHc = i;
				hcCount++;
			}
			Assert.True(hcCount > 0);
		}

		[Fact]
		public void SavePatch_AppliesOnlyToSavesOlderThanItsVersion()
		{
			// Patch 0.9.12 takes saves from 0.9.10 (inclusive) to 0.9.12 (exclusive), versions
			// compared part by part as numbers; 0.9.11 finds no camp state and changes nothing.
			Assert.Equal("0.9.12", Patch("0.9.10"));
			Assert.Equal("0.9.12", Patch("0.9.11.2"));
			Assert.Null(Patch("0.9.9"));
			Assert.Null(Patch("0.9.12"));
			Assert.Null(Patch("0.10"));
		}

		static string Patch(string version)
		{
			var save = new DataProvider_Temp(null, new DataSerializer_Json()).GetSubprovider("saves/0");
			var locations = save.GetSubprovider("locations", p => p + ".locationstate");
			var quests = save.GetSubprovider("locations", p => p + ".queststate");
			save.Save("game", "{\"questItems\":[],\"gold\":5}");
			locations.Save("level_smith_dungeon", Serializer.Serialize(new LocationState { deletedObjects = new[] { "soldier_red_enemy" } }));
			quests.Save("level_smith", Serializer.Serialize(new QuestSystemState { nodeStates = new Dictionary<string, NodeState> { { "questNode33", new NodeState() } } }));
			string applied = null;
			SavePatcher.PatchSave(new SavePatcher.Params {
				gameVersion = new GameVersion(version), saveProvider = save, locationStateProvider = locations, questStateProvider = quests,
				onPatchApplied = gv => applied = gv.networkVersion
			});
			Assert.Equal(applied != null, save.Load<string>("game").Contains("\"questItems\":[\"item_quest_smithhammer\"]"));
			return applied;
		}

		[Fact]
		public void GameEvent_ThroughTheByteStreamAndBack_KeepsTypeAndValues()
		{
			GameHost.Reset();
			// PUNServer's own path for a merged event batch: SerializeGameEvent on the sender,
			// ParseEventArray on the receiver, then PopEvent.
			var server = new GameObject("@PUNServer").AddComponent<PUNServer>();
			var buf = new ByteStreamBuffer(4096);
			var hit = new QHEvents.HitParams { target = "enemy_1", damageType = DamageType.Explosion, damage = 12.5f, pushBackImpulse = new Position(1f, 0f, -2f) };
			Call(server, "SerializeGameEvent", new GameEvents.Event("hero_1", QHEventType.A2A_Hit, hit), buf);
			Call(server, "SerializeGameEvent", new GameEvents.Event("door_1", QHEventType.M2A_SMStateSet, "open"), buf);
			Call(server, "ParseEventArray", new ByteStreamBuffer(buf.CloneData()), 2);

			var e = (GameEvents.Event)server.PopEvent().obj;
			var p = Assert.IsType<QHEvents.HitParams>(e.data);
			Assert.Equal(QHEventType.A2A_Hit, e.eventType);
			Assert.Equal("hero_1", e.receiver);
			Assert.Equal("enemy_1", p.target);
			Assert.Equal(DamageType.Explosion, p.damageType);
			Assert.Equal(12.5f, p.damage);
			Assert.Equal(-2f, p.pushBackImpulse.z);
			e = (GameEvents.Event)server.PopEvent().obj;
			Assert.Equal(QHEventType.M2A_SMStateSet, e.eventType);
			Assert.Equal("open", e.asString);
			Assert.Null(server.PopEvent());

			// A big batch as RaiseEvent compresses it: more than the gzip stream gives in one read, received whole.
			buf = new ByteStreamBuffer(1 << 20);
			for (int i = 0; i < 20000; i++)
				Call(server, "SerializeGameEvent", new GameEvents.Event("door_" + i, QHEventType.M2A_SMStateSet, "open"), buf);
			var packed = new byte[1 << 20];
			Assert.True(pellavel.Zip.CompressInplace(buf.CloneData(), packed, out int length));
			Call(server, "PushReceivedEvent", PUNServer.Events.EventArray_Compressed, pellavel.utils.Array.Clone(packed, 0, length), 2);
			int count = 0;
			while (server.PopEvent() != null) count++;
			Assert.Equal(20000, count);
		}

		[Fact]
		public void HeroStateMachine_RefusesMovingWhileLying_MovesOnceIdle_StopsOnLeavingMove()
		{
			GameFlow.StartToMainMenu();
			var hero = GameFlow.NewGame();	// a new hero lies in the tutorial
			var x = hero.transform.position.x;
			hero.MoveTo(Vector2.right);	// Lie -> Move is no transition: refused
			GameHost.Frames(10);
			Assert.False(hero.stay);
			Assert.Equal(x, hero.transform.position.x);

			hero.Stop();	// Idle may be entered from any state
			GameHost.Frames(1);
			Assert.True(hero.stay);
			hero.MoveTo(Vector2.right);	// Idle -> Move: Move_Enter, then Move_Update sets the velocity
			GameHost.Frames(10);
			Assert.False(hero.stay);
			Assert.True(hero.transform.position.x > x + 0.1f);
			hero.Stop();	// Move -> Idle: Move_Leave stops the hero
			GameHost.Frames(1);
			x = hero.transform.position.x;
			GameHost.Frames(5);
			Assert.Equal(x, hero.transform.position.x);
		}

		static void Call(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}
	}
}
