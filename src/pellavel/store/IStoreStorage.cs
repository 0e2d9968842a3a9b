namespace pellavel.store
{
	/// <summary>
	/// Where a buyer keeps goods: amounts by item id, instances by instance id, and lifetime
	/// rights.
	/// </summary>
	public interface IStoreStorage
	{
		bool AddGoods(string id, int amount);
		bool TakeGoods(string id, int amount);
		int GetGoodAmount(string id);
		IGoodInstance GetGoodInstance(string instanceID);
		bool AddGoodInstance(IGoodInstance instance);
		bool TakeGoodInstance(string instanceID);
		bool HasLifetime(string id);
		void SetLifetime(string id);
	}
}
