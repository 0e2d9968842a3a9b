/*
 * Keeps the game's own record of achievement progress and leaderboard values, persists it through
 * an opaque State object and mirrors it to a Steam social provider. Init merges the configured
 * achievements with saved progress. After authentication, LoadFriends leads to
 * RequestAchievementsAndLeaderboards, which keeps the higher of local and provider progress and
 * sets m_hasAchievements. AddAchievementProgress changes the local record and queues a submission,
 * and Update flushes that queue only once m_hasAchievements is set. Until Init succeeds, the
 * public methods do nothing or return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace pellavel.social
{
	public class Social
	{
		/// <summary>
		/// Only id, percentCompleted and currentValue are data members. value comes from
		/// configuration in Init, and title and description come from the provider.
		/// </summary>
		[DataContract]
		private class Achievement : IAchievement, IAchievementParams
		{
			[DataMember]
			public string id
			{
				get;
				set;
			}

			[DataMember]
			public double percentCompleted
			{
				get;
				set;
			}

			[DataMember]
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

			/// <summary>
			/// Anything at 99.99 or above counts as achieved, so accumulated percentages that fall
			/// a rounding error short of 100 still count.
			/// </summary>
			public bool achieved => percentCompleted >= 99.99;
		}

		/// <summary>
		/// Tracks one leaderboard's local value and whether the server holds it. A false uploaded
		/// means the value still needs sending.
		/// </summary>
		public class LeaderboardData
		{
			private string m_id = null;

			private long m_value = 0L;

			private bool m_cumulative = false;

			public string leaderboardID => m_id;

			public long value => m_value;

			public bool uploaded
			{
				get;
				private set;
			}

			internal LeaderboardData(string id)
			{
				m_id = id;
			}

			/// <summary>
			/// A server value below the local one marks the board as not uploaded, so the higher
			/// local value is sent again. An equal or higher server value is adopted and counts as
			/// uploaded.
			/// </summary>
			internal void SetServerValue(long value)
			{
				if (value < m_value)
				{
					uploaded = false;
					return;
				}
				m_value = value;
				uploaded = true;
			}

			/// <summary>
			/// Zero and negative values are ignored. In the non-cumulative case only a new best is
			/// kept: with 50 stored, 30 is ignored, while 80 replaces it and clears uploaded.
			/// </summary>
			public void SetValue(long value)
			{
				if (value <= 0)
				{
					return;
				}
				if (m_cumulative)
				{
					m_value += value;
					uploaded = false;
				}
				else
				{
					if (value <= m_value)
					{
						return;
					}
					m_value = value;
					uploaded = false;
				}
			}

			/// <summary>
			/// Negative values are ignored, and a reset to 0 counts as already uploaded.
			/// </summary>
			internal void Reset(long value)
			{
				if (value >= 0)
				{
					m_value = value;
					uploaded = (m_value == 0);
				}
			}

			internal void SetUploaded()
			{
				uploaded = true;
			}
		}

		[DataContract]
		private class UserProfile : IUserProfile
		{
			[DataMember]
			private Dictionary<string, long> scores = new Dictionary<string, long>();

			[DataMember]
			public string id
			{
				get;
				set;
			}

			[DataMember]
			public string name
			{
				get;
				set;
			}

			/// <summary>
			/// Returns -1 for a null or empty id, or for a board with no score, so a missing score
			/// differs from a score of 0.
			/// </summary>
			public long GetScore(string leaderboardID)
			{
				if (string.IsNullOrEmpty(leaderboardID))
				{
					return -1L;
				}
				long value = 0L;
				if (scores.TryGetValue(leaderboardID, out value))
				{
					return value;
				}
				return -1L;
			}

			public Dictionary<string, long> GetScores()
			{
				return new Dictionary<string, long>(scores);
			}

			public void SetScore(string id, long value)
			{
				if (!string.IsNullOrEmpty(id))
				{
					scores[id] = value;
				}
			}
		}

		private class State
		{
			public Achievement[] achievements;

			/// <summary>
			/// Provider state is keyed by provider name, so a saved State carries data for the
			/// provider that wrote it.
			/// </summary>
			public Dictionary<string, object> providerStates = new Dictionary<string, object>();
		}

		private enum ShowUIScreen
		{
			None,
			Achievements,
			Leaderboard
		}

		private ShowUIScreen m_showUIScreenOnAuthenticate = ShowUIScreen.None;

		private ISocialProvider m_provider = null;

		private string m_providerName = null;

		private Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();

		private Dictionary<string, LeaderboardData> m_leaderboards = new Dictionary<string, LeaderboardData>();

		private List<Action> m_achievementSubmissions = new List<Action>();

		private List<UserProfile> m_savedFriends = new List<UserProfile>();

		private State m_state = null;

		/// <summary>
		/// This is set once the provider's achievement list has been merged, and it gates the
		/// submission queue in Update.
		/// </summary>
		private bool m_hasAchievements = false;

		private bool m_initialized = false;

		public bool authenticated
		{
			get
			{
				if (m_initialized)
				{
					return m_provider.authenticated;
				}
				return false;
			}
		}

		public IUserProfile[] friends
		{
			get
			{
				return m_savedFriends.ToArray();
			}
		}

		public void Init(IAchievementParams[] achievements, ILeaderboardParams[] leaderboards, object state)
		{
			if (m_initialized)
			{
				return;
			}
			m_state = (state as State);
			if (m_state == null)
			{
				m_state = new State();
			}
			if (achievements == null)
			{
				achievements = new IAchievementParams[0];
			}
			try
			{
				m_providerName = "steam";
				m_provider = new Social_Steam();
				// The first entry for an id wins, and later duplicates are skipped. Each new
				// achievement queues a submission now, but the queued action reads the fields only
				// when it runs, so the saved progress merged below is what gets sent.
				foreach (IAchievementParams achievementParams in achievements)
				{
					if (!m_achievements.ContainsKey(achievementParams.id))
					{
						Achievement achievement = new Achievement();
						achievement.id = achievementParams.id;
						achievement.percentCompleted = 0.0;
						achievement.value = achievementParams.value;
						m_achievements.Add(achievement.id, achievement);
						Submit(achievement);
					}
				}
				if (leaderboards != null)
				{
					foreach (ILeaderboardParams leaderboardParams in leaderboards)
					{
						if (!m_leaderboards.ContainsKey(leaderboardParams.id))
						{
							m_leaderboards.Add(leaderboardParams.id, new LeaderboardData(leaderboardParams.id));
						}
					}
				}
				if (state != null && m_state.achievements != null)
				{
					// Saved entries whose id is no longer configured are dropped. Only progress is
					// restored, and value keeps its configured figure.
					foreach (Achievement saved in m_state.achievements)
					{
						Achievement configured = default(Achievement);
						if (m_achievements.TryGetValue(saved.id, out configured))
						{
							configured.percentCompleted = saved.percentCompleted;
							configured.currentValue = saved.currentValue;
						}
					}
				}
				object providerState = null;
				if (m_state.providerStates != null)
				{
					m_state.providerStates.TryGetValue(m_providerName, out providerState);
				}
				// An exception up to here is logged and leaves m_initialized false, so Init can be
				// called again. On that retry, ids already added are skipped.
				m_provider.Init(achievements, providerState);
				m_initialized = true;
			}
			catch (Exception ex)
			{
				LOG.Exception("Social", ex);
			}
		}

		/// <summary>
		/// Returns the same State object on each call, after refreshing its achievement snapshot
		/// and the provider's entry under "steam".
		/// </summary>
		public object GetState()
		{
			if (!m_initialized)
			{
				return null;
			}
			m_state.achievements = new Achievement[m_achievements.Count];
			m_achievements.Values.CopyTo(m_state.achievements, 0);
			m_state.providerStates[m_providerName] = m_provider.GetState();
			return m_state;
		}

		public void Authenticate()
		{
			if (m_initialized)
			{
				AuthenticateWithScreen(ShowUIScreen.None);
			}
		}

		public void ShowAchievementsUI()
		{
			if (m_initialized)
			{
				AuthenticateWithScreen(ShowUIScreen.Achievements);
			}
		}

		public void ShowLeaderboardUI()
		{
			if (m_initialized)
			{
				AuthenticateWithScreen(ShowUIScreen.Leaderboard);
			}
		}

		public IAchievement GetAchivement(string achievementID)
		{
			if (!m_initialized)
			{
				return null;
			}
			return GetAchivementInt(achievementID);
		}

		/// <summary>
		/// Progress of zero or less is ignored. The percentage grows by progress*100/value, so with
		/// a value of 20, adding 5 adds 25 percent, capped at 100. When value is 0 or the
		/// achievement is already achieved, only currentValue changes, but a submission is still
		/// queued.
		/// </summary>
		public void AddAchievementProgress(string id, float progress)
		{
			if (m_initialized && !(progress <= 0f))
			{
				Achievement achivementInt = GetAchivementInt(id);
				if (achivementInt != null)
				{
					achivementInt.currentValue += progress;
					if (!achivementInt.achieved && achivementInt.value > 0.0)
					{
						achivementInt.percentCompleted += (double)progress * 100.0 / achivementInt.value;
						if (achivementInt.percentCompleted > 100.0)
						{
							achivementInt.percentCompleted = 100.0;
						}
					}
					Submit(achivementInt);
				}
			}
		}

		public IAchievement[] GetAchivements()
		{
			if (!m_initialized)
			{
				return null;
			}
			return (from ach in m_achievements.Values
			select (IAchievement)ach).ToArray();
		}

		public LeaderboardData[] GetLeaderboards()
		{
			if (!m_initialized)
			{
				return null;
			}
			LeaderboardData[] array = new LeaderboardData[m_leaderboards.Count];
			m_leaderboards.Values.CopyTo(array, 0);
			return array;
		}

		public LeaderboardData GetLeaderboard(string leaderboardID)
		{
			if (!m_initialized)
			{
				return null;
			}
			LeaderboardData value = null;
			if (!m_leaderboards.TryGetValue(leaderboardID, out value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// The provider updates every frame. The queue is copied and cleared before it runs, so
		/// anything queued during the run waits for the next Update.
		/// </summary>
		public void Update()
		{
			if (m_initialized)
			{
				m_provider.Update();
				if (m_hasAchievements && m_achievementSubmissions.Count > 0)
				{
					Action[] array = m_achievementSubmissions.ToArray();
					m_achievementSubmissions.Clear();
					array.ForEach(delegate(Action s)
					{
						s();
					});
				}
			}
		}

		/// <summary>
		/// The screen is recorded first so that both the immediate path and the provider callback
		/// open it. An already authenticated user gets friends reloaded and the screen at once.
		/// </summary>
		private void AuthenticateWithScreen(ShowUIScreen screen)
		{
			try
			{
				m_showUIScreenOnAuthenticate = screen;
				if (!m_provider.authenticated)
				{
					m_provider.Authenticate(OnAuthenticated);
				}
				else
				{
					LoadFriends();
					ShowAuthenticateScreen();
				}
			}
			catch (Exception ex)
			{
				LOG.Exception("Social", ex);
			}
		}

		private void OnAuthenticated(string error)
		{
			if (!string.IsNullOrEmpty(error))
			{
				LOG.Error("Failed to authenticate user. error=" + error);
				return;
			}
			LOG.Log("Authenticated, checking achievements");
			ShowAuthenticateScreen();
			LoadFriends();
		}

		private void LoadFriends()
		{
			m_provider.LoadFriends(delegate
			{
				RequestAchievementsAndLeaderboards();
			});
		}

		private void RequestAchievementsAndLeaderboards()
		{
			// Merging keeps the higher of the local and provider progress, so neither side lowers
			// the other. Titles and descriptions are replaced only by non-empty text. An error
			// leaves m_hasAchievements false, which holds back queued submissions.
			m_provider.LoadAchievements(m_achievements.Keys.ToArray(), delegate(IAchievement[] achievements, string err)
			{
				if (!string.IsNullOrEmpty(err))
				{
					LOG.Error(err);
				}
				else
				{
					foreach (IAchievement achievement in achievements)
					{
						Achievement achivementInt = GetAchivementInt(achievement.id);
						if (achivementInt != null)
						{
							if (achivementInt.percentCompleted < achievement.percentCompleted)
							{
								achivementInt.percentCompleted = achievement.percentCompleted;
							}
							if (achivementInt.currentValue < achievement.currentValue)
							{
								achivementInt.currentValue = achievement.currentValue;
							}
							if (!string.IsNullOrEmpty(achievement.title))
							{
								achivementInt.title = achievement.title;
							}
							if (!string.IsNullOrEmpty(achievement.description))
							{
								achivementInt.description = achievement.description;
							}
						}
					}
					m_hasAchievements = true;
				}
			});
		}

		private void ShowAuthenticateScreen()
		{
			switch (m_showUIScreenOnAuthenticate)
			{
			case ShowUIScreen.Achievements:
				m_provider.ShowAchievementsUI();
				break;
			case ShowUIScreen.Leaderboard:
				m_provider.ShowLeaderboardUI();
				break;
			}
			m_showUIScreenOnAuthenticate = ShowUIScreen.None;
		}

		/// <summary>
		/// On error the board stays marked as not uploaded. On success a known board is marked
		/// uploaded.
		/// </summary>
		private void SubmitLeaderboardCallback(string id, string error)
		{
			if (!string.IsNullOrEmpty(error))
			{
				LOG.Log("unable to submit leaderboard " + id + " error:" + error);
				return;
			}
			LeaderboardData value = null;
			if (m_leaderboards.TryGetValue(id, out value))
			{
				value.SetUploaded();
			}
		}

		/// <summary>
		/// The closure holds the achievement object rather than a snapshot, so it sends whatever
		/// progress the object has when Update runs it. The provider's result is discarded.
		/// </summary>
		private void Submit(Achievement a)
		{
			m_achievementSubmissions.Add(delegate
			{
				m_provider.SubmitAchievement(a.id, a.percentCompleted, a.currentValue, delegate
				{
				});
			});
		}

		private Achievement GetAchivementInt(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			Achievement value = null;
			m_achievements.TryGetValue(id, out value);
			return value;
		}
	}
}
