using System;
using System.Collections.Generic;
using pellavel.utils;

namespace pellavel.ads
{
	/// <summary>
	/// Static entry point for interstitials, cross-promotion and rewarded video; every public call
	/// returns a neutral value (false, 0 or empty) until Init has run.
	/// </summary>
	public static class AdManager
	{
		/// <summary>
		/// Создает рекламную систему по заданному имени
		/// </summary>
		/// <param name="adSystemName">Имя рекламной системы. Если задано NULL, то это заглушка для душевного спокойствия ;))</param>
		/// <returns>Возвращает созданную рекламную систему</returns>
		private static IAdSystem CreateAdSystem(string adSystemName)
		{
			return null;
		}
		#region Основная реклама
		/// <summary>
		/// Инициализация рекламной системы
		/// </summary>
		public static void Init()
		{
			// Init runs once; later calls return here, so new params saved by SetAdsParams take
			// effect only on the next launch.
			if (m_initialized)
				return;

			// Saved params win over the bundled file; if both fail, the built-in defaults in
			// AdParams are used.
			AdParams adps = LoadAdParams();
			if (adps == null)
				adps = new AdParams();

			m_goodExperience = adps.adsGoodExp;
			m_adPlaces = adps.adsPlaces;

			m_testMode = UnityEngine.Debug.isDebugBuild;
			bool enableLogging = UnityEngine.Debug.isDebugBuild;
			// Picks a network by weighted random draw and drops any name that cannot be created,
			// so the loop ends once one works or the list is empty.
			while (m_adSystem == null && adps.adSystems.Count > 0)
			{
				var adName = adps.GetAdSystemName();

				m_adSystem = CreateAdSystem(adName);
				if (!ReferenceEquals(m_adSystem, null))
				{
					m_adSystem.Init(OnDismissAds, m_testMode, enableLogging);
					break;
				}
				adps.RemoveAdSystem(adName);
			}

			InitMoreApp(adps, enableLogging);
			InitVideoRewards(adps, enableLogging);
			m_initialized = true;
		}
		/// <summary>
		/// Вкл./выкл. полного отключения рекламы
		/// </summary>
		/// <param name="enable">Если TRUE, то рекламы не будет</param>
		public static void SetNoAdsMode(bool enable)
		{
			m_noAds = enable;
		}
		/// <summary>
		/// Устанавливает состояние игрока, при котором можно увидеть рекламу
		/// </summary>
		/// <param name="value">Значение игрового переключателя, при котором будет вероятность показа рекламы</param>
		public static void SetExperience(int value)
		{
			// Inclusive threshold: with goodExp 3, a value of 3 enables ads and 2 does not.
			m_hasGoodExperience = value >= m_goodExperience;
		}
		/// <summary>
		/// Требует реализации для платформ, не поддерживающих отдельный поток для рекламы
		/// Вызывать из основного цикла игры в главном потоке приложения
		/// </summary>
		public static void ManualUpdate()
		{
			foreach (var vs in m_videoSystems)
				vs.ManualUpdate();
		}

		/// <summary>
		/// Предзагружает рекламу по вероятности и из-за чувства радости при хороших событиях в игре
		/// </summary>
		/// <param name="adPlace">Место рекламы</param>
		/// <returns>Возвращает TRUE, если реклама загружена или уже была загружена ранее и еще не показывалась</returns>
		public static bool LoadAd(string adPlace)
		{
			if (!m_initialized || m_adSystem == null)
				return false;

			var place = GetAdPlace(adPlace);
			if (!place) return false;

			// An ad already loaded and not yet shown counts as success without another network
			// request.
			if (place.ready) return true;

			// No new loads while an interstitial is on screen; OnDismissAds clears this flag.
			if (m_onShowingAd) return false;

			if (!ShouldLoadAds(adPlace)) return false;

			var result = m_adSystem.LoadAd(adPlace);
			place.ready = result;
			return result;
		}
		/// <summary>
		/// Показывает предзагруженную рекламу, если это разрешено в ее месте на игровом пространстве
		/// </summary>
		/// <param name="adPlace">Место рекламы</param>
		/// <returns>Возвращает TRUE, если вызванная раньше предзагрузка рекламы была успешной</returns>
		public static bool ShowAd(string adPlace)
		{
			if (!m_initialized || m_adSystem == null)
				return false;

			var place = GetAdPlace(adPlace);
			if (!place) return false;

			if (!place.ready) return false;

			var curTime = UnityEngine.Time.realtimeSinceStartup;

			// Outside test mode at most one interstitial per 180 seconds of real time;
			// float.MinValue as the start lets the first show pass.
			if (!m_testMode && m_lastAdsTime + MID_ADS_TIME > curTime)
				return false;
			if (m_onShowingAd) return false;

			if (!ShouldShowAds(adPlace)) return false;

			// The loaded ad is used up even if the network fails to show it, so a new LoadAd is
			// needed.
			place.ready = false;
			var result = m_adSystem.ShowAd(adPlace);
			m_onShowingAd = result;
			// The cooldown restarts on every attempt that reaches the network, not only on
			// successful shows.
			m_lastAdsTime = curTime;
			return result;
		}

