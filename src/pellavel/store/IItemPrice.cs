/*
 * One entry of a goods price: amount of the item itemID.
 */
namespace pellavel.store
{
	public interface IItemPrice
	{
		string itemID { get; }
		int amount { get; }
	}
}
