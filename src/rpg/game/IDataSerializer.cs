namespace rpg.game
{
	/// <summary>
	/// Converts data to and from its stored form ST.
	/// </summary>
	public interface IDataSerializer<ST>
	{
		ST Serialize<T>(T data);
		T Deserialize<T>(ST data);
	}
}
