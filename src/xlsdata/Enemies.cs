using System;
using System.Collections.Generic;
using UnityEngine;

namespace xlsdata
{
	/// <summary>
	/// Enemy table: one row per enemy kind.
	/// </summary>
	public class Enemies : ScriptableObject
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public float radius;
			public int fearLight;
			public float health, speed, damage, push_back, max_attack_distance, attack_interval, experience;
			public string drop;
		}
	}
}
