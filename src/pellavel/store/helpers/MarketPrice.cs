using System;

namespace pellavel.store.helpers
{
	/// <summary>
	/// A real-money price, named by the platform market's product id; the store cannot take it.
	/// </summary>
	[Serializable]
	public class MarketPrice : IPrice
	{
		private string m_marketID;

		public void SetMarketID(string marketID)
		{
			m_marketID = marketID;
		}
	}
}
