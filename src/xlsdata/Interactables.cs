using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Interactable table: one row per interactable kind.
	/// </summary>
	public class Interactables : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string type;
			public float duration, cooldown, value, value2;
			public string needed_item, give_item;
		}
	}
}
