using System;

namespace pellavel.social
{
	/// <summary>
	/// A platform service behind Social: sign-in, friends and achievements. Results come through
	/// the handlers, with a null error on success.
	/// </summary>
	public interface ISocialProvider
	{
		bool authenticated { get; }

		void Init(IAchievementParams[] achievements, object state);
		object GetState();
		void Authenticate(Action<string> handler);
		void LoadFriends(Action<string> handler);
		void LoadAchievements(string[] ids, Action<IAchievement[], string> handler);
		void SubmitAchievement(string id, double percent, double currentValue, Action<string> handler);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
		void Update();
	}
}
