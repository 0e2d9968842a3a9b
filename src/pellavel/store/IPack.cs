namespace pellavel.store
{
	/// <summary>
	/// A bundle of goods offered as one. Nothing offers packs yet.
	/// </summary>
	public interface IPack
	{
	}
}
