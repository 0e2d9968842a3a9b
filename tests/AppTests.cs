/*
 * Drives the game's App through its start, new game, continue, level load, pause menu and quit,
 * using GameFlow and GameHost to run frames. Private state is read by reflection: non-public
 * instance fields, and App's static currentSaveName and GAME_SAVE_NAME. The save archive is found
 * by its file name under the persistent data folder, and its zip entries are listed. Each test
 * begins with StartToMainMenu, which resets the host and App's statics. StartAgain relaunches in
 * the same data folder, so a test can check what the previous run saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using rpg;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>App's own jobs: the start, a new or saved game, a location change, the pause menu, quitting.</summary>
	public class AppTests
	{
		/// <summary>
		/// Looks only at fields declared on the object's runtime type; a field inherited from a
		/// base class makes GetField return null, and GetValue then throws.
		/// </summary>
		static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

		static string SaveName() { return (string)typeof(App).GetProperty("currentSaveName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

		/// <summary>The save archive as the cloud holds it (null before the first save).</summary>
		static byte[] Archive()
		{
			// GAME_SAVE_NAME is used as a search pattern across every subfolder; when several
			// files match, only f[0] is read.
			var f = Directory.GetFiles(Application.persistentDataPath, (string)typeof(App).GetField("GAME_SAVE_NAME", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), SearchOption.AllDirectories);
			return f.Length == 0 ? null : File.ReadAllBytes(f[0]);
		}

		static string[] ArchiveEntries()
		{
			// Needs a save to exist: when Archive returns null, the MemoryStream constructor
			// throws ArgumentNullException.
			using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(Archive()))) return zip.EntryFileNames.ToArray();
		}

		static string SlotText(Transform slots, int i) { return ((Text)Field(slots.GetChild(i).GetComponent<GameSlot>(), "_Text")).text; }

		/// <summary>
		/// Two frames down let the input polling see the key held; two frames up let it see the
		/// release before the next assertion.
		/// </summary>
		static void Press(KeyCode key)
		{
			UnityEngine.Input.SetKey(key, true);
			GameHost.Frames(2);
			UnityEngine.Input.SetKey(key, false);
			GameHost.Frames(2);
		}

		[Fact]
		public void TheStart_ReachesTheMainMenu_AndTheNextStartReadsTheSettingsItSaved()
		{
			var menu = GameFlow.StartToMainMenu();
			Assert.Equal("MainMenu", GameFlow.state);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Sound.soundVolume = 0.3f;
			menu.UI_Exit();
			Assert.Contains(ArchiveEntries(), e => e.StartsWith("account/settings"));

			// The static is changed before the relaunch, so the 0.3 below can only come from the
			// settings that StartAgain loads.
			Sound.soundVolume = 0.9f;
			GameFlow.StartAgain();
			Assert.Equal("MainMenu", GameFlow.state);
			Assert.Equal(0.3f, Sound.soundVolume);
		}

		[Fact]
		public void NewGame_TakesTheLowestFreeSlot_WithANewHero_ThroughTheIntroToTheTutorial()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			var hero = App.game.currentHero;
			Assert.Equal("hero_incognito", hero.itemID);
			// A new hero starts at 70% of max health; for example, a maxHealth of 100 gives 70,
			// compared to 3 decimal places.
			Assert.Equal(hero.maxHealth * 0.7f, hero.health, 3);
			Assert.Equal("0", SaveName());

			GameFlow.EnterLocation("level_camp");	// the first save fills slot 0
			GameFlow.hud.Exit();
			GameFlow.RunUntil(() => GameFlow.state == "MainMenu", "the main menu");
			GameFlow.NewGame();
			Assert.Equal("1", SaveName());
		}

		[Fact]
		public void Continue_ListsTheSaveAsLevelAndDate_AndLoadsItsLocation()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			GameFlow.EnterLocation("level_camp");
			var level = App.game.currentHero.level;
			var health = App.game.currentHero.health;

			var menu = GameFlow.StartAgain();
			var slots = GameFlow.Slots(menu);
			// One save fills slot 0, and the "new game" slot always comes last, which makes two
			// children.
			Assert.Equal(2, slots.childCount);
			Assert.StartsWith(Localization.GetUIText("Lv.") + level + " [", SlotText(slots, 0));
			// The master runs SavePatcher on the way; neither patch's conditions are in this save, so it stays as written.
			slots.GetChild(0).GetComponent<GameSlot>().UI_OnButton();
			GameFlow.WaitForPlay("level_camp");
			Assert.Equal("0", SaveName());
			Assert.Equal(health, App.game.currentHero.health);
			Assert.Equal(App.gameVersion.ToString(), App.GetSaveInfo(0).gameVersion.ToString());
		}

		[Fact]
		public void Quit_FromTheMainMenu_SavesTheSettingsAndEndsTheLoop()
		{
			var menu = GameFlow.StartToMainMenu();
			// A fresh data folder holds no archive until the menu's exit writes the settings.
			Assert.Null(Archive());
			menu.UI_Exit();
			Assert.NotNull(Archive());
			Assert.False(Engine.running);
		}

		[Fact]
		public void LoadLevel_SavesTheChange_GoesThroughTheEmptyScene_AndPlaysAtTheEntry()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			Assert.False(App.HasSave(0));
			App.LoadLevel("level_camp", "npc_elder");
			Assert.True(App.HasSave(0));
			Assert.Equal("level_camp", App.game.currentLocationID);
			// LoadLevel saves before it leaves, so the tutorial's location state is stored next to
			// the new save.
			Assert.NotNull(App.LoadLocationState("level_tutorial_v2"));
			GameHost.Frames(1);
			// One frame after LoadLevel, the empty scene is active while the target scene is still
			// loading.
			Assert.Equal("empty", SceneManager.GetActiveScene().name);

			var hero = GameFlow.WaitForPlay("level_camp");
			Assert.Equal("level_tutorial_v2", App.game.previousLocationID);
			Assert.Equal(new Vector3(3, 0, 4), hero.transform.position);
		}

		[Fact]
		public void PauseMenu_OffersTheCampOnlyOnceOpen_Resumes_AndExitsToTheMenuWithoutSaving()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			GameFlow.EnterLocation("level_camp");	// the tutorial hides the HUD, and so the pause menu, until the shovel is taken
			var hud = GameFlow.hud;
			var pause = (PauseWindow)Field(hud, "_PauseWindow");
			var goCamp = (Button)Field(pause, "_GoCamp");

			App.game.gameVariables.GetLevelVariables("level_camp").SetVariable_Bool("sys_open", false);	// the tutorial's quest opens it
			Press(KeyCode.Escape);
			Assert.True(pause.open);
			Assert.True(hud.paused);
			Assert.True(goCamp.gameObject.activeSelf);	// the master
			// While sys_open is false, the camp button is shown but cannot be pressed.
			Assert.False(goCamp.interactable);
			Press(KeyCode.Escape);
			Assert.False(pause.open);
			Assert.False(hud.paused);

			App.game.gameVariables.OpenLevel("level_camp");
			Press(KeyCode.Escape);
			Assert.True(goCamp.interactable);

			// Comparing the bytes before and after shows that leaving through the HUD wrote
			// nothing to the archive.
			var saved = Archive();
			hud.Exit();
			GameFlow.RunUntil(() => GameFlow.state == "MainMenu", "the main menu");
			Assert.Equal(saved, Archive());
		}

		[Fact]
		public void ErrorPaths_FirstRunWithoutASave_AMissingSlot_AndAnEmptyLocationName()
		{
			// First run: no archive, default settings, only the "new game" slot.
			var menu = GameFlow.StartToMainMenu();
			Assert.Null(Archive());
			Assert.Equal(1, GameFlow.Slots(menu).childCount);
			Assert.Equal("english", Localization.currentLanguage);

			// A slot whose save is gone starts a new game in the lowest free slot.
			menu.GetType().GetMethod("PlaySave_Single", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { 3 });
			GameFlow.RunUntil(() => SceneManager.GetActiveScene().name == "intro", "the intro");
			Assert.Equal("0", SaveName());

			// No location name: LoadLevel does nothing.
			App.LoadTutorial();
			GameFlow.WaitForPlay("level_tutorial_v2");
			App.LoadLevel("", null);
			App.LoadLevel(null, null);
			GameHost.Frames(5);
			Assert.Equal("Game", GameFlow.state);
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
			// Empty and null names change neither the location nor the saves.
			Assert.False(App.HasSave(0));
		}
	}
}
