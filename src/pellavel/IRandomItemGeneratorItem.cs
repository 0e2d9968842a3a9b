namespace pellavel
{
	public interface IRandomItemGeneratorItem
	{
		/// <summary>
		/// The item's weight; zero or less is never picked.
		/// </summary>
		float probability { get; }
	}
}
