/*
 * Runs the game's whole application lifecycle as one static class: startup, a save download, then
 * a state machine that loads scenes and runs the main menu, world map, gameplay and cutscene
 * states. Init prepares the subsystems and waits for the cloud save, then Reinit builds the save
 * archive providers, settings and input before opening the main menu. Every level change goes
 * through LoadLevel, then ChangeLocation and Save, then the LoadCleanUpScene, LoadScene and
 * Map/Game/MainMenu/NonGameScene states. All save slots, settings and social data are paths inside
 * one zip archive, which is always written back whole under GAME_SAVE_NAME. In co-op, the master
 * saves the full game, while other players read and write through an in-memory provider.
 */
using pellavel;
using pellavel.unity;
using rpg;
using rpg.game;
using rpg.questsystem;
using rpg.gameobject;
using rpg.ui;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using rpg.gameitem;
using Hero = rpg.gameitem.Hero;
using UnityEngine;
using System.Threading;
using UnityEngine.SceneManagement;
using rpg.bd;
using DunGen;

/// <summary>
/// All state is static, so Init must run before any other member is used, because most of them
/// reach through m_server, m_dataProvider or m_game.
/// </summary>
public class App
{	
	/// <summary>
	/// Holds the downloaded save bytes until GameSaveSync_Update hands them to Reinit and drops
	/// them.
	/// </summary>
	private static GameSaveData m_gameSaveData;
	/// <summary>
	/// Set to Loading before GameSave.Init, so the sync state waits instead of opening an empty
	/// archive at once.
	/// </summary>
	private static GameSaveDataState m_gameSaveDataState = GameSaveDataState.None;

	private static rpg.game.Game m_game;
	/// <summary>
	/// The single archive behind every save, settings and social path; its Save() output is what
	/// GameSave persists.
	/// </summary>
	private static DataProvider_Zip m_zipProvider;
	/// <summary>
	/// Serializing view over m_zipProvider that all typed loads and saves go through.
	/// </summary>
	private static DataProvider<string> m_dataProvider;
	/// <summary>
	/// Set only for a co-op session loaded from received data; StartSingle and StartCoop clear it,
	/// and CurrentSave_* use it when this client is not master.
	/// </summary>
	private static DataProvider_Temp m_coopDataProvider;
	private static rpg.Social m_social;
	/// <summary>
	/// Replaced in Init by the cached file, which can be null until the download finishes in
	/// OnEndFrame.
	/// </summary>
	private static ServerConfigData m_serverConfigData = new ServerConfigData();

	private static DataSerializer_Json m_serializer;
	/// <summary>
	/// Polled in OnEndFrame, then disposed and set to null once done, so each download completes at
	/// most once per run.
	/// </summary>
	private static JsonObjectDownloader<ServerConfigData> m_configDownloader;
	private static WWW m_changeLogDownloader;

	private static bool m_paused = false;
	private static bool m_backButtonPressed = false;
	/// <summary>
	/// Created with typeof(App), and the X_Enter/X_Update/X_Leave methods below are not called
	/// directly in this class. They are bound to states through it, so their names must keep that
	/// pattern.
	/// </summary>
	private static StateMachine<State> m_stateMachine = new StateMachine<State>(State.Initial, typeof(App));

	private static Settings m_settings;
	private static PUNServer m_server;
	private static Coop m_coop;

	public static rpg.GameVersion gameVersion { get; private set; }

	public static Game game { get { return m_game; } }
	public static rpg.Social social { get { return m_social; } }
	public static ServerConfigData serverConfigData { get { return m_serverConfigData; } }
	public static string serverChangelog { get; private set; }
	public static PUNServer server { get { return m_server; } }
	/// <summary>
	/// Reads m_server, so it is valid only after Init has created the server component.
	/// </summary>
	public static bool isMaster { get { return m_server.isMaster; } }
	public static Coop coop { get { return m_coop; } }
	public static bool isCoop { get { return m_coop != null; } }
	public static bool isMultiplayer { get { return m_coop != null; } }
	/// <summary>
	/// True from LoadCleanUpScene_Enter until gameplay starts in Game_Update; after that it follows
	/// whether the HUD is showing UI.
	/// </summary>
	public static bool lockHeroControl { get; private set; }
	public static ISettings settings { get { return m_settings; } }

	private const string CONFIG_URL = "http://game-config.example/quest_hunter_config_steam.json";
	private const string CHANGELOG_URL = "http://game-config.example/quest_hunter_changelog.txt";
	private const string TIME_SERVER_URL = "http://google.com";

	private const string PP = "";
	private const string KP = "";

	/// <summary>
	/// Name of the one cloud save blob that holds the whole archive.
	/// </summary>
	private const string GAME_SAVE_NAME = "quest_hunter_save";
	
	/// <summary>
	/// Per-slot entries sit under "saves/&lt;index&gt;/", while the account/ paths are shared by
	/// all slots.
	/// </summary>
	private const string GAME_SUBPATH = "game";
	private const string HERO_SUBPATH = "hero";
	private const string SAVE_INFO_SUBPATH = "info";
	private const string SOCIAL_SUBPATH = "account/social";
	private const string SETTINGS_SUBPATH = "account/settings";
	private const string CUSTOM_DATA_SUBPATH = "account/custom/";
	private const string SERVER_CONFIG_PATH = "sconfig";
	private const string CHANGELOG_PATH = "changelog";

	public static Steamworks.AppId_t QUEST_HUNTER_STEAM_ID = new Steamworks.AppId_t(0u);
	
	#region Interfaces

	public interface IGameSaveInfo
	{
		GameVersion gameVersion { get; }
		DateTime saveTime { get; }
		int heroLevel { get; }
	}

	public interface IGraphics
	{
		bool effects { get; set; }
		bool fullscreen { get; set; }
		bool vsynk { get; set; }
		bool antiAliasing { get; set; }		
	}
	public interface ISettings
	{
		string playerName { get; }
		IGraphics graphics { get; }

		void SetPlayerName(string name);
	}

	#endregion Interfaces

	/// <summary>
	/// The usual flow is Initial, then GameSaveSync, MainMenu through LoadCleanUpScene and
	/// LoadScene, and then Game, Map or NonGameScene, each reached again through LoadCleanUpScene.
	/// </summary>
	private enum State
	{
		Initial,
		GameSaveSync,
		LoadCleanUpScene,
		LoadScene,
		MainMenu,
		Game,
		Map,
		NonGameScene
	}

	#region Server config data

	[DataContract]
	public class ServerConfigData
	{
		[DataMember]
		public News news;

		[DataContract]
		public class News
		{
			[DataMember]
			public int newsNumber;
			[DataMember]
			public bool autoOpen;
			[DataMember]
			public Item[] items;

			[DataContract]
			public class Item
			{
				[DataMember]
				public Dictionary<string, Localization> localizations;

				[DataContract]
				public class Localization
				{
					[DataMember]
					public string text;
					[DataMember]
					public string url;
				}
			}
		}
	}
	#endregion

	#region Game save download

	private class GameSaveData
	{
		public byte[] data;
	}

	private enum GameSaveDataState
	{
		None,
		Loading,
		Loaded,
		Error
	}

	#endregion

	#region States

	#region Scene params

	/// <summary>
	/// Carries a target scene, the state to enter once it is active, and the loading screen shown
	/// meanwhile.
	/// </summary>
	private class SceneParams
	{
		public const float MIN_LOADING_DURATION = 2f;

