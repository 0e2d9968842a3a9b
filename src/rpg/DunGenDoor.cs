/*
 * When the dungeon generator assigns a key to this lock, the door takes its parent's id. It then
 * reuses the location object already stored under that id, or creates one from the first door
 * entry whose key name matches and whose prefab carries a GameItemObject. Finally it instantiates
 * that object's game object under this transform.
 */
using System;
using UnityEngine;
using DunGen;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using pellavel;
using pellavel.unity;
using pellavel.utils;

namespace rpg
{
	public class DunGenDoor : DungeonGameItemUID, DunGen.IKeyLock
	{
		[Serializable]
		private class Door
		{
			public string						_Key = string.Empty;

			public GameObject					_DoorPrefab;
		}
				
		[SerializeField]
		private Door[]							_Doors;


		public DunGenDoor() {}

		public void OnKeyAssigned(Key key, KeyManager manager) 
		{
			var parent = transform.parent.GetComponent<DungeonGameItemUID>();
			if (parent == null)
			{
				LOG.ErrorF("DunGenDoor: parent has no DungeonGameItemUID name={0}", name);
				return;
			}
			var id = parent.id;
			SetID(id);

			var loc = App.game.GetCurrentLocation();

			// A door the location reports as deleted stays absent, and no object is created for it
			// again.
			if (loc.IsDeleted(id)) return;

			var obj = loc.GetObject(id);
			if (obj == null)
			{
				foreach (var door in _Doors.GetNonNull())
				{
					if (door._Key != key.Name) continue;
					if (!door._DoorPrefab) continue;

					var goObj = door._DoorPrefab.GetComponent<GameItemObject>();
					if (!goObj) continue;
					var gi = rpg.gameitem.GameItemManager.CreateGameItem(goObj.itemID);
					if (!gi) continue;
					// The new object is registered under the parent's id, so a later call finds it
					// through GetObject instead of creating another one.
					obj = loc.AddRuntimeObject(gi, new rpg.game.Transformation(transform), null, id);	
					break;
				}
			}

			if (obj != null) 
			{
				var gameitem = obj.gameItem;
				if (!gameitem) return;
				
				var goObj = gameitem.InstantiateGIObject(id, false);
				if (!goObj) return;
	 			goObj.transform.SetParent(transform, true);

				var glob = goObj.GetComponent<DunGen.GlobalProp>();
				// The spawned copy has its GlobalProp component removed at once.
				if (glob) UnityEngine.Object.DestroyImmediate(glob);
			}
		}
	}
}
