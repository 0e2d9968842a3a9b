// Stand-in for the engine's Social API (UnityEngine.Social, SocialPlatforms, GameCenter): a local platform that reports success.
using System;

namespace UnityEngine
{
	public static class Social
	{
		static SocialPlatforms.ISocialPlatform m_active = new SocialPlatforms.Local();

		public static SocialPlatforms.ISocialPlatform Active { get { return m_active; } set { m_active = value; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}

	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
		Texture2D image { get; }
	}

	/// <summary>The platform used where no other is set: every report succeeds.</summary>
	public class Local : ISocialPlatform
	{
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(true); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public sealed class GameCenterPlatform : Local { }
}
