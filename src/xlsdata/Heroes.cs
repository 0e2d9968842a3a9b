using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Hero table: one row per hero level (level counts from 0).
	/// </summary>
	public class Heroes : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public int level, experience, points, health, damage, armor;
			public string default_weapon, default_hat;
		}
	}
}
