namespace pellavel.social
{
	/// <summary>
	/// A leaderboard's settings (PellaVelLeaderboard). Nothing reads them through this interface.
	/// </summary>
	public interface ILeaderboardParams
	{
	}
}
