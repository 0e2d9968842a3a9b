using System.Collections.Generic;

namespace pellavel.store.helpers
{
	/// <summary>
	/// The upgrades of one parameter, in order: index 0 is the base step. Subclasses fill
	/// m_upgrades.
	/// </summary>
	public class UpgradeParameter<T> : IUpgradeParameter where T : Upgrade
	{
		protected List<T> m_upgrades = new List<T>();

		public UpgradeParameter(string parameterID)
		{
			this.parameterID = parameterID;
		}

		public string parameterID { get; private set; }

		public List<T> upgrades
		{
			get { return m_upgrades; }
		}

		public int upgradeCount
		{
			get { return m_upgrades.Count; }
		}

		/// <summary>
		/// Null for an index outside the list.
		/// </summary>
		public T GetUpgrade(int index)
		{
			return index >= 0 && index < m_upgrades.Count ? m_upgrades[index] : null;
		}

		IUpgrade IUpgradeParameter.GetUpgrade(int index)
		{
			return GetUpgrade(index);
		}
	}
}
