namespace pellavel.social
{
	/// <summary>
	/// An achievement's progress as the provider reports it.
	/// </summary>
	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		double currentValue { get; }
		string title { get; }
		string description { get; }
	}
}
