using System.Collections.Generic;

namespace pellavel
{
	/// <summary>
	/// Picks one item at random, weighted by the probabilities read at the last Recalculate.
	/// </summary>
	public class RandomItemGenerator<T> where T : IRandomItemGeneratorItem
	{
		private List<T> m_items = new List<T>();
		private float[] m_bounds = new float[0];
		private float m_total;

		public void Add(T item)
		{
			m_items.Add(item);
		}

		public void Recalculate()
		{
			m_bounds = new float[m_items.Count];
			m_total = 0;
			for (int i = 0; i < m_bounds.Length; i++)
			{
				var p = m_items[i].probability;
				if (p > 0) m_total += p;
				m_bounds[i] = m_total;
			}
		}

		/// <summary>
		/// Returns default (null) when no item has a positive weight.
		/// </summary>
		public T GetItem()
		{
			if (m_total <= 0)
				return default(T);
			var r = math.Random.Default.nextFloat * m_total;
			// The first bound that reaches the total belongs to the last weighted item, which
			// also takes a draw rounded up to the total.
			for (int i = 0; i < m_bounds.Length; i++)
				if (r < m_bounds[i] || m_bounds[i] >= m_total)
					return m_items[i];
			return default(T);
		}
	}
}
