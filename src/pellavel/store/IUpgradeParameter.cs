namespace pellavel.store
{
	/// <summary>
	/// The ordered upgrades of one parameter; GetUpgrade gives null past the last one.
	/// </summary>
	public interface IUpgradeParameter
	{
		int upgradeCount { get; }
		IUpgrade GetUpgrade(int index);
	}
}
