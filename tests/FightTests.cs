using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using rpg.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Hero = rpg.gameobject.Hero;
using Key = UnityEngine.KeyCode;
using UInput = UnityEngine.Input;

namespace Game.Tests
{
	/// <summary>Jobs 14, 15, 22 and 26: fight, skills, level-up and death, from the keys, the click and the HUD's handlers.</summary>
	public class FightTests
	{
		/// <summary>W walks, D then A turns round on the ground; Space next to the wolf strikes it; a click on it makes the hero strike on; it dies at 0 and its XP goes to the hero.</summary>
		[Fact]
		public void WasdMovesClickedWolfIsStruckToDeathItsXpToTheHero()
		{
			var hero = Play();
			var z = hero.transform.position.z;
			Press(Key.W, 20);
			Assert.True(hero.transform.position.z > z + 1f);
			Assert.True(hero.stay);
			Press(Key.D, 20);	// D then A: the hero turns round on the ground and walks back
			var x = hero.transform.position.x;
			Press(Key.A, 30);
			Assert.True(hero.transform.position.x < x - 0.5f);
			Assert.Equal(0f, hero.transform.position.y, 3);
			Assert.Equal(0f, hero.transform.forward.y, 3);

			var wolf = Wolf(hero.transform.position + new Vector3(1.5f, 0, 0));
			var target = (ITarget)wolf.locationObject.behavior;
			QHEvents.SendA2A_Hit(hero.loid, new QHEvents.HitParams { target = wolf.loid, damage = 10, damageType = DamageType.Attack });
			GameHost.Frames(2);
			Assert.Equal(30f, target.health);	// a new enemy is immune for half a second
			GameHost.Frames(20);

			Press(Key.Space, 1);
			Assert.Equal(wolf.sceneTarget, hero.GetMeleeTarget());
			GameFlow.RunUntil(() => target.health < 30f, "the hero's blow");
			Assert.Equal(20f, target.health);	// hero 5 + shovel 5
			Click(wolf.transform.position);
			GameFlow.RunUntil(() => !target.alive, "the wolf's death");
			GameHost.Frames(2);
			Assert.Equal(100, wolf.agent.avoidancePriority);	// Enemy_BD got S2S_Dead
			Assert.Equal(20, App.game.currentHero.levelExperience);

			// A dead target takes no more damage, gives no more XP and is no longer attacked: a click on it walks.
			QHEvents.SendA2A_Hit(hero.loid, new QHEvents.HitParams { target = wolf.loid, damage = 10, damageType = DamageType.Attack });
			GameHost.Frames(2);
			Assert.Equal(0f, target.health);
			Assert.Equal(20, App.game.currentHero.levelExperience);
			Click(wolf.transform.position);
			Assert.Null(hero.GetMeleeTarget());
			Assert.Equal("Move", State(hero));
		}

