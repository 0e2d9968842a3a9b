namespace pellavel.store.helpers
{
	/// <summary>
	/// An amount of one item within a price.
	/// </summary>
	public class ItemPrice : IItemPrice
	{
		public ItemPrice(string itemID, int amount)
		{
			this.itemID = itemID;
			this.amount = amount;
		}

		public string itemID { get; private set; }
		public int amount { get; private set; }
	}
}
