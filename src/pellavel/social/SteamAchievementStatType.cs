/*
 * The value type of the Steam user stat behind an achievement.
 */
namespace pellavel.social
{
	public enum SteamAchievementStatType
	{
		Float,
		Int
	}
}
