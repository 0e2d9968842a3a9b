/*
 * Rolls item drops from tables of rows and keeps a persisted count of how many more rolls each
 * recently dropped item is excluded for. Init builds one Drop per table, and each Drop's items ask
 * the manager whether they are excluded. On each DropManager.Drop call, the table first rolls its
 * items. Any dropped item that has exclusion settings gets a new counter. Then every counter for
 * an item in that table goes down by one.
 */
namespace rpg.game
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using UnityEngine;

	//==========================================================
	public class Drop
	{
		float m_probability = -1;
		pellavel.RandomItemGenerator<Item> m_generator = new pellavel.RandomItemGenerator<Item>();
		List<Item> m_alwaysItems = new List<Item>();

		/// <summary>
		/// p needs at least one row; the first row's prob sets the chance for the whole table. Rows
		/// with no item name or a count of 0 or less are skipped. Rows with always &gt; 0 drop on
		/// every successful roll, and the rest compete in the generator.
		/// </summary>
		public Drop(xlsdata.Drops.Params[] p, Func<string, bool> isExcluded)
		{
			m_probability = p[0].prob;
			var items = new List<string>(p.Length);
			foreach (var i in p)
			{
				if (string.IsNullOrEmpty(i.item) || i.count <= 0)
					continue;
				var item = new Item(i, isExcluded);
				if (i.always > 0)
					m_alwaysItems.Add(item);
				else
					m_generator.Add(item);
				items.Add(i.item);
			}
			this.allItems = items.ToArray();
		}
		public string[] allItems { get; private set; }

		public Dictionary<string, int> GenerateDrop()
		{
			if (m_probability <= 0f)
				return null;

			// The table drops nothing when the random value is greater than the probability. For
			// example, with prob 0.25 a roll of 0.6 returns null.
			if (m_probability < pellavel.math.Random.Default.nextFloat)
				return null;

			// The weights change as exclusion counters change, so the generator is recalculated
			// before every pick.
			m_generator.Recalculate();
			var item = m_generator.GetItem();
			if (item == null && m_alwaysItems.Count == 0)
				return null;

			var drop = new Dictionary<string, int>();
			// Counts are drawn between count and count2+1 as bounds. Results are keyed by item
			// name, so if the picked item has the same name as an always item, its count
			// overwrites the always item's count.
			foreach (var i in m_alwaysItems)
				drop[i.item] = pellavel.math.Random.Default.Next(i.count, i.count2+1);
			if (item != null)
				drop[item.item] = pellavel.math.Random.Default.Next(item.count, item.count2+1);
			return drop;
		}

		//=========================================================
		private class Item : pellavel.IRandomItemGeneratorItem
		{
			public string item;
			public int count;
			public int count2;
			public float probability;
			Func<string, bool> isExcluded;

			public Item(xlsdata.Drops.Params p, Func<string, bool> _isExcluded)
			{
				this.item = p.item;
				this.count = p.count;
				this.count2 = p.count2;
				this.probability = p.sub_prob;
				// Negative counts become 0, and count2 is raised to count, so the range is never
				// inverted. For example, count 3 with count2 1 gives the range 3..3.
				if (count < 0)
					count = 0;
				if (count2 < count)
					count2 = count;
				isExcluded = _isExcluded;
			}

			float pellavel.IRandomItemGeneratorItem.probability 
			{
				get
				{
					// An excluded item reports weight 0 to the generator, so it cannot be picked
					// while its counter is above zero.
					if (isExcluded(item))
						return 0;
					return probability; 
				}
			}
		}
	}

	//==========================================================
	[DataContract]
	public class DropManager
	{
		/// <summary>
		/// Only the counters are data members, so they persist. The exclusion settings and drop
		/// tables are rebuilt by Init.
		/// </summary>
		[DataMember] Dictionary<string, int> m_exclusionCounters = new Dictionary<string, int>();
		Dictionary<string, xlsdata.DropItems.Params> m_exclusions = new Dictionary<string, xlsdata.DropItems.Params>();
		Dictionary<string, Drop> m_drops = new Dictionary<string, Drop>();

		public DropManager() 
		{
		}

		public void Init(xlsdata.DropItems.Params[] param, xlsdata.Drops.Params[][] drops)
		{
			foreach (var p in param)
			{
				if (string.IsNullOrEmpty(p.item))
					continue;
				// Items without a positive next_drop are never excluded after they drop.
				if (p.next_drop <= 0)
					continue;
				m_exclusions[p.item] = p;
			}

			foreach (var drop in drops)
			{
				var id = drop[0].id;
				if (string.IsNullOrEmpty(id))
					continue;
				// Each table is keyed by its first row's id, and a later table with the same id
				// replaces the earlier one.
				m_drops[id] = new Drop(drop, IsExcluded);
			}
		}

		public Dictionary<string, int> Drop(string dropID)
		{
			Drop drop;
			if (!m_drops.TryGetValue(dropID, out drop))
				return null;
			var list = drop.GenerateDrop();
			if (list!=null)
				foreach (var i in list)
				{
					OnDropItem(i.Key);
				}
			// This decrement runs even when the roll produced nothing. It covers every item named
			// in the table, including the one just given a counter. That is why OnDropItem stores
			// count + 1: a draw of 3 is stored as 4 and becomes 3 before this call returns.
			foreach (var item in drop.allItems)
			{
				int count;
				if (m_exclusionCounters.TryGetValue(item, out count))
				{
					if (count > 0)
						m_exclusionCounters[item]--;
				}
			}
			return list;
		}

		bool IsExcluded(string id)
		{
			int count;
			m_exclusionCounters.TryGetValue(id, out count);
			return count > 0;
		}

		private void OnDropItem(string id)
		{
			if (string.IsNullOrEmpty(id))
				return;
			xlsdata.DropItems.Params excl;
			if (!m_exclusions.TryGetValue(id, out excl))
				return;
			int count = pellavel.math.Random.Default.Next(excl.next_drop, excl.next_drop2);
			// The counter is overwritten, not added to, so a second drop resets the exclusion
			// window.
			m_exclusionCounters[id] = count + 1;
		}
	}
}
