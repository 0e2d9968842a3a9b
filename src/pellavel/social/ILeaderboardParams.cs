namespace pellavel.social
{
	/// <summary>
	/// A leaderboard's settings (PellaVelLeaderboard): its id.
	/// </summary>
	public interface ILeaderboardParams
	{
		string id { get; }
	}
}
