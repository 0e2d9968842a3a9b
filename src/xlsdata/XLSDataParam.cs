using System;

namespace xlsdata
{
	/// <summary>
	/// Base of the table rows that name a game item; gameItemType is the row's item id.
	/// </summary>
	[Serializable]
	public class XLSDataParam
	{
		public string id;

		public string gameItemType { get { return id; } }
	}
}
