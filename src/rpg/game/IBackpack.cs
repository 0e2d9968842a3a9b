using rpg.gameitem;

namespace rpg.game
{
	/// <summary>
	/// Read-only view of a hero's backpack; changes go through the hero.
	/// </summary>
	public interface IBackpack
	{
		IBackpackSlot[] slots { get; }
		int slotCount { get; }
		IBackpackSlot GetSlot(int slotIndex);
		IBackpackSlot GetSlot(string entityID);
		int GetSlotIndex(string entityID);
		bool HasItem(GameItem gi);
		bool HasItem(string entityID);
		int GetAmount(GameItem gi);
		int GetAmount(string entityID);
		int GetEmptySlotCount();
		bool CanPut(GameItem gi, int amount);
		bool CanPutByItemID(string itemID, int amount);
	}
}
