namespace pellavel.store
{
	/// <summary>
	/// A price paid in goods of the storage: each entry is an item id and an amount.
	/// </summary>
	public interface IStorePrice : IPrice
	{
		IItemPrice[] prices { get; }
	}
}