		public string sceneName;
		public State state;
		public Loading loading;
		public double startLoadingTime;

		/// <summary>
		/// With startLoadingTime 10.0 this becomes true once real time passes 12.0.
		/// </summary>
		public bool minLoadingDurationElapsed { get { return startLoadingTime + MIN_LOADING_DURATION < GameTime.realTime; } }

		public SceneParams(string _sceneName, State _state)
		{
			sceneName = _sceneName;
			state = _state;
			startLoadingTime = GameTime.realTime;
		}
	}

	#endregion

	#region GameSaveSync state

	/// <summary>
	/// Uses Unity's real time since startup, because GameTime is not yet being driven usefully
	/// before the first state runs.
	/// </summary>
	private class GameSaveSyncParam
	{
		public float startTime;
	}

	#endregion

	#region LoadCleanUpScene state

	private class LoadCleanUpSceneParams
	{
		public SceneParams param;
	}

	#endregion

	#region LoadScene state

	private class LoadSceneParams
	{
		public SceneParams param;
	}

	#endregion

	#region MainMenu state

	private class MainMenuParams
	{
		public MainMenu menu;
		public Loading loading;
	}

	#endregion

	#region Game state

	/// <summary>
	/// Game state data. WaitForGame holds the loading screen until the level, dungeon and co-op
	/// peers are ready, and then gameplay objects are created and the state moves to Game.
	/// </summary>
	private class GameParams
	{
		public enum State
		{
			WaitForGame,
			Game
		}
		public LevelBase level;
		public Level_DunGen dunGen;
		/// <summary>
		/// Set when a random co-op level has no save yet; the level is announced to peers only
		/// after generation, so they get the generated layout.
		/// </summary>
		public bool callLoadLevel;
		/// <summary>
		/// Guards the one-time save made after dungeon generation.
		/// </summary>
		public bool saved;
		public Gameplay game;
		public HUD hud;
		public Loading loading;
		public double startTime;
		public State state;

		/// <summary>
		/// Makes coop.OnLocationLoaded fire once, even though WaitForGame repeats for several
		/// frames.
		/// </summary>
		public bool coopLoadedCalled;
	}

	#endregion

	#region Map state

	private class MapParams
	{
		public Level_Map level;
		public Map map;
		public Loading loading;
	}

	#endregion

	#region NonGameScene state

	private class NonGameSceneParams
	{
		public SceneParams sceneParams;
	}

	#endregion

	#endregion

	#region Settings

	/// <summary>
	/// Serialized to account/settings; fields missing from an older file keep the defaults set
	/// here.
	/// </summary>
	[DataContract]
	private class Settings : ISettings
	{
		[DataMember]
		public string langCode;
		[DataMember]
		public float soundVolume = 0.9f;
		[DataMember]
		public float musicVolume = 0.9f;
		[DataMember]
		public GameInput.State input;
		[DataMember]
		public Graphics graphics = new Graphics();

        [DataMember]
        public string playerID { get; set; }

		[DataMember]
		public string playerName { get; set; }

		/// <summary>
		/// Exposes the concrete Graphics object through the read-only interface, so callers can
		/// change flags but not replace it.
		/// </summary>
		IGraphics ISettings.graphics { get { return graphics; } }

		public void SetPlayerName(string name)
		{
			playerName = name;
		}

		[DataContract]
		public class Graphics : IGraphics
		{
			[DataMember]
			public int width;
			[DataMember]
			public int height;

			[DataMember]
			public bool fullscreen { get; set; }
			[DataMember]
			public bool vsynk { get; set; }
			[DataMember]
			public bool antiAliasing { get; set; }
			[DataMember]
			public bool effects { get; set; }	
		}
	}

	#endregion

	#region Save info
	/// <summary>
	/// Written beside each slot's hero so the menu can show a slot without loading the whole game.
	/// </summary>
	[DataContract]
	private class GameSaveInfo : IGameSaveInfo
	{
		[DataMember]
		public GameVersion gameVersion { get; set; }
		[DataMember]
		public long timeTics { get; set; }
		[DataMember]
		public int heroLevel { get; set; }


		/// <summary>
		/// Ticks come from DateTime.Now in SaveGameInfo, so this is local time.
		/// </summary>
		DateTime IGameSaveInfo.saveTime { get { return new DateTime(timeTics); } }
	}

	#endregion

	/// <summary>
	/// Initiates application.
	/// </summary>
	public static void Init()
	{
		// Makes Init run once: after the first call the machine has left Initial, and later calls
		// return.
		if (m_stateMachine.state != State.Initial)
			return;

		gameVersion = new GameVersion(UnityEngine.Application.version);
			   
		m_serverConfigData = LoadServerConfig();
		m_configDownloader = new JsonObjectDownloader<ServerConfigData>(CONFIG_URL);
		m_changeLogDownloader = new WWW(CHANGELOG_URL);

		m_stateMachine.allowAllTransitions = true;

		STAT.Init();
		
		DungeonGenerator.DoorEpsilon=0.2f;
		
		var steamManager = new GameObject("@SteamManager");
		steamManager.AddComponent<SteamManager>();
		// Without a Steam session the application quits, and the rest of Init is skipped.
		if (!SteamManager.Initialized) {
			Application.Quit();
			return;
		}
		GameObject.DontDestroyOnLoad(steamManager);
		
		Layers.Init();
		NavMeshAreas.Init();
		NavMeshHelpers.Init();
		EnemyAnimationNames.Init();
		GameParamManager.Init();
		GameItemManager.Init(UniqueIDGenerator.GenerateID);

		rpg.Shop.Init();
		pellavel.utils.Locale.Init();
		GlobalParams.Init();
		rpg.game.Shop.SetShopItems("smith", GlobalParams.shop.smithItems);
		rpg.game.Shop.SetShopItems("huckster", GlobalParams.shop.hucksterItems);
		rpg.game.Shop.SetShopItems("worker", GlobalParams.shop.workerItems);
		rpg.game.Shop.SetShopItems("boiler", GlobalParams.shop.boilerItems);

		// Marked Loading before GameSave.Init starts, because its callback may change the state to
		// Error or start CheckForNewGameSave.
		m_gameSaveDataState = GameSaveDataState.Loading;
		GameSave.Init(success => {
			if (!success) {
				m_gameSaveDataState = GameSaveDataState.Error;
			} else {
				CheckForNewGameSave();
			}
		}, (a, b) => {
			// resolve conflict
			return false;
		});
		
		Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;
		Shaders.Init();
		Sound.Init(GlobalParams.sound.mixer);


		m_serializer = new DataSerializer_Json();

		ResourceHelper.Create<Main>("Core/Main");
		Shader.WarmupAllShaders();

		var obj = new GameObject("@PUNServer");
		m_server = obj.AddComponent<PUNServer>();
		m_server.Init(gameVersion.networkVersion);

		QHEvents.sendEvent += m_server.SendGameEvent;

		// Must come last: Reinit, reached from the sync state, uses m_server and m_serializer,
		// which are created above.
		GameSaveSync();
	}
	
	#region Language

	/// <summary>
	/// Loads a font named after the language code; the listed languages fall back to Russian texts.
	/// It stores the code in m_settings, so it needs the settings Reinit creates.
	/// </summary>
	private static void SetLanguageInt(string language)
	{
		var langFont = UnityEngine.Resources.Load<Font>("Game/Fonts/" + language);
		var langFallback = new Dictionary<string, string> {
			{"uk", "ru"},
			{"ua", "ru"},
			{"et", "ru"},
			{"lv", "ru"},
			{"lt", "ru"}
		};
		Localization.Init(language, langFallback, langFont);
		
		m_settings.langCode = language;
	}

