namespace pellavel.store
{
	/// <summary>
	/// Anything the store knows by id.
	/// </summary>
	public interface IItem
	{
		string id { get; }
	}
}