		/// <summary>Key 1 uses the quick panel's first skill, after whose clip the hero walks; the cooldown refuses it again; a skill not learned is not used; RoundAttack hurts the wolf in reach; Freeze freezes it.</summary>
		[Fact]
		public void SkillKeysUseQuickSkillsOnceACooldown()
		{
			var hero = Play();
			var item = App.game.currentHero;
			item.UpgradeSkill(rpg.gameitem.Hero.SkillType.RoundAttack);	// learned: the first quick slot
			item.UpgradeSkill(rpg.gameitem.Hero.SkillType.Freeze);	// the second
			item.SetQuickSkill(rpg.gameitem.Hero.SkillType.Aura, 2);	// not learned
			var round = item.GetSkill(rpg.gameitem.Hero.SkillType.RoundAttack);

			Press(Key.Alpha1, 1);
			Assert.Equal("AttackSkill", State(hero));
			Assert.True(round.onCooldown);
			GameFlow.RunUntil(() => State(hero) == "Idle", "the skill's end");
			var z = hero.transform.position.z;
			Press(Key.W, 20);
			Assert.True(hero.transform.position.z > z + 1f);
			Press(Key.Alpha1, 1);
			Assert.Equal("Idle", State(hero));
			Press(Key.Alpha3, 1);
			Assert.Equal("Idle", State(hero));
			Assert.False(item.GetSkill(rpg.gameitem.Hero.SkillType.Aura).onCooldown);
			GameHost.Frames(300);	// the 5 s cooldown
			var wolf = Wolf(hero.transform.position + new Vector3(1.5f, 0, 0));
			GameHost.Frames(40);	// past the new enemy's immunity
			Press(Key.Alpha1, 1);
			Assert.Equal("AttackSkill", State(hero));
			Assert.Equal(20f, ((ITarget)wolf.locationObject.behavior).health);	// RoundAttack's trigger: 10 of the wolf's 30
			GameFlow.RunUntil(() => State(hero) == "Idle", "the skill's end");

			// Freeze: the effect's trigger meets the wolf, Game.OnA2AFreeze sends the freeze that Enemy_BD takes.
			Press(Key.Alpha2, 1);
			Assert.Equal("CastSkill", State(hero));
			GameHost.Frames(2);
			Assert.Equal(0, wolf.agent.avoidancePriority);
			GameFlow.RunUntil(() => State(hero) == "Idle", "the cast's end");
		}

		/// <summary>XP raises the level with its points (Core/Tables/Heroes); UISkills spends them on health, damage and armor, none past the last.</summary>
		[Fact]
		public void ExperienceLevelsUpAndSkillsWindowSpendsThePoints()
		{
			Play();
			var item = App.game.currentHero;
			QHEvents.SendM2A_AddExperience(item.instanceID, 120);
			GameHost.Frames(2);
			Assert.Equal(2, item.level);
			Assert.Equal(20, item.levelExperience);
			Assert.Equal(110, item.maxHealth);
			Assert.Equal(110f, item.health);
			Assert.Equal(3, item.unusedPoints);

			var skills = Get<UISkills>(GameFlow.hud, "_Skills");
			float damage = item.fullDamage, armor = item.fullArmor;
			skills.UsePoint_Health();
			skills.UsePoint_Damage();
			skills.UsePoint_Armor();
			GameHost.Frames(2);
			Assert.Equal(115, item.maxHealth);
			Assert.Equal("115", Get<UnityEngine.UI.Text>(skills, "_Health").text);
			Assert.Equal(damage + 1, item.fullDamage);
			Assert.Equal(armor + 1, item.fullArmor);
			Assert.Equal(0, item.unusedPoints);
			skills.UsePoint_Health();
			QHEvents.SendS2S_UseHeroPoint(item.instanceID, rpg.gameitem.Hero.PointType.Health);	// even if asked
			GameHost.Frames(2);
			Assert.Equal(115, item.maxHealth);
		}

