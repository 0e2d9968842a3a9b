namespace pellavel.store
{
	/// <summary>
	/// An object with an identity of its own, as made by the store's instance factory.
	/// </summary>
	public interface IInstance
	{
		string instanceID { get; }
	}
}
