using System.Collections.Generic;
using System.Reflection;
using rpg;
using rpg.game;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Job 31 "Achievements and stats" (Steamworks stand-in) and job 32 "Analytics". The cloud save written and read
	/// back on the next start is AppTests' start test.</summary>
	public class StatsTests
	{
		[Fact]
		public void WolfKillsAndAQuestsAchievementNode_ReachSteamStatsAndAchievements_TheFifthKillUnlocks()
		{
			GameFlow.StartToMainMenu();
			var hero = GameFlow.NewGame();
			UnityEngine.Object.FindObjectOfType<LevelBase>().Spawn();	// as the master on entering from the map
			GameHost.Frames(40);	// past the spawned wolf's immunity
			var wolf = App.game.location.GetObject(App.game.location.GetBehavior<rpg.location.Spawn>("spawn_1").spawnedLOID);
			QHEvents.SendA2A_Hit(hero.loid, new QHEvents.HitParams { target = wolf.loid, damage = 1000, damageType = DamageType.Attack });
			QHEvents.SendM2A_CompleteAchievement("ACH_LIGHT_TORCH");	// as CompleteAchievementNode
			GameHost.Frames(10);
			bool torch, wolves;
			int kills;
			SteamUserStats.GetAchievement("ACH_LIGHT_TORCH", out torch);
			SteamUserStats.GetAchievement("ACH_KILL_WOLF", out wolves);
			SteamUserStats.GetStat("stat_kill_wolf", out kills);	// ACH_KILL_WOLF (5 kills) is backed by this stat
			Assert.True(torch);
			Assert.False(wolves);
			Assert.Equal(1, kills);

			// four more wolves: the fifth kill brings the stat to the achievement's value and Steam unlocks it
			var more = new List<string>();
			for (int i = 0; i < 4; i++) more.Add(App.game.AddToLocation(rpg.gameitem.GameItemManager.CreateGameItem("enemy_wolf"), new Transformation(new Vector3(i, 0, 3), Quaternion.identity)).loid);
			GameHost.Frames(40);
			more.ForEach(loid => QHEvents.SendA2A_Hit(hero.loid, new QHEvents.HitParams { target = loid, damage = 1000, damageType = DamageType.Attack }));
			GameHost.Frames(10);
			SteamUserStats.GetAchievement("ACH_KILL_WOLF", out wolves);
			SteamUserStats.GetStat("stat_kill_wolf", out kills);
			Assert.Equal(5, kills);
			Assert.True(wolves);
		}

		/// <summary>Job 32: what STAT sends reaches the engine's Analytics (its stand-in logs each event with its data).</summary>
		[Fact]
		public void LocationEnterASpentPointAndAQuestVariable_ReachAnalyticsWithTheirData()
		{
			var log = GameHost.Log(() =>
			{
				GameFlow.StartToMainMenu();
				var item = GameFlow.NewGame().hero;
				QHEvents.SendM2A_AddExperience(item.instanceID, 120);
				GameHost.Frames(2);
				((rpg.ui.UISkills)typeof(rpg.ui.HUD).GetField("_Skills", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameFlow.hud)).UsePoint_Damage();
				GameHost.Frames(2);

				GameEvents.Clear();
				STAT.InitEvents();	// nothing in the game calls it
				// the quest's VariableNode sends M2M_SetQuestVariable
				GameEvents.SendEvent(null, QHEventType.M2M_SetQuestVariable, new QHEvents.SetQuestVariableParams { variable = "met_elder", value = "1" });
				GameEvents.SendAllEvents();
				GameEvents.Clear();
			});
			Assert.Contains("Analytics: QH_location_enter location=level_tutorial_v2, heroLevel=1", log);
			Assert.Contains("Analytics: QH_hero_usepoint parameter=damage, heroLevel=2", log);
			Assert.Contains("Analytics: QH_quest_variable name=met_elder, value=1", log);
		}
	}
}