		/// <summary>A wolf's deadly bite: the items picked since the save drop, a grave, the death window; its restart loads the level again.</summary>
		[Fact]
		public void DeathDropsNewLootLeavesAGraveAndRestartsTheLevel()
		{
			var hero = Play();
			var item = App.game.currentHero;
			item.PutToBackpack(GameItemManager.CreateGameItem("item_sc"), 5);
			App.game.UpdateSave(item.instanceID, false);	// as a torch saves
			item.PutToBackpack(GameItemManager.CreateGameItem("item_sc"), 3);

			item.SetHealth(3f);	// a wolf's bite from death
			Wolf(hero.transform.position + new Vector3(1f, 0, 0));
			GameFlow.RunUntil(() => !item.alive, "the wolf's deadly bite");
			var log = GameHost.Log(() => GameHost.Frames(5));	// the death event is handled in the next frame
			Assert.Contains("Analytics: QH_death location=level_tutorial_v2, heroLevel=1", log);
			Assert.Equal("Die", State(hero));
			Assert.Equal(5, item.backpack.GetAmount("item_sc"));
			var objects = App.game.GetCurrentLocation().GetAllLocationObjects();
			Assert.Equal(3, objects.Select(o => o.behavior).OfType<rpg.location.Drop>().Single(d => d.dropItem.itemID == "item_sc").dropAmount);

			GameFlow.RunUntil(() => State(hero) == "Dead", "the die clip's end");
			GameFlow.RunUntil(() => Get<Window>(GameFlow.hud, "_DeathWindow").open, "the death window");
			Assert.Contains(App.game.GetCurrentLocation().GetAllLocationObjects(), o => o.gameItem.itemID == "hp_grave1");
			var death = Get<Window>(GameFlow.hud, "_DeathWindow");
			Assert.True(Get<UnityEngine.UI.Button>(death, "_RestartButton").interactable);
			Assert.False(Get<UnityEngine.UI.Button>(death, "_GoCampButton").interactable);	// set when the HUD was made, before the quest opened the camp

			GameFlow.hud.HeroDied_RestartLevel();
			GameHost.Frames(1);
			GameFlow.WaitForPlay("level_tutorial_v2");
			Assert.True(App.game.currentHero.alive);
			Assert.True(Get<UnityEngine.UI.Button>(Get<Window>(GameFlow.hud, "_DeathWindow"), "_GoCampButton").interactable);
			GameFlow.hud.HeroDied_LoadCamp();
			GameFlow.WaitForPlay("level_camp");
		}

		// ---- helpers ----

		/// <summary>A new game in the tutorial: the lying hero gets up (the tutorial scene's ActionHelper, as GameFlow calls the intro's) and holds the tutorial's shovel.</summary>
		static Hero Play()
		{
			GameFlow.StartToMainMenu();
			var hero = GameFlow.NewGame();
			GameFlow.RunUntil(() => State(hero) == "Lie", "the hero lying");
			new GameObject("tutorial").AddComponent<ActionHelper>().GetUpHero();
			GameFlow.RunUntil(() => State(hero) == "Idle", "the get-up clip's end");
			App.game.currentHero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1);
			GameHost.Frames(2);
			return hero;
		}

		/// <summary>A wolf (the shipped prefab) added as the spawn code adds it.</summary>
		static Enemy_BD Wolf(Vector3 position)
		{
			var lo = App.game.AddToLocation(GameItemManager.CreateGameItem("enemy_wolf"), new Transformation(position, Quaternion.identity));
			GameFlow.RunUntil(() => GameItemObject.GetByLOID(lo.loid), "the wolf");
			return GameItemObject.GetByLOID<Enemy_BD>(lo.loid);
		}

		static void Press(Key key, int frames)
		{
			UInput.SetKey(key, true);
			GameHost.Frames(frames);
			UInput.SetKey(key, false);
			GameHost.Frames(4);
		}

		/// <summary>A left click on the HUD's touch area over a world point, as the event system hands it on.</summary>
		static void Click(Vector3 world)
		{
			var touch = Object.FindObjectOfType<GameTouchProvider>().localTouchProvider.gameObject;
			var p = GameFlow.gameplay.heroCamera.camera.WorldToScreenPoint(world);
			ExecuteEvents.Execute(touch, new PointerEventData(EventSystem.current) { position = p, pointerId = -1 }, ExecuteEvents.pointerDownHandler);
			GameHost.Frames(2);
		}

		static string State(Hero hero)
		{
			var m = Field(typeof(Hero), "m_stateMachine").GetValue(hero);
			return m.GetType().GetProperty("state").GetValue(m).ToString();
		}

		static T Get<T>(object o, string field) { return (T)Field(o.GetType(), field).GetValue(o); }

		static FieldInfo Field(System.Type t, string field)
		{
			for (; t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new System.MissingFieldException(field);
		}
	}
}
