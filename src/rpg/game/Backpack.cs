/*
 * Fixed-size inventory of slots, each holding one item reference and a count. Items are looked up
 * by instanceID. Non-instance items stack into the slot that already holds them, while each
 * instance item needs its own empty slot. Public methods check indexes and arguments and return
 * false, null, 0 or -1 instead of throwing. Slot keeps the rule that it is empty exactly when its
 * amount is zero, and it clears its item at that point. The slot array is the serialized state.
 */
using rpg.gameitem;
using System;
using System.Runtime.Serialization;

namespace rpg.game
{
	[DataContract]
	public class Backpack : IBackpack
	{
		[DataMember]
		private Slot[] m_slots = new Slot[0];

		public Backpack(int slotCount)
		{
			m_slots = new Slot[slotCount];
			for (int i = 0; i < slotCount; i++)
				m_slots[i] = new Slot();
		}

		public IBackpackSlot[] slots
		{
			get { return m_slots; }
		}

		public int slotCount
		{
			get { return m_slots.Length; }
		}

		public IBackpackSlot GetSlot(int slotIndex)
		{
			if (slotIndex < 0 || slotIndex >= m_slots.Length)
				return null;
			return m_slots[slotIndex];
		}

		public IBackpackSlot GetSlot(GameItem gi)
		{
			// gi is tested through its bool conversion, so a null item yields null.
			return gi ? GetSlotInt(gi) : null;
		}

		public IBackpackSlot GetSlot(string entityID)
		{
			return !String.IsNullOrEmpty(entityID) ? GetSlotInt(entityID) : null;
		}

		public int GetSlotIndex(string entityID)
		{
			return !String.IsNullOrEmpty(entityID) ? GetSlotIndexInt(entityID) : -1;
		}

		public bool HasItem(GameItem gi)
		{
			return gi && GetSlotInt(gi) != null;
		}

		public bool HasItem(string entityID)
		{
			return !String.IsNullOrEmpty(entityID) && GetSlotInt(entityID) != null;
		}

		public int GetAmount(GameItem gi)
		{
			var slot = GetSlotInt(gi);
			return slot != null ? slot.amount : 0;
		}

		public int GetAmount(string entityID)
		{
			if (String.IsNullOrEmpty(entityID))
				return 0;
			var slot = GetSlotInt(entityID);
			return slot != null ? slot.amount : 0;
		}

		public bool HasEmptySlot()
		{
			foreach (var slot in m_slots)
			{
				if (slot.empty)
					return true;
			}
			return false;
		}

		public int GetEmptySlotCount()
		{
			int count = 0;
			foreach (var slot in m_slots)
			{
				if (slot.empty)
					count++;
			}
			return count;
		}

		public bool CanPut(GameItem gi, int amount)
		{
			if (!gi || amount <= 0)
				return false;
			var slot = GetSlotInt(gi);
			// An instance item cannot share a slot, so one that is already held blocks another put
			// even when empty slots remain.
			if (gi.instance)
				return slot == null && HasEmptySlot();
			// A stackable item fits if it is already held or if any slot is free.
			return slot != null || HasEmptySlot();
		}

		public bool CanPutByItemID(string itemID, int amount)
		{
			if (String.IsNullOrEmpty(itemID) || amount <= 0)
				return false;
			// Any empty slot is enough. Otherwise the ID must match an item already held that is
			// not an instance item.
			if (HasEmptySlot())
				return true;
			var slot = GetSlotInt(itemID);
			return slot != null && !slot.item.instance;
		}

		public bool Put(GameItem gi, int amount)
		{
			if (!CanPut(gi, amount))
				return false;
			Slot slot;
			if (!gi.instance)
			{
				// Stackable items go onto their existing stack before an empty slot is used.
				slot = GetSlotInt(gi);
				if (slot)
					return slot.Put(amount);
			}
			slot = GetEmptySlot();
			if (!slot)
				return false;
			return slot.Put(gi, amount);
		}