		private const float MID_ADS_TIME = 180f;

		private static bool m_hasGoodExperience = false;
		private static int m_goodExperience = 1;
		private static bool m_noAds = false;
		private static bool m_testMode = false;

		private static bool m_initialized = false;

		private static IAdSystem m_adSystem = null;
		private static bool m_onShowingAd = false;

		private class AdPlace
		{
			public float prob;
			public bool ready;
			public bool checkExp = true;
			/// <summary>
			/// Lets callers test an AdPlace for null with "if (!place)".
			/// </summary>
			public static implicit operator bool(AdPlace r) { return !object.ReferenceEquals(r, null); }
		}
		private static Dictionary<string, AdPlace> m_adPlaces = new Dictionary<string, AdPlace>();

		private static float m_lastAdsTime = float.MinValue;

		private static AdParams LoadAdParams()
		{
			// Params stored by SetAdsParams under this key override the bundled resource.
			string jsonData = UnityEngine.PlayerPrefs.GetString("ads.params");
			if (!string.IsNullOrEmpty(jsonData))
			{
				var adps = LoadAdParams(jsonData);
				if (adps != null)
					return adps;
			}

			// загружаем отдельно файл для того, чтобы минимизировать перекачивание обновлений данных при каждой новой сборке
			UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load("Core/pellavel_data") as UnityEngine.TextAsset;
			if (!textAsset || string.IsNullOrEmpty(textAsset.text))
				return null;
			jsonData = textAsset.text;
			// The text is copied out before unloading, so the asset is not kept in memory.
			UnityEngine.Resources.UnloadAsset(textAsset);
			return LoadAdParams(jsonData);
		}
		private static AdParams LoadAdParams(string jsonString)
		{
			try
			{
				JsonData jd = JsonData.ParseJson(jsonString);
				JsonData jd_ads;
				// Expects the layout ads -> platform name -> ads / moreApp / rewardedVideo; a
				// missing level yields null, not defaults.
				if (!jd || !jd.GetObject("ads", out jd_ads))
					return null;
	
				var platName = Platform.name;
				JsonData jd_platform;
				if (!jd_ads.GetObject(platName, out jd_platform))
					return null;

				AdParams adps = new AdParams();
				JsonData jd_adsplatform;
				if (jd_platform.GetObject("ads", out jd_adsplatform))
				{
					jd_adsplatform.GetInt("goodExp", out adps.adsGoodExp);

					JsonData jd_places;
					if (jd_adsplatform.GetObject("places", out jd_places))
					{
						// A places section replaces all default places, so a place omitted from
						// the JSON gets no ads.
						adps.adsPlaces.Clear();
						foreach (var jdp in jd_places.GetObjectEmumerator())
						{
							string key;
							// The first entry for a key wins; entries without both prob and
							// checkExp are skipped.
							if (!jdp.GetPairKey(out key) || adps.adsPlaces.ContainsKey(key))
								continue;
							JsonData jd_place;
							if (!jdp.GetPairValue_Object(out jd_place))
								continue;
							AdPlace place = new AdPlace();
							double prob;
							bool checkExp;
							if (!jd_place.GetDouble("prob", out prob) || !jd_place.GetBool("checkExp", out checkExp))
								continue;
							place.prob = (float)prob;
							place.checkExp = checkExp;
							adps.adsPlaces.Add(key, place);
						}
					}

					JsonData jd_priorities;
					if (jd_adsplatform.GetObject("priorities", out jd_priorities))
					{
						foreach (var pair in jd_priorities.GetObjectEmumerator())
						{
							if (!pair.isPair)
								continue;
							AdParams.AdPriority ap = new AdParams.AdPriority();
							// Networks with zero or negative priority are left out of the weighted
							// draw.
							if (!pair.GetPairValue_Float(out ap.priority) || ap.priority <= 0)
								continue;
							pair.GetPairKey(out ap.adName);
							adps.adSystems.Add(ap);
						}
					}
				}

				// readjust more app priorities
				JsonData jd_moreappPriorities;
				if (jd_platform.GetObject("moreApp", out jd_moreappPriorities))
				{
					foreach (var pair in jd_moreappPriorities.GetObjectEmumerator())
					{
						if (!pair.isPair)
							continue;
						AdParams.AdPriority ap = new AdParams.AdPriority();
						// Priorities here may be zero or negative; InitMoreApp and
						// InitVideoRewards skip those later.
						if (!pair.GetPairValue_Float(out ap.priority))
							continue;
						pair.GetPairKey(out ap.adName);
						adps.moreAppPriority.Add(ap);
					}
				}
				// readjust reward video priorities
				JsonData jd_rewardVideoPriorities;
				if (jd_platform.GetObject("rewardedVideo", out jd_rewardVideoPriorities))
				{
					foreach (var pair in jd_rewardVideoPriorities.GetObjectEmumerator())
					{
						if (!pair.isPair)
							continue;
						AdParams.AdPriority ap = new AdParams.AdPriority();
						if (!pair.GetPairValue_Float(out ap.priority))
							continue;
						pair.GetPairKey(out ap.adName);
						adps.rewardedVideoPriority.Add(ap);
					}
				}
				// Only the cross-promotion and rewarded-video lists are sorted; the interstitial
				// list stays in file order for the weighted draw.
				adps.SortPriorities();
				return adps;
			}
			catch (Exception xcp)
			{
				LOG.Exception("ads", xcp);
			}
			return null;
		}

