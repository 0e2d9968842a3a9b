/*
 * Adapts the social provider interface to Steam user stats and achievements. Init registers three
 * Steam callbacks and requests current stats, and OnUserStatsReceived then builds one record per
 * configured achievement that Steam knows, with title, description and progress. Update runs all
 * queued work: achievement loads wait until stats have arrived, unlock requests run together, and
 * stat writes run one at a time, each waiting for OnUserStatsStored. StoreStats is called at most
 * once per frame, and only when something changed. Handlers for unlocks are answered from
 * OnAchievementStored.
 */
using Steamworks;
using System;
using System.Collections.Generic;

namespace pellavel.social
{
	public class Social_Steam : ISocialProvider
	{
		/// <summary>
		/// steamParams is set only for achievements that were still locked and had a stat id when
		/// stats arrived.
		/// </summary>
		private class Achievement : IAchievement, IAchievementParams
		{
			public string id
			{
				get;
				private set;
			}

			public bool achieved => percentCompleted >= 100.0;

			public double percentCompleted
			{
				get;
				set;
			}

			public double currentValue
			{
				get;
				set;
			}

			public double value
			{
				get;
				set;
			}

			public string title
			{
				get;
				set;
			}

			public string description
			{
				get;
				set;
			}

			public IAchievementParams_Steam steamParams
			{
				get;
				set;
			}

			public Achievement(string id)
			{
				this.id = id;
			}
		}

		private class Leaderboard : ILeaderboard, ILeaderboardParams
		{
			private string m_id;

			private string m_userID;

			private long m_value;

			public string id => m_id;

			public string userID => m_userID;

			public long value => m_value;

			public string title
			{
				get;
				set;
			}

			public string description
			{
				get;
				set;
			}

			public Leaderboard(string _id, string _userID, long v)
			{
				m_id = _id;
				m_userID = _userID;
				m_value = v;
			}
		}

		public class UserProfile : IUserProfile
		{
			private UnityEngine.SocialPlatforms.IUserProfile m_profile;

			private Dictionary<string, long> m_leaderboards = new Dictionary<string, long>();

			public string id => m_profile.id;

			public string name => m_profile.userName;

			public UnityEngine.Texture2D image => m_profile.image;

			public UserProfile(UnityEngine.SocialPlatforms.IUserProfile p)
			{
				m_profile = p;
			}

			public long GetScore(string leaderboardID)
			{
				long value = 0L;
				if (m_leaderboards.TryGetValue(leaderboardID, out value))
				{
					return value;
				}
				return -1L;
			}

			public Dictionary<string, long> GetScores()
			{
				return new Dictionary<string, long>(m_leaderboards);
			}

			internal void SetScore(string leaderboardID, long score)
			{
				if (!string.IsNullOrEmpty(leaderboardID) && score >= 0)
				{
					m_leaderboards[leaderboardID] = score;
				}
			}
		}

		private UserProfile m_player;

		private IUserProfile[] m_friends = new IUserProfile[0];

		private Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();

		private IAchievementParams[] m_achievementParams = null;

		private List<Action> m_achievementRequests = new List<Action>();

		private List<Action> m_achievementSubmissions = new List<Action>();

		/// <summary>
		/// Handlers waiting on each achievement's unlock, keyed by id, which OnAchievementStored
		/// answers and clears.
		/// </summary>
		private Dictionary<string, List<Action<string>>> m_achievementSubmissionHandlers = new Dictionary<string, List<Action<string>>>();

		/// <summary>
		/// Stat writes are started one per Update, and only after the previous write is
		/// acknowledged.
		/// </summary>
		private Queue<Action> m_statSubmissions = new Queue<Action>();

		private Action<string> m_currentStatSubmissionHandler = null;

		private CGameID m_GameID;

		private Callback<UserStatsReceived_t> m_UserStatsReceived;

		private Callback<UserStatsStored_t> m_UserStatsStored;

		private Callback<UserAchievementStored_t> m_UserAchievementStored;

		private bool m_hasStats = false;

		/// <summary>
		/// Any SetStat or SetAchievement call sets this, so Update sends a single StoreStats
		/// covering all of them.
		/// </summary>
		private bool m_storeStat = false;

		/// <summary>
		/// True from the start of a stat write until its UserStatsStored callback arrives.
		/// </summary>
		private bool m_onStatSubmission = false;

		private bool m_initialized = false;

		public bool authenticated => SteamManager.Initialized;

		public IUserProfile profile => m_player;

		public IUserProfile[] friends => m_friends;

		/// <summary>
		/// Does nothing while Steam is not initialized, so Init can be called again later. Until
		/// then SubmitAchievement reports "not initialized" and the other calls do nothing. The
		/// callbacks are kept in fields so they stay referenced.
		/// </summary>
		public void Init(IAchievementParams[] achievements, object state)
		{
			if (!m_initialized && SteamManager.Initialized)
			{
				m_achievementParams = achievements;
				m_GameID = new CGameID(SteamUtils.GetAppID());
				m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
				m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
				m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
				SteamUserStats.RequestCurrentStats();
				m_initialized = true;
			}
		}

