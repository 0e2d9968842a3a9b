namespace pellavel.store
{
	/// <summary>
	/// A good that is kept one by one under its own instance id rather than as an amount.
	/// </summary>
	public interface IGoodInstance : IGood, IInstance
	{
	}
}
