/*
 * Holds a list of item ID and amount pairs and merges two such prices by summing amounts for each
 * item ID. AddPrice drops entries with an empty ID or a non-positive amount.
 */
using System.Collections.Generic;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg
{
	public class Price : IStorePrice, IPrice
	{
		private List<IItemPrice> m_prices = new List<IItemPrice>();

		public Price()
		{}

		public IItemPrice[] prices 
        { 
            get { return m_prices.ToArray(); } 
        }

        public int priceCount
        {
            get { return m_prices.Count; }
        }

		public void AddPrice(string itemID, int amount)
		{
			if(!string.IsNullOrEmpty(itemID) && amount > 0)
			{
				m_prices.Add(new ItemPrice(itemID, amount));
			}
		}

		/// <summary>
		/// For example, {wood 3} plus {wood 2, stone 1} yields {wood 5, stone 1}, with one entry
		/// per item ID.
		/// </summary>
		public static Price operator+(Price p1, Price p2)
		{
			var items = new Dictionary<string, int>();
			p1.m_prices.ForEach((p) => 
				{
					if(items.ContainsKey(p.itemID))
					{
						items[p.itemID] += p.amount;
					}
					else
					{
						items.Add(p.itemID, p.amount);
					}
				});
            p2.m_prices.ForEach((p) =>
                {
                    if (items.ContainsKey(p.itemID))
                    {
                        items[p.itemID] += p.amount;
                    }
                    else
                    {
                        items.Add(p.itemID, p.amount);
                    }
                });
			var result = new Price();
			foreach(var i in items)
			{
				result.AddPrice(i.Key, i.Value);
			}
			return result;
		}
	}
}