	public static void SetLanguage(string language)
	{
		SetLanguageInt(language);
	}

	#endregion

	#region DataProvider

	/// <summary>
	/// Rebuilds the archive from the downloaded bytes, or from null when none arrived, then loads
	/// settings, social data and input, and opens the main menu.
	/// </summary>
	private static void Reinit(byte[] data)
	{
		// The archive password is derived by GetPP from the two constants.
		var pass = GetPP(KP, PP);
		m_zipProvider = new DataProvider_Zip(data, pass);		
		m_dataProvider = new DataProvider<string>(m_zipProvider, m_serializer);

		m_settings = LoadSettings();

		// A missing settings entry gets the defaults below, including the Steam client language.
		if (m_settings == null) {
			m_settings = new Settings();
			m_settings.graphics.fullscreen = true;
			m_settings.graphics.vsynk = true;
			m_settings.graphics.antiAliasing = true;
			m_settings.graphics.effects = true;
            m_settings.langCode = Steamworks.SteamApps.GetCurrentGameLanguage();
		}
		// Each installation keeps one generated playerID, created the first time it is missing and
		// stored with the settings.
		if (string.IsNullOrEmpty(m_settings.playerID)) {
			m_settings.playerID = UniqueIDGenerator.GenerateFullID();
		}

		ApplySettings();

		// The server identity is the Steam ID in hex (for example 255 becomes "FF"), apart from
		// the playerID in settings.
		var playerIDInt = Steamworks.SteamUser.GetSteamID().m_SteamID;		
		var playerID = playerIDInt.ToString("X");
		var playerName = Steamworks.SteamFriends.GetPersonaName();

		m_server.SetPlayerID(playerID);
		m_server.SetPlayerName(playerName);

		var social = m_dataProvider.Load<object>(SOCIAL_SUBPATH);
		m_social = new rpg.Social();
		m_social.Init(social);

		ReinitInput(m_settings.input);
		LoadMainMenu();
	}

	private static void ReinitInput(GameInput.State state)
	{
		var inputProvider = new pellavel.input.Input_InControlProvider();
		inputProvider.Init("Core/InControl");
		pellavel.input.Input.Init(inputProvider);
		GameInput.Init(state);
	}

	/// <summary>
	/// Builds m_game from a slot or co-op provider. Static data (skills, experience, spawns,
	/// location and quest definitions) comes from assets, while location and quest states come from
	/// the save provider.
	/// </summary>
	private static void LoadGame(IDataProviderExt saveProvider)
	{
		// load game
		var gameReader = new DataReader<string>(new AssetDataReader(string.Empty), m_serializer);
		// A slot without a game entry, such as a new save, starts a fresh Game.
		m_game = saveProvider.Load<Game>(GAME_SUBPATH);
		if (m_game == null) {
			m_game = new Game();
		}

		m_game.Init(new Game.InitData {
			gameMode = m_server.isCoop ? GameMode.Coop : GameMode.Single,
			master = m_server.isMaster,
			enemyHealthMultiplier = GlobalParams.game.enemyHealthMultiplier,
			enemyDamageMultiplier = GlobalParams.game.enemyDamageMultiplier,
			skillsData = gameReader.Load<Hero.SkillsData>("Core/HeroSkills"),
			locationProvider = new DataReader<string>(
				new AssetDataReader("Locations/", path => path + ".location"), 
				m_serializer
			),
			questProvider = new DataReader<string>(
				new AssetDataReader("Locations/", path => path + ".quest"), 
				m_serializer
			),
			locationStateProvider = GetLocationStateProvider(saveProvider),
			questStateProvider = GetQuestStateProvider(saveProvider),
			experienceData = gameReader.Load<ExperienceData>("Core/Experience"),
			spawnData = gameReader.Load<SpawnsData>("Core/Spawns"),
			getItemAmount = (heroID, itemID) => {
				// In co-op, amounts for another hero come from that player's synced data, and an
				// unknown player counts as 0.
				if (isCoop && heroID != m_game.currentHeroID) {
					var player = m_coop.GetPlayer(heroID);
					return player != null ? player.GetItemAmount(itemID) : 0;
				} else {
					return m_game.currentHero.backpack.GetAmount(itemID);
				}
			},

			onTakenToHand = (heroID, loid) => {
				// In co-op, picking an object up hands its network ownership to that hero.
				if (isCoop) {
					m_coop.TransferOwnership(loid, heroID);
				}
			},
			storeItems = rpg.Shop.storeItems
		});
		
		var hero = saveProvider.Load<Hero>(HERO_SUBPATH);
		// A new save starts with the default hero at 70% health; for example, maxHealth 100 gives
		// 70.
		if (hero == null) {
			hero = GameItemManager.CreateGameItem<Hero>("hero_incognito");
			hero.SetHealth(hero.maxHealth * 0.7f);
		}
		m_game.SetHero(hero);		
	}

	#endregion

	/// <summary>
	/// Picks the scene for the loaded game. Only the master resolves an empty location to the
	/// tutorial; other clients use the received current location.
	/// </summary>
	private static void LoadCurrentLocation()
	{
		var nextLocationID = game.currentLocationID;
		if (m_server.isMaster) {
			var hasSave = m_game.hasCurrentLocationSave;
			if (!string.IsNullOrEmpty(game.currentLocationID)) {
				nextLocationID = game.currentLocationID;
			} else {
				// In single player a fresh game shows the "intro" scene first, even though the
				// tutorial is already the entered location.
				game.EnterLocation("level_tutorial_v2", null);
				if (!isCoop) {
					nextLocationID = "intro";
				} else {
					nextLocationID = "level_tutorial_v2";
				}
			}
		}

		State nextState;
		// "startup" and "intro" both open the intro scene, "level_map" opens the map, and any
		// other ID is a gameplay level.
		switch (nextLocationID) {
			case "startup":
				nextState = State.NonGameScene;
				nextLocationID = "intro";
				break;
			case "intro":
				nextState = State.NonGameScene;
				break;
			case "level_map":
				nextState = State.Map;
				break;
			default:
				nextState = State.Game;
				break;
		}

		// Levels go through LoadLevel, which also saves and tells co-op peers; the intro skips
		// that step.
		if (nextState == State.Game || nextState == State.Map) {
			LoadLevel(m_game.currentLocationID, m_game.currentEnterID, nextState);
		} else {
			LoadCleanUpScene(new SceneParams(nextLocationID, nextState));
		}
	}
	#region SM loads

	public static void LoadMainMenu()
	{
		LoadCleanUpScene(new SceneParams("MainMenu", State.MainMenu));
	}

	#region Loads
	public static void LoadTutorial()
	{
        LoadCleanUpScene(new SceneParams("level_tutorial_v2", State.Game));
	}

	/// <summary>
	/// Respawning while already in the camp clears the hero's saved position there, so the hero
	/// appears at resurrect_pos.
	/// </summary>
	public static void LoadCamp(bool resurectPoint)
	{
		if (resurectPoint && m_game.currentLocationID == "level_camp") {
			m_game.ClearHeroSavePos(m_game.currentHeroID);
		}
		LoadLevel("level_camp", resurectPoint ? "resurrect_pos" : null, State.Game);
	}

