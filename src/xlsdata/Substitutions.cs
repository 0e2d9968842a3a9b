using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Substitutions ([id] in texts): text_id and one column per language, picked by field name.
	/// </summary>
	public class Substitutions : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params
		{
			public string text_id;
			public string en;
		}
	}
}
