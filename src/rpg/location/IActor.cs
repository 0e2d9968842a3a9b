namespace rpg.location
{
	/// <summary>
	/// Marks a location object that may interact with others (a hero).
	/// </summary>
	public interface IActor
	{
	}
}
