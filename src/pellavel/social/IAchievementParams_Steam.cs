namespace pellavel.social
{
	/// <summary>
	/// Steam settings of an achievement unlocked from a user stat: the stat's id and type.
	/// </summary>
	public interface IAchievementParams_Steam
	{
		SteamAchievementStatType statType { get; }
		string statID { get; }
	}
}
