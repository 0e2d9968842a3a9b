using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Island table: one row per island.
	/// </summary>
	public class Islands : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public int tourch_count;
			public string building;
			public int building_level;
		}
	}
}
