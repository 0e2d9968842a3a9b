namespace pellavel.social
{
	/// <summary>
	/// An achievement's settings: its id and the value that completes it.
	/// </summary>
	public interface IAchievementParams
	{
		string id { get; }
		double value { get; }
	}
}