	public static void LoadMap()
	{
		LoadLevel("level_map", null, State.Map);
	}

	public static void LoadLevel(string locationID, string enterID)
	{
		LoadLevel(locationID, enterID, State.Game);
	}

	/// <summary>
	/// Null or empty IDs are ignored. The order matters: the location is changed and saved before
	/// the scene teardown, so the save points at the new location.
	/// </summary>
	private static void LoadLevel(string locationID, string enterID, State state)
	{
		if (!IsSceneNameValid(locationID))
			return;

		var prevLocId = game.currentLocationID;
		ChangeLocation(locationID, enterID);

		Save(false);

		ClearSceneGameObjects();
				
		LoadCleanUpScene(new SceneParams(locationID, state));

		if (isCoop) {
			// A random level with no saved state has not been generated yet, so Game_Update sends
			// it once generation finishes.
			var skipSending = m_game.currentLocationRandom && !m_game.hasCurrentLocationSave;
			if (!skipSending) {
				coop.OnLoadLevel(locationID, enterID);
			}
		}
	}

	#endregion

	#endregion

	#region MonoBehaviour events

	/// <summary>
	/// Per frame: game time, events queued from the last frame, worker-thread callbacks, the
	/// current state, and then network traffic. This way a state's changes are sent in the same
	/// frame.
	/// </summary>
	public static void OnBeginFrame()
	{
		var state = m_stateMachine.state;
		// Passes true whenever the game is paused or not in the Game state.
		pellavel.GameTime.Update(m_paused || state != State.Game);
		AnimatorState.Update();

		// Torch interactions queued by the handler in LoadScene_Enter are saved here, outside the
		// event dispatch. The navmesh is refreshed only when a level is loaded.
		ClientEvents.PopEvents("App", "saveGameTorch", data => {
			SaveCurrentLocationState((string)data);
			Save(false);

			var gameState = m_stateMachine.state;
			if (gameState != State.Game)
				return;

			var gamePar = m_stateMachine.GetCurrentStateParam<GameParams>();
			gamePar.level.UpdateNavMeshAsync();
		});

		ThreadHelper.Run();

		// A failing state update is logged, so network processing and sending below still run this
		// frame.
		try {
			m_stateMachine.ManualUpdate(pellavel.GameTime.gameDeltaTime);
		}
		catch (Exception e) {
			pellavel.LOG.Exception("App", e);
		}

		ProcessMultiplayerEvents();

		if (m_coop != null) {
			m_coop.SendChangedHeroParams();
		}
		m_server.SendEvents();
	}

	/// <summary>
	/// Only the first step gets dt; the rest run with 0 to settle events. For example, (0.016, 3)
	/// gives one 0.016 step and two zero steps, with network events processed after each step.
	/// </summary>
	private static void UpdateGame(float dt, int updateCount = 1)
	{
		for (int i = 0; i < updateCount; i++) {
			m_game.Update(dt);

			ProcessMultiplayerEvents();
			dt = 0;
		}
	}

	private static void ProcessMultiplayerEvents()
	{
		if (m_coop != null) {
			m_coop.ManualUpdate();
		}
		m_server.ProcessEvents();
	}

	/// <summary>
	/// Finishes the background downloads. A valid config or changelog replaces the cached copy on
	/// disk; a failed one leaves the old cache.
	/// </summary>
	public static void OnEndFrame()
	{
		if (m_social != null) {
			m_social.Update();
		}
		var configDownloader = m_configDownloader;
		if (configDownloader != null && configDownloader.Update()) {
			var config = configDownloader.GetObject();
			if (config != null) {
				m_serverConfigData = config;
				SaveServerConfig();
			}
			configDownloader.Dispose();
			m_configDownloader = null;
		}
		if (m_changeLogDownloader != null && m_changeLogDownloader.isDone) {
			if (string.IsNullOrEmpty(m_changeLogDownloader.error)) {
				serverChangelog = m_changeLogDownloader.text;
				SaveServerChangelog();
			}
			m_changeLogDownloader.Dispose();
			m_changeLogDownloader = null;
		}
	}

	public static void OnApplicationPause(bool pause)
	{
	}

	public static void OnApplicationQuit()
	{
	}
		
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void Warning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void Error(string message)
	{
		Debug.LogError(message);
	}

	#endregion

	#region Helpers


	private static void ClearSceneGameObjects()
	{
		var loObject = UnityEngine.Object.FindObjectsOfType<GameItemObject>();
		foreach (var it in loObject) {
			it.Destroy();
		}
	}

	/// <summary>
	/// Only null or empty names are rejected.
	/// </summary>
	private static bool IsSceneNameValid(string name)
	{
		if (string.IsNullOrEmpty(name))
			return false;
		return true;
	}

	/// <summary>
	/// Decodes both hex strings and XORs the bytes into ASCII text; if either fails to decode, the
	/// result is an empty string.
	/// </summary>
	private static string GetPP(string s, string k)
	{
		var keyBytes = pellavel.utils.String.HexStringToByteArray(k);
		var partBytes = pellavel.utils.String.HexStringToByteArray(s);
		if (keyBytes == null || partBytes == null)
			return string.Empty;

		var resultBytes = pellavel.utils.Array.Xor(partBytes, keyBytes);
		return pellavel.utils.String.AsciiBytesToString(resultBytes);
	}

	#endregion

	#region Saves and loads
	
	/// <summary>
	/// Single player still goes through the network layer, in offline mode, so master and co-op
	/// checks work the same way.
	/// </summary>
	public static void StartSingle(int saveIndex)
	{
		m_coopDataProvider = null;
		ReinitServer();
		m_server.Connect(PUNServer.ConnectionType.Offline);

		m_server.CreateGameOffline();

		LoadSave(saveIndex);
	}

