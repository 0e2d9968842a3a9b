namespace pellavel.store
{
	/// <summary>
	/// One upgrade step and what it costs.
	/// </summary>
	public interface IUpgrade
	{
		IStorePrice price { get; }
	}
}
