using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Weapon table: one row per weapon upgrade level (upgrade counts from 1), with stats and price columns.
	/// </summary>
	public class Weapons : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public int upgrade, damage, hero_level;
			public float push_back;
			public int sc, wood, stone, metal, silver, gold, hc, crystal_blue, crystal_green, crystal_yellow, crystal_red, crystal_red_purple;
		}
	}
}
