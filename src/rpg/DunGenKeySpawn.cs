/*
 * Places a key-holding game item when the dungeon generator asks this point to spawn a key. An
 * object already stored under this component's id is reused; otherwise one is created from the
 * configured item id, with a drop parameter looked up by key name. Its game object is then
 * instantiated under this transform.
 */
using System;
using UnityEngine;
using DunGen;
using pellavel.unity;
using rpg.gameobject;
using rpg.gameitem;
using rpg.location;
using rpg.game;

namespace rpg
{
	public class DunGenKeySpawn : DungeonGameItemUID, DunGen.IKeySpawnable
	{
		[SerializeField]
		private string _GameItemID;

		[SerializeField]
		private DunGenKeyToDrop _KeyToDrop;


		public bool spawned { get; private set; }


		public DunGenKeySpawn() {}

		public void SpawnKey(DunGen.Key key, DunGen.KeyManager manager)
		{
			if (!_KeyToDrop || string.IsNullOrEmpty(_GameItemID)) return;

			var id = this.id;

			var loc = App.game.GetCurrentLocation();

			if (loc.IsDeleted(id)) return;

			var obj = loc.GetObject(id);
			if (obj == null)
			{
				var drop = _KeyToDrop.GetDrop(key.Name);
				if (string.IsNullOrEmpty(drop)) return;

				var gitem = rpg.gameitem.GameItemManager.CreateGameItem(_GameItemID);
				if (!gitem) return;

				var lparams = new LocationObjectParams();
				lparams.Set("drop", drop);

				obj = loc.AddRuntimeObject(gitem, new rpg.game.Transformation(transform), lparams, id);
			}

			if (obj != null) 
			{
				var gameitem = obj.gameItem;
				if (!gameitem) return;
				
				var goObj = gameitem.InstantiateGIObject(obj.loid, false);
				if (!goObj) return;
	 			goObj.transform.SetParent(transform, true);

				var glob = goObj.GetComponent<DunGen.GlobalProp>();
				if (glob) UnityEngine.Object.DestroyImmediate(glob);
			}
			// This line is reached when no object came back, or when one was instantiated and
			// parented; every earlier return leaves spawned unchanged.
			spawned = true;
		}

	}
}
