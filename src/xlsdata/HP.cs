using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Destructible (HP) objects table: one row per kind.
	/// </summary>
	public class HP : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public float health, radius;
			public string drop;
		}
	}
}
