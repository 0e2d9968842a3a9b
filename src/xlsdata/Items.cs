using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Item table: one row per item, its type, value and price columns.
	/// </summary>
	public class Items : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string type;
			public int value;
			public int sc, hc, wood, item_metal, item_silver, item_plant_reddope, item_cloth, item_plume, item_crystal_green;
		}
	}
}
