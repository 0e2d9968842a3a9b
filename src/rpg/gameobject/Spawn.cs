/*
 * Marks a spawn point with a spawn type string, which is exposed to code and written into the
 * location object parameters under spawnType.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
	public class Spawn : GameItemObject
	{
		[SerializeField]
		private string _SpawnType;

		public string spawnType
		{
			get { return _SpawnType; }
		}

		protected override void GetLocationObjectParams(LocationObjectParams lop)
		{
			lop.Set("spawnType", _SpawnType);
		}
	}
}
