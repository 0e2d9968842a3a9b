// The host's part: points the engine stand-in at the game's data, names the scenes' root components,
// creates the start object and runs frames.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	static readonly string[] s_scenes = {
		"startup", "empty", "MainMenu", "intro", "level_tutorial_v2", "level_camp", "level_map", "level_smith",
		"level_smith_dungeon", "level_random_1", "level_road_encounter_1", "level_road_treasure_1"
	};

	/// <summary>Points the engine stand-in at the game's data under root and names the scenes and their roots.</summary>
	public static void Setup(string root)
	{
		Engine.resourcesPath = Path.Combine(root, "src", "Resources");
		Engine.buildScenes = s_scenes.Select(s => "Assets/Scenes/" + s + ".unity").ToArray();
		Engine.sceneRoots = SceneRoots;
	}

	static int Main(string[] args)
	{
		var root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
		if (root == null) { Console.Error.WriteLine("src/Resources not found"); return 1; }
		Setup(root);

		new GameObject("startup").AddComponent<rpg.Startup>();
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		for (int i = 0; i < frames && Engine.running; i++)
			Engine.Frame(1f / 60f);
		// Leaves as a player does, by the main menu's Exit (it saves the settings), else by quitting.
		var menu = UnityEngine.Object.FindObjectOfType<rpg.ui.MainMenu>();
		if (menu && Engine.running) menu.UI_Exit(); else Application.Quit();
		Debug.Log("player: " + Time.frameCount + " frames, last scene " + SceneManager.GetActiveScene().name);
		return 0;
	}

	/// <summary>The folder holding src/Resources: dir or the nearest one above it.</summary>
	public static string FindRoot(string dir)
	{
		for (; dir != null; dir = Path.GetDirectoryName(dir))
			if (Directory.Exists(Path.Combine(dir, "src", "Resources"))) return dir;
		return null;
	}

	static Type[] SceneRoots(string scene)
	{
		if (scene == "MainMenu") return new[] { typeof(rpg.ui.MainMenu) };
		if (scene == "intro") return new[] { typeof(rpg.ui.Intro) };
		if (scene == "level_map") return new[] { typeof(rpg.Level_Map) };
		if (scene.StartsWith("level_random_")) return new[] { typeof(rpg.Level_DunGen) };
		if (scene.StartsWith("level_")) return new[] { typeof(rpg.Level) };
		return new Type[0];
	}
}
