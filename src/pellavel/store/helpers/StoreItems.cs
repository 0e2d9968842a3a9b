using System.Collections.Generic;

namespace pellavel.store.helpers
{
	/// <summary>
	/// A catalogue of goods by id; a later good with the same id replaces the earlier one.
	/// </summary>
	public class StoreItems : IStoreItems
	{
		private Dictionary<string, IGood> m_goods = new Dictionary<string, IGood>();

		/// <summary>
		/// Replaces the catalogue. Packs are not sold yet, so only the goods are kept.
		/// </summary>
		public void Set(IGood[] goods, IPack[] packs)
		{
			m_goods.Clear();
			foreach (var good in goods)
				m_goods[good.id] = good;
		}

		public IGood GetGood(string id)
		{
			IGood good;
			m_goods.TryGetValue(id, out good);
			return good;
		}
	}
}
