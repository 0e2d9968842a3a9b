namespace pellavel.store
{
	/// <summary>
	/// The catalogue a store sells from.
	/// </summary>
	public interface IStoreItems
	{
		/// <summary>
		/// Null for an id the catalogue does not hold.
		/// </summary>
		IGood GetGood(string id);
	}
}