		#endregion

		#region More Apps

		/// <summary>
		/// Создает дополнительное приложение по заданному имени
		/// </summary>
		/// <param name="adSystemName">Имя рекламной системы. Если задано NULL, то это заглушка для душевного спокойствия ;))</param>
		/// <returns>Возвращает созданную рекламную систему</returns>
		private static IMoreAppAd CreateMoreAppAd(string adSystemName)
		{
			return null;
		}

		/// <summary>
		/// Picks the cross-promotion source for a place: the first in priority order with badges,
		/// otherwise the first shown even at zero badges. On failure the first source is still
		/// stored as the current one.
		/// </summary>
		private static bool ChooseMoreApp(string adPlace)
		{
			if (!m_initialized || m_moreApps.Count == 0) return false;

			if(!m_currentMoreApps.ContainsKey(adPlace))
				m_currentMoreApps.Add(adPlace, null);
			//дефолт
			m_currentMoreApps[adPlace] = m_moreApps[0];

			//есть значки?
			foreach (var adSystem in m_moreApps)
			{
				if (adSystem.GetMoreAppBadges(adPlace) == 0) continue;
				m_currentMoreApps[adPlace] = adSystem;
				return true;
			}
			//доступно всегда
			foreach (var adSystem in m_moreApps)
			{
				if (!adSystem.MoreAppAvailableWhenZero(adPlace)) continue;
				m_currentMoreApps[adPlace] = adSystem;
				return true;
			}
			return false;
		}
		private static void InitMoreApp(AdParams adps, bool enableLogging)
		{
			foreach (var adp in adps.moreAppPriority)
			{
				// Order of m_moreApps follows the sorted priorities, highest first.
				if (adp.priority <= 0) continue;
				var adSystem = CreateMoreAppAd(adp.adName);
				if (ReferenceEquals(adSystem, null))
					continue;
				adSystem.Init(OnDismissAds, m_testMode, enableLogging);
				m_moreApps.Add(adSystem);
			}
		}
		/// <summary>
		/// Возвращает количество бейджиков на иконке дополнительного приложения
		/// </summary>
		/// <param name="adPlace">Место на игровом пространстве</param>
		/// <returns>Возвращает количество бейджиков на иконке дополнительного приложения</returns>
		public static int GetMoreAppBadges(string adPlace)
		{
			if (!m_initialized) return 0;
			var ma = GetMoreAds(adPlace);
			return ma != null ? ma.GetMoreAppBadges(adPlace) : 0;
		}
		/// <summary>
		/// Возвращает флаг, при котором дополнительное приложение доступно всегда, если нет бейджиков
		/// </summary>
		/// <param name="adPlace">Место на игровом пространстве</param>
		/// <returns>Возвращает TRUE, если дополнительное приложение доступно всегда</returns>
		public static bool MoreAppAvailableWhenZero(string adPlace)
		{
			if (!m_initialized) return false;
			var ma = GetMoreAds(adPlace);
			return ma != null ? ma.MoreAppAvailableWhenZero(adPlace) : false;
		}
		/// <summary>
		/// Загружает дополнительное приложение
		/// </summary>
		/// <param name="adPlace">Место на игровом пространстве</param>
		/// <returns>Возвращает TRUE, если загрузка доп. приложения успешна</returns>
		public static bool LoadMoreApp(string adPlace)
		{
			if (!m_initialized) return false;
			// Re-chooses the source on every load, so the source may change between loads.
			if (!ChooseMoreApp(adPlace)) return false;

			var ma = GetMoreAds(adPlace);
			if (ma == null) return false;

			return ma.LoadMoreApp(adPlace);
		}
		/// <summary>
		/// Показывает дополнительное приложение, если это разрешено в ее месте на игровом пространстве
		/// </summary>
		/// <param name="adPlace">Место на игровом пространстве</param>
		/// <returns>Возвращает TRUE, если вызванная раньше загрузка доп. приложения была успешной</returns>
		public static bool ShowMoreApp(string adPlace)
		{
			if (!m_initialized) return false;
			var ma = GetMoreAds(adPlace);
			return ma != null ? ma.ShowMoreApp(adPlace) : false;
		}

