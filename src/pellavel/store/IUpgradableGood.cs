namespace pellavel.store
{
	/// <summary>
	/// A good instance whose parameters are raised upgrade by upgrade; each parameter keeps its
	/// current upgrade index.
	/// </summary>
	public interface IUpgradableGood : IGoodInstance
	{
		IUpgradeParameter GetParameter(string parameterID);
		int GetUpgradeIndex(string parameterID);
		bool SetUpgradeIndex(string parameterID, int upgradeIndex);
	}
}
