/*
 * Action that adds a game item to the current location as a runtime object, placed at the
 * transform of _Point or of the task's default object. It stores the new object's loid in
 * _StoreLOID and sends a game-item-added event with the loid, item ID and position. It succeeds
 * even when no item is given or the location returns null.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameitem;
using rpg.location;
using rpg.game;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class PutOnLocation : Action
	{
		[SharedRequired]
		[SerializeField]
		private SharedGameItem _GameItem;

		[SerializeField]
		private SharedGameObject _Point;

		[SharedRequired]
		[SerializeField]
		private SharedString _StoreLOID;

		public override TaskStatus OnUpdate()
		{
			var gameitem = _GameItem.Value;
			if (!gameitem)
				return TaskStatus.Success;
			
			var loc_obj = App.game.GetCurrentLocation().AddRuntimeObject(
				gameitem,
				new Transformation(GetDefaultGameObject(_Point.Value).transform));
			if(loc_obj != null)
			{
				_StoreLOID.Value = loc_obj.loid;
				QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams(){loid=loc_obj.loid,itemID=gameitem.itemID,position=loc_obj.transform.position});
			}
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_GameItem = null;
			_Point = null;
			_StoreLOID = null;
		}
	}
}
