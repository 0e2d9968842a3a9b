using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Drop table: a row with an id (and the group's prob) starts a drop group, the rows after it without an id add to it.
	/// </summary>
	public class Drops : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public float prob, sub_prob;
			public int always;
			public string item;
			public int count, count2;
		}
	}
}
