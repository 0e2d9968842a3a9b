using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Building table: one row per building upgrade level (upgrade counts from 0).
	/// </summary>
	public class Buildings : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public int upgrade;
		}
	}
}
