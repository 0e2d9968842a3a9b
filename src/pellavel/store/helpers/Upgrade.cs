namespace pellavel.store.helpers
{
	/// <summary>
	/// Base of one upgrade step; subclasses set m_price (null: the step cannot be bought).
	/// </summary>
	public class Upgrade : IUpgrade
	{
		protected IStorePrice m_price;

		public IStorePrice price
		{
			get { return m_price; }
		}
	}
}