		public bool Put(GameItem gi, int amount, int slotIndex)
		{
			if (slotIndex < 0 || slotIndex >= m_slots.Length)
				return false;
			if (!CanPut(gi, amount))
				return false;

			var slot = m_slots[slotIndex];
			if (slot.empty)
				return slot.Put(gi, amount);
			else if (slot.item != gi || gi.instance)
				return false;
			return slot.Put(amount);
		}

		public bool SwapSlots(int slotIndex1, int slotIndex2)
		{
			if (slotIndex1 < 0 || slotIndex2 < 0 || slotIndex1 >= m_slots.Length || slotIndex2 >= m_slots.Length)
				return false;

			var slot1 = m_slots[slotIndex1];
			var slot2 = m_slots[slotIndex2];
			var item = slot1.item;
			var amount = slot1.amount;
			// When slot2 is empty, Put with a null item fails and slot1 stays empty. The item
			// therefore simply moves to slot2, and the call still returns true.
			slot1.SetEmpty();
			slot1.Put(slot2.item, slot2.amount);
			slot2.SetEmpty();
			slot2.Put(item, amount);
			return true;
		}

		public bool ClearSlot(int slotIndex)
		{
			if (slotIndex < 0 || slotIndex >= m_slots.Length)
				return false;
			var slot = m_slots[slotIndex];
			if (slot.empty)
				return false;
			slot.SetEmpty();
			return true;
		}

		public bool Take(GameItem gi, int amount)
		{
			if (amount <= 0 || !gi)
				return false;
			var slot = GetSlotInt(gi);
			// Fails when the slot holds fewer than amount, leaving the count unchanged.
			return slot != null ? slot.Take(amount) : false;
		}

		public bool Take(string entityID, int amount)
		{
			if (amount <= 0 || String.IsNullOrEmpty(entityID))
				return false;
			var slot = GetSlotInt(entityID);
			return slot != null ? slot.Take(amount) : false;
		}

		private Slot GetEmptySlot()
		{
			foreach (var slot in m_slots)
			{
				if (slot.empty)
					return slot;
			}
			return null;
		}

		private Slot GetSlotInt(GameItem gi)
		{
			return GetSlotInt(gi.instanceID);
		}

		private Slot GetSlotInt(string entityID)
		{
			foreach (var slot in m_slots)
			{
				if (!slot.empty && slot.item.instanceID == entityID)
					return slot;
			}
			return null;
		}

		private int GetSlotIndexInt(string entityID)
		{
			for (int i = 0; i < m_slots.Length; i++)
			{
				var slot = m_slots[i];
				if (!slot.empty && slot.item.instanceID == entityID)
					return i;
			}
			return -1;
		}

		[DataContract]
		private class Slot : IBackpackSlot
		{
			[DataMember]
			public GameItem item { get; private set; }

			[DataMember]
			public int amount { get; private set; }

			public bool empty
			{
				get { return amount == 0; }
			}

			public Slot()
			{
				SetEmpty();
			}

			public static implicit operator bool(Slot r)
			{
				// Lets `if (slot)` mean "not null", matching how GameItem values are tested.
				return !Object.ReferenceEquals(r, null);
			}

			public void SetEmpty()
			{
				item = null;
				amount = 0;
			}

			public bool Put(GameItem _item, int _amount)
			{
				if (!this.empty)
					return false;

				if (!_item || _amount <= 0)
					return false;

				item = _item;
				amount = _amount;
				return true;
			}

			public bool Put(int _amount)
			{
				if (this.empty)
					return false;

				// An amount of zero is accepted and leaves the count unchanged.
				if (_amount < 0)
					return false;

				amount += _amount;
				return true;
			}

			public bool Take(int _amount)
			{
				if (this.empty)
					return false;

				if (_amount < 0)
					return false;

				if (amount < _amount)
					return false;

				amount -= _amount;
				// Taking everything also clears the item; for example, amount 3 minus 3 leaves an
				// empty slot with a null item.
				if (amount == 0)
					SetEmpty();

				return true;
			}
		}
	}
}