	/// <summary>
	/// A joining client brings a hero from the given slot. With -1 and no such hero, a new slot is
	/// created, saved in full and read back; for any other missing slot it returns false. The
	/// master instead loads its own save and then starts co-op.
	/// </summary>
	public static bool StartCoop(int saveIndex)
	{
		m_coopDataProvider = null;
		if (!m_server.isMaster) {
			var hero = LoadHeroFromSave(saveIndex);
			if (hero) {
				// create coop using loaded hero
				currentSaveName = saveIndex.ToString();
			} else {
				if (saveIndex != -1)
					return false;

				LoadSave(saveIndex, () => {
					if (!m_game.currentHero.weapon) {						
						m_game.currentHero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1, -1);
					}
				});
				// Forces the game entry to be written, because this client is not master and Save
				// would otherwise skip it.
				Save(true);

				// LoadSave placed the new game in the first free slot, so that slot number is read
				// back here.
				if (!int.TryParse(currentSaveName, out saveIndex))
					return false;

				hero = LoadHeroFromSave(saveIndex);
				if (!hero)
					return false;
			}
			m_coop = new Coop();
			m_coop.Init(m_server, hero);
		} else {
			// Co-op is created inside the callback, so it exists before LoadCurrentLocation starts
			// loading the scene.
			LoadSave(saveIndex, () => {
				if (!m_game.currentHero.weapon) {
					m_game.currentHero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1, -1);
				}
				
				m_coop = new Coop();
				m_coop.Init(m_server, m_game.currentHero);
			});
		}
		return true;
	}

	/// <summary>
	/// Drops any connection and co-op session; called before each new start and on entering the
	/// main menu.
	/// </summary>
	public static void ReinitServer()
	{
		m_server.Disconnect(null);

		if (m_coop != null) {
			m_coop.Dispose();
			m_coop = null;
		}
	}

	/// <summary>
	/// Used by non-master clients: the hero and game come as serialized text, and extra entries
	/// come as key/value pairs.
	/// </summary>
	public static void Coop_LoadGame(string hero, string game, string[] additionalData)
	{
		var values = new Dictionary<string, string> {
			{HERO_SUBPATH, hero},
			{GAME_SUBPATH, game}
		};

		if (additionalData != null) {
			// Reads the pairs in order, skips empty keys and ignores a trailing odd item; for
			// example, ["a","1","","2","b"] yields only a=1, and a later duplicate key overwrites
			// an earlier one.
			for (int i = 0; i + 1 < additionalData.Length; i+=2) {
				var key = additionalData[i];
				if (string.IsNullOrEmpty(key))
					continue;
				values[key] = additionalData[i + 1];
			}
		}

		m_coopDataProvider = new DataProvider_Temp(values, m_serializer);
		var saveProvider = new DataProvider<string>(m_coopDataProvider, m_serializer);

		LoadGame(saveProvider);
	}

	/// <summary>
	/// Returns false unless a co-op game was loaded. For a level, it stores the received state
	/// where the location-state provider reads it, and then loads the level.
	/// </summary>
	public static bool Coop_LoadLevel(string locationID, string enterID, string locationState)
	{
		if (m_coopDataProvider == null)
			return false;
		if (locationID == "level_map") {
			LoadMap();
		} else {
			m_coopDataProvider.SetData("locations/" + locationID + ".locationstate", locationState);
			LoadLevel(locationID, enterID);
		}
		return true;
	}

	#endregion

	// For save provider
	#region Game save

	private static string currentSaveName { get; set; }	
	/// <summary>
	/// For example, slot "2" maps to "saves/2".
	/// </summary>
	private static string currentSavePath { get { return GetSavePath(currentSaveName); } }

	/// <summary>
	/// A slot counts as existing only if its hero entry is present, for example "saves/0/hero".
	/// </summary>
	public static bool HasSave(int index)
	{
		return m_dataProvider.Exist(GetSavePath(index.ToString()) + "/hero");
	}

	public static void SaveCoop()
	{
		Save(false);
	}

	public static IGameSaveInfo GetSaveInfo(int index)
	{
		if (!HasSave(index))
			return null;
		return m_dataProvider.Load<GameSaveInfo>(GetSavePath(index.ToString()) + "/" + SAVE_INFO_SUBPATH);
	}

	public static Hero LoadHeroFromSave(int index)
	{
		var saveProvider = m_dataProvider.GetSubprovider(GetSavePath(index.ToString()));
		return saveProvider.Load<Hero>(HERO_SUBPATH);
	}

	/// <summary>
	/// Reads the raw state text straight from the archive without the serializer.
	/// </summary>
	public static string LoadLocationState(string locationID)
	{
		return m_zipProvider.Load<string>(
			currentSavePath + "/locations/" + locationID + ".locationstate"
		);
	}

	/// <summary>
	/// Loads an existing slot or starts a new game in the first free slot. The master upgrades
	/// older saves before loading, and onGameLoaded runs before the scene is chosen.
	/// </summary>
	private static void LoadSave(int index, Action onGameLoaded = null)
	{
		IDataProviderExt saveProvider;
		if (HasSave(index)) {
			currentSaveName = index.ToString();
			saveProvider = m_dataProvider.GetSubprovider(currentSavePath);
			if (isMaster) {
				var saveInfo = GetSaveInfo(index);
				if (saveInfo != null) {
					SavePatcher.PatchSave(new SavePatcher.Params {
						gameVersion = saveInfo.gameVersion,
						saveProvider = saveProvider,
						locationStateProvider = GetLocationStateProvider(saveProvider),
						questStateProvider = GetQuestStateProvider(saveProvider),
						onPatchApplied = (gv) => {
							// After a patch, the save info gets the patched version and the old
							// hero level, and the archive is persisted at once.
							SaveGameInfo(gv, saveInfo.heroLevel, saveProvider);
							var gameSaveData = m_zipProvider.Save();
							GameSave.Save(GAME_SAVE_NAME, gameSaveData);
						}
					});
				}
			}
		} else {
			// find free save
			index = 0;
			// For example, with slots 0, 1 and 3 taken, the new game goes to slot 2.
			while (HasSave(index)) {
				index++;
			}

			currentSaveName = index.ToString();
			saveProvider = m_dataProvider.GetSubprovider(currentSavePath);
		}

		LoadGame(saveProvider);

		if (onGameLoaded != null) {
			onGameLoaded();
		}
		LoadCurrentLocation();
	}

	/// <summary>
	/// Custom data is account-wide under account/custom/; empty names are ignored on save and give
	/// default(T) on load.
	/// </summary>
	public static void SaveCustomData<T>(string name, T data)
	{
		if (string.IsNullOrEmpty(name))
			return;
		m_dataProvider.Save(CUSTOM_DATA_SUBPATH + name, data);
	}

	public static T LoadCustomData<T>(string name)
	{
		if (string.IsNullOrEmpty(name))
			return default(T);
		return m_dataProvider.Load<T>(CUSTOM_DATA_SUBPATH + name);
	}

	public static void CurrentSave_SaveCustomData<T>(string path, T data)
	{
		if (string.IsNullOrEmpty(path))
			return;
		// The master uses its current slot; other clients use the co-op temporary data.
		IDataProviderExt saveProvider = isMaster ? m_dataProvider.GetSubprovider(currentSavePath) : m_coopDataProvider;
		saveProvider.Save(path, data);
	}

	public static T CurrentSave_LoadCustomData<T>(string path)
	{
		if (string.IsNullOrEmpty(path))
			return default(T);
		IDataProviderExt saveProvider = isMaster ? m_dataProvider.GetSubprovider(currentSavePath) : m_coopDataProvider;
		return saveProvider.Load<T>(path);
	}

	private static string GetSavePath(string saveName)
	{
		return "saves/" + saveName;
	}

	/// <summary>
	/// Leaving sends the exit event, settles the game and saves the old location's state before
	/// EnterLocation switches location. Doing it later would save the state under the new ID.
	/// </summary>
	private static void ChangeLocation(string newLocationID, string newEnterID)
	{
		if (m_game.currentLocationID != newLocationID) {
			QHEvents.SendM2A_OnLocationExit();
		}

		UpdateGameBeforeSave();
		
		SaveCurrentLocationState();

		// Leaving a random level clears the stored variable parameters of the level being entered,
		// and entering a random level regenerates them.
		if (isMaster && m_game.currentLocationID != newLocationID && rpg.game.Game.IsRandomLevel(m_game.currentLocationID)) {
			Level_DunGen.DeleteGameVariableParams(newLocationID);
		}

		m_game.EnterLocation(newLocationID, newEnterID);

		if (isMaster && rpg.game.Game.IsRandomLevel(newLocationID)) {
			Level_DunGen.UpdateGameVariableParams();
		}
	}

	/// <summary>
	/// Runs 100 zero-time updates so pending events are applied before anything is serialized.
	/// </summary>
	private static void UpdateGameBeforeSave()
	{
		UpdateGame(0, 100);
	}

	/// <summary>
	/// HUD data is saved only while a Game-state level is active and its HUD exists.
	/// </summary>
	private static void SaveLocationSpecific(string locationID)
	{
		var state = m_stateMachine.state;
		if (state != State.Game)
			return;

		var gamePar = m_stateMachine.GetCurrentStateParam<GameParams>(State.Game);
		if (gamePar != null && gamePar.hud) {
			gamePar.hud.Save(locationID);
		}
	}

	private static void SaveServerConfig()
	{
		if (m_serverConfigData == null)
			return;
		pellavel.utils.FileUtils.WriteTextFile(
			pellavel.utils.FileUtils.MakeDataFolderPath(SERVER_CONFIG_PATH),
			Serializer.Serialize(m_serverConfigData)
		);
	}

	private static ServerConfigData LoadServerConfig()
	{
		var json = pellavel.utils.FileUtils.ReadTextFile(pellavel.utils.FileUtils.MakeDataFolderPath(SERVER_CONFIG_PATH));
		if (string.IsNullOrEmpty(json))
			return null;
		return Serializer.Deserialize<ServerConfigData>(json);
	}

	private static void SaveServerChangelog()
	{
		if (string.IsNullOrEmpty(serverChangelog))
			return;
		pellavel.utils.FileUtils.WriteTextFile(pellavel.utils.FileUtils.MakeDataFolderPath(CHANGELOG_PATH), serverChangelog);
	}

	public static string LoadChangelog()
	{
		return pellavel.utils.FileUtils.ReadTextFile(pellavel.utils.FileUtils.MakeDataFolderPath(CHANGELOG_PATH));
	}

	/// <summary>
	/// A torch save passes the hero ID: every hero's save entry is refreshed, and that torch
	/// becomes the resurrect point for co-op heroes.
	/// </summary>
	private static void SaveCurrentLocationState(string heroID = null)
	{
		if (!string.IsNullOrEmpty(heroID)) {
			// update saves for other heroes
			m_game.heroes.ForEach(h => m_game.UpdateSave(h.instanceID, true));

			// override current resurect point for coop heroes
			m_game.OverrideResurrectPoint(heroID);
		}

		m_game.SaveCurrentLocationState();
		SaveLocationSpecific(m_game.currentLocationID);
	}

	private static void SaveGameInfo(GameVersion gameVersion, int heroLevel, IDataProviderExt saveProvider)
	{
		var saveInfo = new GameSaveInfo {
			gameVersion = gameVersion,
			timeTics = DateTime.Now.Ticks,
			heroLevel = heroLevel
		};

		saveProvider.Save(SAVE_INFO_SUBPATH, saveInfo);
	}

	/// <summary>
	/// Writes social data, the current slot's hero and info, and the game itself only on the master
	/// or when forced, then persists the archive. Any failure is logged, and the cloud save is then
	/// not written.
	/// </summary>
	private static void Save(bool forceSaveGame = false)
	{
		byte[] gameSaveData;

		try {
			m_dataProvider.Save(SOCIAL_SUBPATH, m_social.GetState());

			var saveProvider = m_dataProvider.GetSubprovider(currentSavePath);

			saveProvider.Save(HERO_SUBPATH, m_game.currentHero);
			SaveGameInfo(gameVersion, game.currentHero.level, saveProvider);


			if (isMaster || forceSaveGame) {
				saveProvider.Save(GAME_SUBPATH, m_game);
			}

			gameSaveData = m_zipProvider.Save();

		}
		catch (Exception e) {
			pellavel.LOG.Exception("SAVE", e);
			return;
		}

		GameSave.Save(GAME_SAVE_NAME, gameSaveData);
	}

	/// <summary>
	/// Both state providers use the slot's "locations" folder and differ only by extension, for
	/// example level_camp.locationstate versus level_camp.queststate.
	/// </summary>
	private static IDataProvider GetLocationStateProvider(IDataProviderExt saveProvider)
	{
		return saveProvider.GetSubprovider("locations", path => path + ".locationstate");
	}

	private static IDataProvider GetQuestStateProvider(IDataProviderExt saveProvider)
	{
		return saveProvider.GetSubprovider("locations", path => path + ".queststate");
	}
	
	private static void DropNewGameSave()
	{
		m_gameSaveData = null;
	}

	/// <summary>
	/// Clears any earlier bytes, then requests the cloud save; the callback sets Loaded with data,
	/// or Error.
	/// </summary>
	private static void CheckForNewGameSave()
	{
		DropNewGameSave();

		m_gameSaveDataState = GameSaveDataState.Loading;
		GameSave.Load(GAME_SAVE_NAME, (data, error, errorDesc) => {
			if (error) {
				m_gameSaveData = null;
				m_gameSaveDataState = GameSaveDataState.Error;
			} else {
				m_gameSaveDataState = GameSaveDataState.Loaded;
				m_gameSaveData = new GameSaveData();
				m_gameSaveData.data = data;
			}
		});
	}
	#endregion

	#region GameSaveSync state

	private static void GameSaveSync()
	{
		var param = new GameSaveSyncParam();
		param.startTime = Time.realtimeSinceStartup;
		m_stateMachine.SetState(State.GameSaveSync, param);
	}

	/// <summary>
	/// None keeps waiting. Loading waits up to 4 seconds and then goes on without data. Error goes
	/// on without data, and Loaded passes the bytes once and drops them.
	/// </summary>
	private static void GameSaveSync_Update(float dt, GameSaveSyncParam p)
	{		
		byte[] data = null;
		switch (m_gameSaveDataState) {
			case GameSaveDataState.None:
				return;
			case GameSaveDataState.Loading: {
					// wait for 4 seconds for game save sync
					if (Time.realtimeSinceStartup - p.startTime < 4f)
						return;
					break;
				}
			case GameSaveDataState.Loaded: {
					if (m_gameSaveData != null) {
						data = m_gameSaveData.data;
						DropNewGameSave();
					}
					break;
				}
			default:
				break;
		}
		Reinit(data);
	}
	
	#endregion

	#region LoadCleanUpScene

	/// <summary>
	/// Removes remaining item objects, picks a loading image (the location image for game scenes,
	/// "Chapter1" for the intro, none otherwise) and enters the cleanup state.
	/// </summary>
	private static void LoadCleanUpScene(SceneParams param)
	{
		var objects = UnityEngine.Object.FindObjectsOfType<GameItemObject>();
		foreach (var o in objects) {
			o.Destroy();
		}

		string loadingBackgroundName;
		if (GlobalParams.IsGameScene(param.sceneName)) {
			loadingBackgroundName = GameHelpers.GetLocationImage(param.sceneName);
		} else
		if (param.sceneName == "intro") {
			loadingBackgroundName = "Chapter1";
		} else {
			loadingBackgroundName = string.Empty;
		}

        var cleanUpParams = new LoadCleanUpSceneParams();
		cleanUpParams.param = param;
		cleanUpParams.param.loading = ObjectCreator.CreateLoading(loadingBackgroundName);
		if (cleanUpParams.param.loading)
			Localization.LocalizeUI(cleanUpParams.param.loading.gameObject);

        m_stateMachine.SetState(State.LoadCleanUpScene, cleanUpParams);
    }

	/// <summary>
	/// Time is frozen and hero control locked. Static registries are cleared both before and after
	/// the scene change to "empty", so nothing from the old scene survives.
	/// </summary>
	private static void LoadCleanUpScene_Enter(LoadCleanUpSceneParams p)
	{
		Time.timeScale = 0;
		lockHeroControl = true;		

		LoadCleanUpScene_Clean();
		SceneManager.LoadScene("empty");
		LoadCleanUpScene_Clean();
		CollectGarbage();
	}

	/// <summary>
	/// The scene change is polled each frame, because the "empty" scene becomes active only later;
	/// then it cleans once more and loads the target.
	/// </summary>
	private static void LoadCleanUpScene_Update(float dt, LoadCleanUpSceneParams p)
	{
		CollectGarbage();
		var scene = SceneManager.GetActiveScene();
		if (scene.IsValid() && scene.name == "empty") {
			LoadCleanUpScene_Clean();
			LoadScene(p.param);
		}
	}

	/// <summary>
	/// The cleanup cleared global events, so every subsystem subscribes again before the next scene
	/// runs.
	/// </summary>
	private static void LoadCleanUpScene_Leave(LoadCleanUpSceneParams p)
	{
		CollectGarbage();
		STAT.InitEvents();
		if (game != null) game.InitEvents();
		if (m_coop != null) m_coop.InitEvents();
		if (m_social != null) m_social.InitEvents();
	}

	private static void LoadCleanUpScene_Clean()
	{
		Gameplay.Clean();
		Localization.ClearLocationTexts();
		ClientEvents.ClearEvents();
		// Subscribes again right after the clear, so torch saves still reach OnBeginFrame.
		ClientEvents.Subscribe("App", "saveGameTorch");

        GameEvents.Clear();
		GameItemObject.Clear();
		AnimatorState.Clear();
		GameObjectNavMeshAreaMask.Clear();

		EnemyPriorityManager.Clear();

		if (coop != null)
			coop.ClearLocationData();

		CollectGarbage();
	}

	private static void CollectGarbage()
	{
		// The second collection frees objects whose finalizers ran during the wait.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
	}
	#endregion

	#region LoadScene

	private static void LoadScene(SceneParams param)
	{
        var loSParams = new LoadSceneParams();
		loSParams.param = param;
        m_stateMachine.SetState(State.LoadScene, loSParams);
    }

	/// <summary>
	/// Loads the location data and all text before the scene starts. If a Game target does not
	/// match the game's current location, it falls back to the camp.
	/// </summary>
	private static void LoadScene_Enter(LoadSceneParams p)
	{
		if (p.param.state == State.Game || p.param.state == State.Map) {
			if (p.param.state != State.Map && p.param.sceneName != game.currentLocationID) {
				p.param.loading.Destroy();
				LoadCamp(true);
				return;
			}

			if (p.param.state == State.Game) {
				game.LoadCurrentLocation();

				// Loads the texts for one quest path; resource names join the scene name and path
				// with '.' and append ".text." and the language code.
				Action<string> loadLocalization = path => Localization.LoadLocationTexts(
					langCode => {
						var textAsset = ResourceHelper.Load<TextAsset>("Locations/" + pellavel.utils.Path.MakePath(p.param.sceneName, path, '.') + ".text." + langCode, true);
						return textAsset ? Serializer.Deserialize<Localization.Texts>(textAsset.text) : null;
					},
					path + (path != string.Empty ? "." : string.Empty)
				);

				// Declared null first so the lambda can call itself for nested subquests; a
				// subquest path joins its parent path and subquest ID with '.'.
				Action<QuestSystem, string> loadSubquestLocalization = null;
				loadSubquestLocalization = (questSystem, path) => {
					loadLocalization(path);
					foreach (var node in questSystem.nodes) {
						var subquestNode = node as SubquestNode;
						if (subquestNode == null)
							continue;
						var subquestPath = pellavel.utils.Path.MakePath(path, subquestNode.subquestID, '.');
						loadSubquestLocalization(subquestNode.questSystem, subquestPath);
					}
				};

				loadSubquestLocalization(game.questSystem, string.Empty);

                if (game.currentLocationID != game.previousLocationID) {
                    STAT.OnLocationEntered();
                }

                // In co-op the tutorial shovel is removed, because StartCoop already gives a
                // shovel to heroes without a weapon.
                if (isCoop && game.currentLocationID == "level_tutorial_v2" && game.GetCurrentLocation().Exist("shovel")) {
					game.GetCurrentLocation().DeleteObject("shovel");
				}

                // Torch interactions are not saved inside this handler; they are queued as a
                // client event that OnBeginFrame handles.
                GameEvents.SubscribeForEvent(QHEventType.M2A_Interacted, m_game, (me, e) => {
                    var obj = m_game.location.GetBehavior<rpg.location.Interactable>(e.receiver);
                    if (obj && obj.type == rpg.location.BehaviorType.iTorch) {
                        ClientEvents.SendEvent("saveGameTorch", e.asString);
                    }
                });
			}
		}

		SceneManager.LoadScene(p.param.sceneName);
	}

	/// <summary>
	/// Once the target scene is active, it moves to the matching state; an unexpected state falls
	/// back to the camp.
	/// </summary>
	private static void LoadScene_Update(float dt, LoadSceneParams p)
	{
		var scene = SceneManager.GetActiveScene();
		if (scene.IsValid() && scene.name == p.param.sceneName) {
			switch (p.param.state) {
				case State.Map:			Map(p.param);			break;
				case State.Game:		Game(p.param);			break;
				case State.MainMenu:	MainMenu(p.param);		break;
				case State.NonGameScene:NonGameScene(p.param);	break;
				default:				LoadCamp(true);			break;
			}													
		}
	}

	#endregion

	#region MainMenu state

	/// <summary>
	/// Entering the menu ends any network or co-op session before the menu is set up.
	/// </summary>
	private static void MainMenu(SceneParams sp)
	{
		ReinitServer();

        var mmParam = new MainMenuParams();
        mmParam.loading = sp.loading;
		mmParam.menu = GameObject.FindObjectOfType<MainMenu>();
		mmParam.menu.Init();
		m_stateMachine.SetState(State.MainMenu, mmParam);
	}

	private static void MainMenu_Enter(MainMenuParams p)
	{
		p.loading.Destroy();
		Time.timeScale = 1;
	}

	private static void MainMenu_Update(float dt, MainMenuParams p)
	{
	}

	#endregion

	#region Map state

	/// <summary>
	/// The loop body runs at most once, as a block that can break out; a scene without a Level_Map
	/// falls back to the camp.
	/// </summary>
	private static void Map(SceneParams sp)
	{
        var mParams = new MapParams();
        mParams.loading = sp.loading;
		while (true) {
			mParams.level = UnityEngine.Object.FindObjectOfType<Level_Map>();
            if (!mParams.level)
                break;

			mParams.map = ObjectCreator.CreateMap();
			mParams.map.Init(mParams.level);

			if (coop != null)
				coop.OnLocationLoaded();

			m_stateMachine.SetState(State.Map, mParams);			
			
			return;
		}

		LoadCamp(true);
	}

	private static void Map_Enter(MapParams p)
	{
		Time.timeScale = 1;
	}

	/// <summary>
	/// The loading screen stays until the map level reports ready; the null check makes it
	/// destroyed once.
	/// </summary>
	private static void Map_Update(float dt, MapParams p)
	{
		if (p.loading && p.level.ready) {
			p.loading.Destroy();
		}

		p.map.ManualUpdate(dt);
		UpdateGame(dt);
	}

	private static void Map_Leave(MapParams p)
	{
	}

	#endregion

	#region Game state

	/// <summary>
	/// A scene without a LevelBase destroys its loading screen and falls back to the camp.
	/// </summary>
	private static void Game(SceneParams sp)
	{
        var gParams = new GameParams();		
        gParams.loading = sp.loading;
		gParams.startTime = GameTime.realTime;
		while (true) {
			gParams.level = UnityEngine.Object.FindObjectOfType<LevelBase>();
            if (!gParams.level)
                break;

			gParams.level.Init();
			
			if (m_game.currentLocationRandom) {
				gParams.dunGen = gParams.level as Level_DunGen;
				if (isCoop && !m_game.hasCurrentLocationSave) {
					gParams.callLoadLevel = true;
				}
			}

			m_stateMachine.SetState(State.Game, gParams);
			
			return;
		}

		gParams.loading.Destroy();
		LoadCamp(true);
	}	

	private static void Game_Enter(GameParams p)
	{
	}

	/// <summary>
	/// WaitForGame returns early each frame until the dungeon is saved and announced, the level is
	/// ready, 2 seconds have passed and co-op peers are ready. Then it builds gameplay once and
	/// switches to Game.
	/// </summary>
	private static void Game_Update(float dt, GameParams p)
	{
		switch (p.state)
		{
		case GameParams.State.WaitForGame:
			// A new dungeon is saved once right after object generation, so the layout is kept
			// before peers are told about it.
			if (p.dunGen && p.dunGen.isObjectsGenerated) {
				if (!p.saved && !game.hasCurrentLocationSave) {
					p.saved = true;
					SaveCurrentLocationState();
					Save(false);
				}
				if (p.callLoadLevel) {
					p.callLoadLevel = false;
					m_coop.OnLoadLevel(m_game.currentLocationID, m_game.currentEnterID);
				}
			}
			if (!p.level.ready)
				break;

			// Counted from the moment Game() ran; for example, a start at 5.0 holds until 7.0.
			if (GameTime.realTime - p.startTime < SceneParams.MIN_LOADING_DURATION)
				break;


			if (coop != null) {
				if (!p.coopLoadedCalled) {
					p.coopLoadedCalled = true;
					coop.OnLocationLoaded();
				}
				if (!coop.levelReady)
					break;
			}
			
			if (p.loading)
				p.loading.Destroy();

			p.game = ObjectCreator.CreateGameplay();
            p.hud = ObjectCreator.CreateHUD();
            var worldCanvas = ObjectCreator.CreateWorldCanvas();
            p.game.Init(p.level, worldCanvas);
			p.hud.Init(p.game, p.level);

			// Lets events and network messages settle before spawning and before the navmesh
			// rebuild.
			UpdateGame(0, 100);
			p.level.UpdateNavMeshAsync();


			// The master spawns enemies only on arrival from the map or into a dungeon, not on
			// reloading the same location.
			if (isMaster && game.currentLocationID != game.previousLocationID) {
				if (game.previousLocationID == "level_map" || game.currentLocationDungeon) {
					p.level.Spawn();
				}
			}

			p.state = GameParams.State.Game;
			Time.timeScale = 1.0f;
			lockHeroControl = false;
			break;
		case GameParams.State.Game:
			// Hero input is blocked while the pointer is over HUD UI. HUD errors are logged so the
			// game update still runs.
			lockHeroControl = p.hud.onUI;
			p.game.ManualUpdate(dt);
			try {
				p.hud.ManualUpdate(dt);
			} catch (Exception exc) {
				pellavel.LOG.Exception("HUD", exc);
			}
			EnemyPriorityManager.Update();
			// One real step plus two zero-time settle steps per frame.
			UpdateGame(dt, 3);
			break;
		}
	}

	private static void Game_Leave(GameParams p)
	{
	}

	#endregion

	#region NonGameScene state

	private static void NonGameScene(SceneParams sp)
	{
        var ngsPar = new NonGameSceneParams();
        ngsPar.sceneParams = sp;
        m_stateMachine.SetState(State.NonGameScene, ngsPar);
    }

	private static void NonGameScene_Enter(NonGameSceneParams p)
	{
		Time.timeScale = 1;
	}

	private static void NonGameScene_Update(float dt, NonGameSceneParams p)
	{
		// The loading screen stays at least 2 seconds from when its SceneParams was made.
		if (p.sceneParams.loading && p.sceneParams.minLoadingDurationElapsed) {
			p.sceneParams.loading.Destroy();
		}
	}

	#endregion

    #region Settings

    /// <summary>
    /// Copies the live values into m_settings without persisting them; SaveSettings writes them.
    /// </summary>
    public static void UpdateSettings()
	{		
		m_settings.langCode = Localization.currentLanguage;
		m_settings.soundVolume = Sound.soundVolume;
		m_settings.musicVolume = Sound.musicVolume;
		m_settings.input = GameInput.GetState();
		UpdateGraphicsSettings();
	}

	/// <summary>
	/// Anti-aliasing and effects are not read back here and keep their stored values.
	/// </summary>
	private static void UpdateGraphicsSettings()
	{
		var graphics = m_settings.graphics;
		graphics.width = UnityEngine.Screen.width;
		graphics.height = UnityEngine.Screen.height;
		graphics.fullscreen = UnityEngine.Screen.fullScreen;
		graphics.vsynk = UnityEngine.QualitySettings.vSyncCount != 0;
	}

	/// <summary>
	/// Writes the settings and then persists the whole archive, including every save slot.
	/// </summary>
	public static void SaveSettings()
	{
		m_dataProvider.Save(SETTINGS_SUBPATH, m_settings);
		var gameSaveData = m_zipProvider.Save();

		GameSave.Save(GAME_SAVE_NAME, gameSaveData);
	}

	private static Settings LoadSettings()
	{
		var settings = m_dataProvider.Load<Settings>(SETTINGS_SUBPATH);
		if (settings == null)
			return null;
		// Settings saved without a graphics block get default graphics, so later code can use it.
		if (settings.graphics == null) {
			settings.graphics = new Settings.Graphics();
		}
		return settings;
	}

	private static void ApplySettings()
	{
		Sound.soundVolume = m_settings.soundVolume;
		Sound.musicVolume = m_settings.musicVolume;
		ApplyGraphicsSettings();
		SetLanguageInt(m_settings.langCode);
	}


	/// <summary>
	/// Uses the stored resolution if the screen offers it, or else the largest. A mode replaces the
	/// pick only if both of its sides are at least as large: 1280x720, then 1920x1080, then
	/// 1600x1200 ends on 1920x1080.
	/// </summary>
	public static void ApplyGraphicsSettings()
	{
		var highest = UnityEngine.Screen.resolutions[0];
		var containCurrent = false;


		var g = m_settings.graphics;
		UnityEngine.Screen.resolutions.ForEach(r => {
			if (r.width >= highest.width && r.height >= highest.height) {
				highest = r;
			}
			if (r.width == g.width && r.height == g.height) {
				containCurrent = true;
			}
		});


		if (!containCurrent) {
			UnityEngine.Screen.SetResolution(highest.width, highest.height, g.fullscreen);
		} else {
			UnityEngine.Screen.SetResolution(g.width, g.height, g.fullscreen);
		}
		// V-sync is one blank per frame or off; anti-aliasing is 4 samples or off.
		UnityEngine.QualitySettings.vSyncCount = g.vsynk ? 1 : 0;
		UnityEngine.QualitySettings.antiAliasing = g.antiAliasing ? 4 : 0;
	}
	#endregion

}
