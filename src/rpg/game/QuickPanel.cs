/*
 * Fixed-size panel of slots holding entity ID strings, where assigning an ID moves it rather than
 * copying it, and out-of-range indexes give false or null or are ignored.
 */
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.game
{
	[DataContract]
	public class QuickPanel : IQuickPanel
	{
		[DataMember] string[] m_slots; //array of EntityIDs assigned to slots

		public QuickPanel( int slotCount )
		{
			m_slots = new string[slotCount];
		}

		public string[] slots { get{ return m_slots; } }
		public int slotCount { get { return m_slots.Length; } }

		public string GetItem( int slotIndex )
		{
			return IsValidIndex(slotIndex) ? m_slots[slotIndex] : null;
		}

		public bool SetSlot( int slotIndex, string entityID )
		{
			if( !IsValidIndex(slotIndex) )
				return false;

			if( string.IsNullOrEmpty(entityID) )
			{
				m_slots[slotIndex] = null;
				return true;
			}

			// Clears every existing copy so the ID occupies one slot only: an ID in slot 2 set to
			// slot 0 leaves slot 2 null.
			for( int i = 0 ; i < m_slots.Length ; ++i )
			{
				if( m_slots[i]==entityID )
					m_slots[i] = null;
			}

			m_slots[slotIndex] = entityID;
			return true;
		}
		
		public void ClearSlot( int slotIndex )
		{
			if( IsValidIndex(slotIndex) )
				m_slots[slotIndex] = null;
		}

		bool IsValidIndex(int slotIndex)
		{
			return slotIndex >= 0 && slotIndex < m_slots.Length;
		}
	}
}
