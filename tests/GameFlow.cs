using System;
using System.Reflection;
using rpg;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>The path every in-game job rests on: the start, a new game and a location, as the player takes them.</summary>
	public static class GameFlow
	{
		/// <summary>App's state by name (Initial, GameSaveSync, LoadCleanUpScene, LoadScene, MainMenu, Game, Map, NonGameScene).</summary>
		public static string state { get { return Machine("state").ToString(); } }

		/// <summary>The Game state's Gameplay once play has begun, else null.</summary>
		public static Gameplay gameplay { get { return StateParam("game") as Gameplay; } }

		/// <summary>The Game state's HUD once play has begun, else null.</summary>
		public static HUD hud { get { return StateParam("hud") as HUD; } }

		/// <summary>A fresh host, the start object as player/ makes it, frames until the main menu; returns the menu.</summary>
		public static MainMenu StartToMainMenu()
		{
			GameHost.Reset();
			ResetApp();
			return StartAgain();
		}

		/// <summary>A second start in the same data folder (after Engine.Reset), as a relaunch; returns the menu.</summary>
		public static MainMenu StartAgain()
		{
			Engine.Reset();
			Program.Setup(GameHost.root);
			ResetApp();
			new GameObject("startup").AddComponent<Startup>();
			// the start's frames at the engine's pace, as the downloads it begins run in real time
			RunUntil(() => { System.Threading.Thread.Sleep(33); return state == "MainMenu"; }, "the main menu");
			return UnityEngine.Object.FindObjectOfType<MainMenu>();
		}

		/// <summary>From the main menu: the "new game" slot (the last single slot) → intro → the intro's LoadTutorial → tutorial play.</summary>
		public static rpg.gameobject.Hero NewGame()
		{
			var slots = Slots(UnityEngine.Object.FindObjectOfType<MainMenu>());
			slots.GetChild(slots.childCount - 1).GetComponent<GameSlot>().UI_OnButton();
			RunUntil(() => state == "NonGameScene" && SceneManager.GetActiveScene().name == "intro", "the intro");
			UnityEngine.Object.FindObjectOfType<Intro>().gameObject.AddComponent<ActionHelper>().LoadTutorial();
			return WaitForPlay("level_tutorial_v2");
		}

		/// <summary>App.LoadLevel(level, enter) from play, frames until play begins there.</summary>
		public static rpg.gameobject.Hero EnterLocation(string level, string enter = null)
		{
			App.LoadLevel(level, enter);
			return WaitForPlay(level);
		}

		/// <summary>Frames until the Game state has made Gameplay and the HUD in the given scene; returns the hero.</summary>
		public static rpg.gameobject.Hero WaitForPlay(string level)
		{
			RunUntil(() => state == "Game" && StateParam("state").ToString() == "Game" && SceneManager.GetActiveScene().name == level, level);
			Assert.NotNull(gameplay.hero);
			return gameplay.hero;
		}

		/// <summary>The menu's single-game slot list (_SingleGames): the saves in order, then "new game".</summary>
		public static Transform Slots(MainMenu menu)
		{
			return (Transform)typeof(MainMenu).GetField("_SingleGames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
		}

		public static void RunUntil(Func<bool> done, string what, int max = 2000)
		{
			for (int i = 0; i < max && !done() && Engine.running; i++) Engine.Frame(1f / 30f);
			Assert.True(done(), "did not reach " + what + " (App state " + state + ", scene " + SceneManager.GetActiveScene().name + ")");
		}

		/// <summary>App, the cloud save and the input keep their state in statics: back to the initial state, as a fresh process.</summary>
		static void ResetApp()
		{
			foreach (var t in new[] { typeof(App), typeof(pellavel.GameSave) })
				foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
					if (!f.IsLiteral) f.SetValue(null, f.Name != "m_stateMachine" ? null : Activator.CreateInstance(f.FieldType, Enum.ToObject(f.FieldType.GetGenericArguments()[0], 0), typeof(App)));
			rpg.game.QHEvents.sendEvent = null;
			// the input actions are made once a process: a relaunch here makes them again
			((System.Collections.IDictionary)typeof(pellavel.input.Input).GetField("m_actions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		}

		static object Machine(string property)
		{
			var m = typeof(App).GetField("m_stateMachine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return m.GetType().GetProperty(property).GetValue(m);
		}

		static object StateParam(string field)
		{
			var m = typeof(App).GetField("m_stateMachine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			var p = m.GetType().GetField("m_param", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
			var f = p == null ? null : p.GetType().GetField(field);
			return f == null ? null : f.GetValue(p);
		}
	}
}
