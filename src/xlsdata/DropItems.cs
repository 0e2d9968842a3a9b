using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Drop exclusions: after an item drops, it is held back for next_drop to next_drop2 drops.
	/// </summary>
	public class DropItems : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params
		{
			public string item;
			public int next_drop, next_drop2;
		}
	}
}
