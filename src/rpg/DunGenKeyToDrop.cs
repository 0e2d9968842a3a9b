/*
 * Maps dungeon key names to drop values taken from an inspector list, building the lookup
 * dictionary lazily on the first GetDrop call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DunGen;
using pellavel;

namespace rpg
{
	public class DunGenKeyToDrop : MonoBehaviour
	{
		[Serializable]
		private class KeyToDrop
		{
			public string			_Key;

			public string			_Drop;
		}


		[SerializeField]
		private KeyToDrop[]			_KeyToDrop;
		private Dictionary<string, string>	m_keyToDrop;


		public DunGenKeyToDrop() {}

		public string GetDrop(string key)
		{
			if (m_keyToDrop == null) Init();

			string result;
			// An unknown key leaves result null. Entries with an empty key or drop were skipped,
			// and a repeated key keeps its last drop.
			m_keyToDrop.TryGetValue(key, out result);
			return result;
		}

		private void Init()
		{
			m_keyToDrop = new Dictionary<string, string>();
			foreach (var e in _KeyToDrop)
			{
				if (string.IsNullOrEmpty(e._Key) || string.IsNullOrEmpty(e._Drop)) continue;
				m_keyToDrop[e._Key] = e._Drop;
			}
		}
	}
}
