namespace pellavel.store
{
	/// <summary>
	/// Any price: paid in goods (IStorePrice) or with real money (helpers.MarketPrice).
	/// </summary>
	public interface IPrice
	{
	}
}
