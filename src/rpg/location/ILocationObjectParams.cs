namespace rpg.location
{
	/// <summary>
	/// Marks the init parameters of a location object.
	/// </summary>
	public interface ILocationObjectParams
	{
	}
}
