namespace pellavel.store
{
	/// <summary>
	/// A good of the store catalogue: its buying price, and whether buying it grants a lifetime
	/// right instead of an amount.
	/// </summary>
	public interface IGood : IItem
	{
		IPrice price { get; }
		bool lifetime { get; }
	}
}