		private static IMoreAppAd GetMoreAds(string place)
		{
			if (string.IsNullOrEmpty(place))
				return null;
			IMoreAppAd ad;
			if (!m_currentMoreApps.TryGetValue(place, out ad))
				return null;
			return ad;
		}

		private static Dictionary<string, IMoreAppAd> m_currentMoreApps = new Dictionary<string, IMoreAppAd>();
		private static List<IMoreAppAd> m_moreApps = new List<IMoreAppAd>();
		#endregion

		#region Reward Video

		/// <summary>
		/// Создает рекламную систему 'За просомтр рекламного клипа' по заданному имени
		/// </summary>
		/// <param name="adSystemName">Имя рекламной системы. Если задано NULL, то это заглушка для душевного спокойствия ;))</param>
		/// <returns>Возвращает созданную рекламную систему 'За просомтр рекламного клипа'</returns>
		private static IRewardedVideoAdSystem CreateRewardedVideoAdSystem(string adSystemName)
		{
			return null;
		}

		private static void InitVideoRewards(AdParams adps, bool enableLogging)
		{
			foreach (var adp in adps.rewardedVideoPriority)
			{
				if (adp.priority <= 0) continue;
				var adSystem = CreateRewardedVideoAdSystem(adp.adName);
				if (ReferenceEquals(adSystem, null))
					continue;
				adSystem.Init(OnDismissAds, m_testMode, enableLogging);
				m_videoSystems.Add(adSystem);
			}
		}
		private static bool ChooseRewardedVideoSystem(string reward)
		{
			if (!m_initialized || m_videoSystems.Count == 0) return false;

			// A null placeholder entry is added first, so the lookup in IsVideoAvailable never
			// throws.
			if(!m_currentVideoSystems.ContainsKey(reward)) 
				m_currentVideoSystems.Add(reward, null);

			// The first available system in descending priority order becomes the current one for
			// this reward.
			foreach (var adSystem in m_videoSystems)
			{
				if (!adSystem.IsVideoAvailable(reward)) continue;
				m_currentVideoSystems[reward] = adSystem;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Определяет доступность рекламных систем 'За просмотр рекламного клипа'
		/// </summary>
		/// <returns>TRUE - если хотя бы одна рекламная система доступна</returns>
		public static bool isRewardedVideoSupported { get { return !(m_videoSystems.Count == 0); } }
		/// <summary>
		/// Проигрывает ли какое-либо видео на данный момент
		/// </summary>
		public static bool onVideo
		{
			get
			{
				if (!m_initialized) return false;
				foreach (var vs in m_videoSystems)
				{
					if (vs.onVideo) return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Проверяет доступность 'Видел рекламу? Получи подарок!'
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		/// <returns>TRUE - если предложение доступно</returns>
		public static bool IsVideoAvailable(string reward)
		{
			if (!m_initialized) return false;
			if (!ChooseRewardedVideoSystem(reward)) return false;

			var vs = m_currentVideoSystems[reward];
			return vs != null && vs.IsVideoAvailable(reward);
		}
		/// <summary>
		/// Получить количество наград при просмотре видео
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		/// <returns>Количество наград</returns>
		public static int GetVideoReward(string reward)
		{
			if (!m_initialized) return 0;
			int r = 0;
			foreach (var vs in m_videoSystems)
			{
				// Summed over all systems, not only the current one for this reward.
				r += vs.GetVideoReward(reward);
			}
			return r;
		}
		/// <summary>
		/// Принудительно удалить награду
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		public static void DropVideoReward(string reward)
		{
			if (!m_initialized) return;
			foreach (var vs in m_videoSystems)
			{
				vs.DropVideoReward(reward);
			}
		}
		/// <summary>
		/// Получить имя валюты
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		/// <returns>Имя валюты</returns>
		public static string GetVideoRewardCurrencyName(string reward)
		{
			if (!m_initialized) return string.Empty;
			IRewardedVideoAdSystem vas;
			// Uses the system picked by the last IsVideoAvailable call; returns empty if it was
			// never called for this reward.
			return m_currentVideoSystems.TryGetValue(reward, out vas) && vas != null ? vas.GetVideoRewardCurrencyName(reward) : string.Empty;
		}
		/// <summary>
		/// Получить количество валюты при просмотре видео
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		/// <returns>Количество валюты</returns>
		public static int GetVideoRewardAmount(string reward)
		{
			if (!m_initialized) return 0;
			IRewardedVideoAdSystem vas;
			return m_currentVideoSystems.TryGetValue(reward, out vas) && vas != null ? vas.GetVideoRewardAmount(reward) : 0;
		}
		/// <summary>
		/// Проигрывает видео и при успешном просмотре добавляет награду
		/// </summary>
		/// <param name="reward">Идентификатор награды</param>
		/// <returns>TRUE - если реклама доступна</returns>
		public static bool ShowRewardedVideo(string reward)
		{
			if (!m_initialized) return false;
			IRewardedVideoAdSystem vas;
			// Depends on a prior IsVideoAvailable call to pick a system; without one this returns
			// false.
			return m_currentVideoSystems.TryGetValue(reward, out vas) && vas != null ? vas.ShowRewardedVideo(reward) : false;
		}

		private static Dictionary<string, IRewardedVideoAdSystem> m_currentVideoSystems = new Dictionary<string, IRewardedVideoAdSystem>();
		private static List<IRewardedVideoAdSystem> m_videoSystems = new List<IRewardedVideoAdSystem>();

		#endregion

		/// <summary>
		/// Passed to every system as the close callback; it clears the showing flag so loads and
		/// shows can resume.
		/// </summary>
		private static void OnDismissAds()
		{
			m_onShowingAd = false;
		}
		private static bool ShouldLoadAds(string adPlace)
		{
			if (m_noAds) return false;

			var place = GetAdPlace(adPlace);
			if (!place) return false;

			if (place.checkExp && !m_hasGoodExperience)
				return false;
			var p = place.prob;
			if (p <= 0.0f)
				return false;
			// Loads with chance prob; for example prob 0.25 loads about one call in four, and prob
			// 1 always loads.
			return pellavel.math.Random.Default.nextFloat <= p;
		}
		private static bool ShouldShowAds(string adPlace)
		{
			if (m_noAds) return false;
			
			var place = GetAdPlace(adPlace);
			if (!place) return false;

			// Shows skip the random draw; it was already applied at load time.
			if (place.checkExp && !m_hasGoodExperience)
				return false;
			return true;
		}

		private static AdPlace GetAdPlace(string place)
		{
			if (string.IsNullOrEmpty(place))
				return null;
			AdPlace adp;
			if (!m_adPlaces.TryGetValue(place, out adp))
				return null;
			return adp;
		}

		#region Загрузка конфигурации рекламы

		class AdParams
		{
			public class AdPriority
			{
				public string adName;
				public float priority;

				/// <summary>
				/// interface function for List.Sort
				/// </summary>
				/// <param name="p1"></param>
				/// <param name="p2"></param>
				/// <returns>sorted in descending order</returns>
				public static int SortFunc(AdPriority p1, AdPriority p2)
				{
					// Descending order: higher priority first, equal priorities compare as equal.
					if (p1.priority > p2.priority)
						return -1;
					if (p1.priority < p2.priority)
						return 1;
					return 0;
				}
			}
			public int adsGoodExp;
			public Dictionary<string, AdPlace> adsPlaces;
			public List<AdPriority> adSystems;
			public List<AdPriority> moreAppPriority;
			public List<AdPriority> rewardedVideoPriority;

			public AdParams()
			{
				// Defaults: ads only from experience 3, always at normal screens, never during the
				// tutorial.
				adsGoodExp = 3;
				adsPlaces = new Dictionary<string, AdPlace>();
				adSystems = new List<AdPriority>();
				moreAppPriority = new List<AdPriority>();
				rewardedVideoPriority = new List<AdPriority>();

				adsPlaces.Add("app_launch", new AdPlace() { prob = 1, checkExp = true });
				adsPlaces.Add("app_resume", new AdPlace() { prob = 1, checkExp = true });
				adsPlaces.Add("main_menu", new AdPlace() { prob = 1, checkExp = true });
				adsPlaces.Add("map", new AdPlace() { prob = 1, checkExp = true });
				adsPlaces.Add("options", new AdPlace() { prob = 1, checkExp = true });
				adsPlaces.Add("level_complete", new AdPlace() { prob = 1, checkExp = true });

				adsPlaces.Add("tutorial_start", new AdPlace() { prob = 0, checkExp = false });
				adsPlaces.Add("tutorial_end", new AdPlace() { prob = 0, checkExp = false });
				adsPlaces.Add("tutorial_skip", new AdPlace() { prob = 0, checkExp = false });
			}

			public void SortPriorities()
			{
				moreAppPriority.Sort(AdPriority.SortFunc);
				rewardedVideoPriority.Sort(AdPriority.SortFunc);
			}

			/// <summary>
			/// Weighted pick by cumulative sums; for example priorities 2, 1, 1 give bounds 2, 3,
			/// 4, so the first is chosen half the time. An empty list returns an empty name.
			/// </summary>
			public string GetAdSystemName()
			{
				float sum = 0;
				for (int i = 0; i < adSystems.Count; ++i)
					sum += adSystems[i].priority;
				var probs = new List<float>(adSystems.Count);
				float psum = 0;
				for (int i = 0; i < adSystems.Count; ++i)
				{
					probs.Add(adSystems[i].priority + psum);
					psum += adSystems[i].priority;
				}
				var rprob = pellavel.math.Random.Default.nextFloat * sum;
				for (int i = 0; i < adSystems.Count; ++i)
				{
					if (rprob < probs[i])
						return adSystems[i].adName;
				}
				// Reached only if the draw equals the sum exactly, or if the list is empty.
				return (adSystems.Count > 0 ?adSystems[0].adName : string.Empty);
			}

			public void RemoveAdSystem(string name)
			{
				adSystems.RemoveAll(ad => { return ad.adName == name; });
			}
		}

		#endregion

		#region Параметры рекламы

		/// <summary>
		/// Invalid or non-matching JSON is ignored and never stored; valid JSON is used from the
		/// next Init.
		/// </summary>
		public static void SetAdsParams(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString)) return;

			var adps = LoadAdParams(jsonString);
			if (adps == null) return;

			UnityEngine.PlayerPrefs.SetString("ads.params", jsonString);
			UnityEngine.PlayerPrefs.Save();
		}

		#endregion
	}
}
