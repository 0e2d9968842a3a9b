namespace pellavel.social
{
	/// <summary>
	/// A user's leaderboard entry as the provider reports it. Nothing reads it through this
	/// interface.
	/// </summary>
	public interface ILeaderboard
	{
	}
}
