using System;

namespace pellavel.store
{
	/// <summary>
	/// Buys, sells and upgrades goods for one buyer: catalogue prices are paid from the buyer's
	/// storage and the goods are put into it. A purchase that cannot be paid or stored changes
	/// nothing.
	/// </summary>
	public class Store
	{
		private IStoreItems m_items;
		private IStoreStorage m_storage;
		private Func<string, IInstance> m_createInstance;

		/// <summary>
		/// createInstance makes a new instance of a good bought by BuyItem(itemID, out instanceID).
		/// pp is not used.
		/// </summary>
		public void Init(IStoreItems items, IStoreStorage storage, Func<string, IInstance> createInstance, byte[] pp)
		{
			m_items = items;
			m_storage = storage;
			m_createInstance = createInstance;
		}

		/// <summary>
		/// Buys one of a good kept by amount, or its lifetime right once.
		/// </summary>
		public bool BuyItem(string itemID)
		{
			IGood good = m_items.GetGood(itemID);
			IStorePrice price = GetPrice(good);
			if (!CanPay(price))
				return false;
			if (good.lifetime)
			{
				if (m_storage.HasLifetime(itemID))
					return false;
				m_storage.SetLifetime(itemID);
			}
			else if (!m_storage.AddGoods(itemID, 1))
				return false;
			Pay(price);
			return true;
		}

		/// <summary>
		/// Buys a new instance of a good; instanceID is null when nothing was bought.
		/// </summary>
		public bool BuyItem(string itemID, out string instanceID)
		{
			instanceID = null;
			IStorePrice price = GetPrice(m_items.GetGood(itemID));
			if (!CanPay(price))
				return false;
			IGoodInstance instance = m_createInstance(itemID) as IGoodInstance;
			if (instance == null || !m_storage.AddGoodInstance(instance))
				return false;
			Pay(price);
			instanceID = instance.instanceID;
			return true;
		}

		/// <summary>
		/// Takes one of the good and gives the price.
		/// </summary>
		public bool SellItem(string itemID, IStorePrice price)
		{
			if (price == null || m_storage.GetGoodAmount(itemID) < 1 || !m_storage.TakeGoods(itemID, 1))
				return false;
			Receive(price);
			return true;
		}

		public bool SellItemInstance(string instanceID, IStorePrice price)
		{
			if (price == null || m_storage.GetGoodInstance(instanceID) == null || !m_storage.TakeGoodInstance(instanceID))
				return false;
			Receive(price);
			return true;
		}

		/// <summary>
		/// Pays the parameter's next upgrade and raises its index by one; fails past the last
		/// upgrade.
		/// </summary>
		public bool UpgradeInstance(string instanceID, string parameterID)
		{
			IUpgradableGood good = m_storage.GetGoodInstance(instanceID) as IUpgradableGood;
			IUpgradeParameter parameter = good != null ? good.GetParameter(parameterID) : null;
			if (parameter == null)
				return false;
			int index = good.GetUpgradeIndex(parameterID) + 1;
			IUpgrade upgrade = parameter.GetUpgrade(index);
			if (upgrade == null || !CanPay(upgrade.price) || !good.SetUpgradeIndex(parameterID, index))
				return false;
			Pay(upgrade.price);
			return true;
		}

		/// <summary>
		/// Null for a good not in the catalogue or one not priced in goods.
		/// </summary>
		private static IStorePrice GetPrice(IGood good)
		{
			return good != null ? good.price as IStorePrice : null;
		}

		private bool CanPay(IStorePrice price)
		{
			if (price == null)
				return false;
			foreach (var p in price.prices)
				if (m_storage.GetGoodAmount(p.itemID) < p.amount)
					return false;
			return true;
		}

		private void Pay(IStorePrice price)
		{
			foreach (var p in price.prices)
				m_storage.TakeGoods(p.itemID, p.amount);
		}

		private void Receive(IStorePrice price)
		{
			foreach (var p in price.prices)
				m_storage.AddGoods(p.itemID, p.amount);
		}
	}
}
