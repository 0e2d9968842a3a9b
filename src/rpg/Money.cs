/*
 * Wraps resource amounts as a mutable set that can be added to in place and tested for null with a
 * bool conversion.
 */
using UnityEngine;

namespace rpg
{
	public class Money : MoneyData
	{
		public Money() : base()
		{}

        public void Add(Type t, int amount)
        {
			// Writes the dictionary directly instead of going through Set, so a negative total is
			// logged but still stored.
			int resourceAmount = m_money [t];

			resourceAmount += amount;
            if(resourceAmount < 0)
            {
                pellavel.LOG.Error("negative resource amount detected");
            }
			m_money [t] = resourceAmount;
        }

		public static implicit operator bool(Money m)
		{
			return (MoneyData)m != null;
		}
    }
}