		public object GetState()
		{
			return null;
		}

		public void Authenticate(Action<string> handler)
		{
			if (m_initialized && handler != null)
			{
				// A null error means success, and any other result is reported as "error".
				handler(m_initialized && authenticated ? null : "error");
			}
		}

		public void LoadFriends(Action<string> handler)
		{
			if (m_initialized)
			{
				// Reports success at once and leaves m_friends unchanged.
				handler(null);
			}
		}

		/// <summary>
		/// The request runs in Update after stats have arrived. Ids without a record, such as those
		/// Steam did not recognise, are left out, and the error argument is null.
		/// </summary>
		public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler)
		{
			if (m_initialized)
			{
				m_achievementRequests.Add(delegate
				{
					List<IAchievement> list = new List<IAchievement>();
					foreach (string key in ids)
					{
						Achievement value = default(Achievement);
						if (m_achievements.TryGetValue(key, out value))
						{
							list.Add(value);
						}
					}
					handler(list.ToArray(), null);
				});
			}
		}

		public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler)
		{
			if (m_initialized)
			{
			}
		}

		/// <summary>
		/// The values are stored locally before a route is chosen. A stat-backed achievement queues
		/// a stat write. Otherwise progress below 100 succeeds at once with no Steam call, and 100
		/// or more queues an unlock whose handler waits for OnAchievementStored.
		/// </summary>
		public void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler)
		{
			if (!m_initialized)
			{
				handler("not initialized");
				return;
			}
			Achievement achievement = GetAchievement(id);
			if (achievement == null)
			{
				handler("unknown achievement " + id);
				return;
			}
			achievement.currentValue = currentValue;
			achievement.percentCompleted = percent;
			if (achievement.steamParams != null && !string.IsNullOrEmpty(achievement.steamParams.statID))
			{
				m_statSubmissions.Enqueue(delegate
				{
					m_currentStatSubmissionHandler = handler;
					switch (achievement.steamParams.statType)
					{
					case SteamAchievementStatType.Float:
						SteamUserStats.SetStat(achievement.steamParams.statID, (float)currentValue);
						m_storeStat = true;
						break;
					case SteamAchievementStatType.Int:
						// The cast truncates, so a currentValue of 3.7 is written as 3.
						SteamUserStats.SetStat(achievement.steamParams.statID, (int)currentValue);
						m_storeStat = true;
						break;
					}
				});
			}
			else if (percent < 100.0)
			{
				handler(null);
			}
			else
			{
				m_achievementSubmissions.Add(delegate
				{
					List<Action<string>> handlers = default(List<Action<string>>);
					if (!m_achievementSubmissionHandlers.TryGetValue(id, out handlers))
					{
						handlers = new List<Action<string>>();
						m_achievementSubmissionHandlers.Add(id, handlers);
					}
					handlers.Add(handler);
					SteamUserStats.SetAchievement(id);
					m_storeStat = true;
				});
			}
		}

		public void SubmitLeaderboard(string id, long value, Action<string> handler)
		{
			if (m_initialized)
			{
			}
		}

		public void ShowAchievementsUI()
		{
			if (m_initialized)
			{
			}
		}

		public void ShowLeaderboardUI()
		{
			if (m_initialized)
			{
			}
		}

		/// <summary>
		/// Order matters here. Loads wait for stats, all unlock requests run together and at most
		/// one stat write starts per frame. StoreStats runs last, so it sends whatever the earlier
		/// steps set in the same frame.
		/// </summary>
		public void Update()
		{
			if (m_initialized)
			{
				if (m_hasStats && m_achievementRequests.Count > 0)
				{
					m_achievementRequests.ForEach(delegate(Action a)
					{
						a();
					});
					m_achievementRequests.Clear();
				}
				if (m_achievementSubmissions.Count > 0)
				{
					m_achievementSubmissions.ForEach(delegate(Action s)
					{
						s();
					});
					m_achievementSubmissions.Clear();
				}
				if (!m_onStatSubmission && m_statSubmissions.Count > 0)
				{
					Action action = m_statSubmissions.Dequeue();
					m_onStatSubmission = true;
					action();
				}
				if (m_storeStat)
				{
					m_storeStat = false;
					SteamUserStats.StoreStats();
				}
			}
		}

		private void OnAchievementStored(UserAchievementStored_t pCallback)
		{
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				string achievementID = pCallback.m_rgchAchievementName;
				Achievement achievement = GetAchievement(achievementID);
				if (achievement != null)
				{
					// A max progress of zero means an unlock. Otherwise this is a progress notice,
					// where 3 of 10 gives 30 percent.
					if (pCallback.m_nMaxProgress == 0)
					{
						achievement.percentCompleted = 100.0;
					}
					else
					{
						achievement.currentValue = pCallback.m_nCurProgress;
						achievement.value = pCallback.m_nMaxProgress;
						achievement.percentCompleted = achievement.currentValue * 100.0 / achievement.value;
					}
				}
				List<Action<string>> handlers = default(List<Action<string>>);
				if (m_achievementSubmissionHandlers.TryGetValue(achievementID, out handlers))
				{
					// Every handler waiting on the id is told success, even on a progress notice,
					// and the list is then emptied.
					handlers.ForEach(delegate(Action<string> h)
					{
						h(null);
					});
					handlers.Clear();
				}
			}
		}

		private void OnUserStatsStored(UserStatsStored_t pCallback)
		{
			if ((ulong)m_GameID == pCallback.m_nGameID)
			{
				// Clearing the flag lets Update start the next queued stat write.
				m_onStatSubmission = false;
				if (m_currentStatSubmissionHandler != null)
				{
					// The handler is cleared before it is called, so it runs only once even if it
					// queues another write.
					Action<string> handler = m_currentStatSubmissionHandler;
					m_currentStatSubmissionHandler = null;
					handler((pCallback.m_eResult == EResult.k_EResultOK) ? null : "error");
				}
			}
		}

		private void OnUserStatsReceived(UserStatsReceived_t pCallback)
		{
			if (SteamManager.Initialized && pCallback.m_nGameID == (ulong)m_GameID)
			{
				if (pCallback.m_eResult != EResult.k_EResultOK)
				{
					LOG.Warning("RequestStats - failed, " + pCallback.m_eResult);
					return;
				}
				LOG.Log("Received stats and achievements from Steam\n");
				// Configured ids that Steam does not know are skipped and get no record, so
				// SubmitAchievement later reports them as unknown.
				foreach (IAchievementParams achievementParams in m_achievementParams)
				{
					string achievementID = achievementParams.id;
					if (!SteamUserStats.GetAchievement(achievementID, out bool pbAchieved))
					{
						LOG.Warning("SteamUserStats.GetAchievement failed for Achievement " + achievementID + "\nIs it registered in the Steam Partner site?");
						continue;
					}
					Achievement achievement = default(Achievement);
					if (!m_achievements.TryGetValue(achievementID, out achievement))
					{
						achievement = new Achievement(achievementID);
						m_achievements.Add(achievementID, achievement);
					}
					// Progress starts from the unlock flag, and unlocked achievements stop here
					// without becoming stat-backed.
					achievement.percentCompleted = (pbAchieved ? 100 : 0);
					achievement.title = SteamUserStats.GetAchievementDisplayAttribute(achievementID, "name");
					achievement.description = SteamUserStats.GetAchievementDisplayAttribute(achievementID, "desc");
					achievement.value = achievementParams.value;
					if (pbAchieved)
					{
						continue;
					}
					IAchievementParams_Steam achievementParams_Steam = achievementParams as IAchievementParams_Steam;
					if (achievementParams_Steam == null || string.IsNullOrEmpty(achievementParams_Steam.statID))
					{
						continue;
					}
					// steamParams is set before the stat is read, so a failed read leaves the
					// achievement stat-backed at 0 percent.
					achievement.steamParams = achievementParams_Steam;
					double statValue = 0.0;
					switch (achievementParams_Steam.statType)
					{
					case SteamAchievementStatType.Float:
					{
						if (!SteamUserStats.GetStat(achievementParams_Steam.statID, out float floatStat))
						{
							continue;
						}
						statValue = floatStat;
						break;
					}
					case SteamAchievementStatType.Int:
					{
						if (!SteamUserStats.GetStat(achievementParams_Steam.statID, out int intStat))
						{
							continue;
						}
						statValue = (double)intStat;
						break;
					}
					default:
						continue;
					}
					achievement.currentValue = statValue;
					// A stat of 7 against a value of 20 gives 35 percent. With a value of 0, the
					// double division yields infinity, or NaN when the stat is also 0.
					achievement.percentCompleted = statValue * 100.0 / achievement.value;
				}
				// This is set even when some achievements were skipped. A non-OK result returns
				// early and leaves pending loads waiting for a later successful callback.
				m_hasStats = true;
			}
		}

		private Achievement GetAchievement(string id)
		{
			Achievement value = default(Achievement);
			m_achievements.TryGetValue(id, out value);
			return value;
		}

		/// <summary>
		/// Friend ids come first, in order, with the player's id in the final slot, so the array is
		/// always one longer than the friend list.
		/// </summary>
		private string[] GetAllUserDs()
		{
			string[] array = new string[m_friends.Length + 1];
			for (int i = 0; i < m_friends.Length; i++)
			{
				array[i] = m_friends[i].id;
			}
			array[m_friends.Length] = profile.id;
			return array;
		}
	}
}
