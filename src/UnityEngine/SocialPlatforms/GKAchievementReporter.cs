/*
 * Reports achievement progress. On an iPhone player with Game Center active, it calls the native
 * _ReportAchievement, which also receives the banner flag. Everywhere else it goes through
 * Social.ReportProgress with no callback, and showsCompletionBanner is dropped.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace UnityEngine.SocialPlatforms
{
    public class GKAchievementReporter
    {
        [DllImport("__Internal")]
        private static extern void _ReportAchievement(string achievementID, float progress, bool showsCompletionBanner);

        public static void ReportAchievement(string achievementID, float progress, bool showsCompletionBanner)
        {
            if (Social.Active is UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _ReportAchievement(achievementID, progress, showsCompletionBanner);
            }
            else
            {
                Social.ReportProgress(achievementID, progress, null);
            }
        }
    }
}
