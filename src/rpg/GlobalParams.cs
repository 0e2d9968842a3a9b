/*
 * Provides a single GlobalParams asset loaded from Resources, along with game-wide constants such
 * as scene names, data paths and links. The static accessors dereference the loaded instance, so
 * Init must have loaded the asset before any of them is used, or they throw. The nested parameter
 * classes come from the partial part of this class.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
	public partial class GlobalParams : MonoBehaviour 
	{
		/// <summary>
		/// Set only by Reload and read through the instance property.
		/// </summary>
		private static GlobalParams m_instance;

		public const string gameName = "Quest Hunter";
		public const string shortGameName = "quest_hunter";
		public const string mainMenuSceneName = "MainMenu";
		public const string startupSceneName = "startup";
		public const string introSceneName = "intro";
		public const string MAP_PARAMS_SAVE_NAME = "world_map";
		/// <summary>
		/// The most players in a co-op game; the per-player-count tuning arrays in Game have this size.
		/// </summary>
		public const int MAX_PLAYERS = 4;

		public const string EXPERIENCE_PATH = "Core/Experience";
		public const string HERO_SKILLS_PATH = "Core/HeroSkills";
		public const string SPAWNS_PATH = "Core/Spawns";
		public const string LOCATIONS_PATH = "Locations/";

		public const string QUEST_HUNTER_SITE_URL = "http://studio.example/questhunter";
		public const string QUEST_HUNTER_STEAM_STORE_URL = "http://store.steampowered.com/app/STEAM_APP_ID";
		public const string QUEST_HUNTER_STEAM_RATEUS_URL = "http://store.steampowered.com/recommended/recommendgame/STEAM_APP_ID";
		public const string QUEST_HUNTER_SUBSCRIBE_FOR_NEWS_URL = "http://studio.example/questhunter/#getnews";
		public const string QUEST_HUNTER_NEWS_URL = "http://steamcommunity.com/app/STEAM_APP_ID/allnews/";
		public const string QUEST_HUNTER_FORUM_URL = "http://steamcommunity.com/app/STEAM_APP_ID/discussions/";

		public const string _JALRODEX_SITE_URL = "http://studio.example";
		public const string _JALRODEX_VK_URL = "https://vk.com/examplestudio";
		public const string _JALRODEX_FACEBOOK_URL = "https://www.facebook.com/examplestudio.games";
		public const string _JALRODEX_INSTAGRAM_URL = "https://www.instagram.com/examplestudiogames/";
		public const string _JALRODEX_TUMBLR_URL = "http://examplestudiogames.tumblr.com/";
		public const string _JALRODEX_TWITTER_URL = "https://twitter.com/examplestudiogames";
		public const string _JALRODEX_YOUTUBE_URL = "https://www.youtube.com/user/examplestudiogames";
		public const string _JALRODEX_PRIVACY_URL = "http://studio.example/privacy/";

		/// <summary>
		/// playerID is inserted into the path as is, with no escaping. A null id yields an empty
		/// path segment.
		/// </summary>
		public static string GetAchievementsURL(string playerID)
		{
			return string.Format("http://steamcommunity.com/id/{0}/stats/STEAM_APP_ID/achievements/", playerID);
		}

		/// <summary>
		/// A case-sensitive prefix test. "level_01" returns true, while "Level_01", an empty string
		/// and null return false.
		/// </summary>
		public static bool IsGameScene(string sceneName)
		{
			return !string.IsNullOrEmpty(sceneName) && sceneName.StartsWith("level_");
		}

		#region Serializable parameters
		[SerializeField]
		private Map _Map = new Map();
		[SerializeField]
		private WorldMap _WorldMap = new WorldMap();
		[SerializeField]
		private Game _Game = new Game();
		public XRayMaterials _XRayMaterials = new XRayMaterials();
		public OutlineMaterials _OutlineMaterials = new OutlineMaterials();
		public Lights _Lights = new Lights();
		public Lights _LightsDungeon = new Lights();
		[SerializeField]
		private Shop _Shop = new Shop();
		[SerializeField]
		private Sound _Sound = new Sound();
		#endregion

		#region public
		/// <summary>
		/// Like the other accessors here, this throws NullReferenceException if Init has not loaded
		/// the asset or the asset is missing.
		/// </summary>
		public static Game game
		{
			get { return instance._Game; }
		}

		public static Map map { get { return instance._Map; } }

		public static WorldMap wordlMap { get { return instance._WorldMap; } }

		public static Shop shop { get { return instance._Shop; } }

		public static Sound sound	{ get { return instance._Sound; } }

		#endregion
		#region static
		public static GlobalParams instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Unity's object truth test is also false for a destroyed instance, so Init reloads in
		/// that case too. Otherwise, repeated calls do nothing.
		/// </summary>
		public static void Init()
		{
			if (!m_instance)
				Reload();
		}
		private static void Reload()
		{
			// Resources.Load returns null when no GlobalParams asset of that name exists. The
			// instance then stays null, and the next Init tries again.
			m_instance = Resources.Load<GlobalParams>("GlobalParams");
		}
		#endregion
	}
}
