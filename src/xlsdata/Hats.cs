using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Hat table: one row per hat upgrade level (upgrade counts from 1), with armor and price columns.
	/// </summary>
	public class Hats : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public int upgrade, armor, hero_level;
			public int sc, wood, stone, leather, skin, cloth, silver, gold, hc, crystal_blue, crystal_green, crystal_yellow, crystal_red, crystal_red_purple;
		}
	}
}
