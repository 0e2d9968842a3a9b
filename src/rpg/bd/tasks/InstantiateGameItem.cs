/*
 * Behavior tree action that asks the shared game item to create its scene object with the given
 * object id and drop flag; it reports success whether or not an item was set.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.gameitem;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class InstantiateGameItem : BehaviorDesigner.Runtime.Tasks.Action
	{
		[SharedRequired][SerializeField] private SharedGameItem _GameItem;
		[SerializeField] private SharedString _LOID;
		[SerializeField] private SharedBool _Drop;

		public override TaskStatus OnUpdate()
		{
			var gi = _GameItem.Value;
			if (gi)
				gi.InstantiateGIObject(_LOID.Value, _Drop.Value);

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_GameItem = null;
			_LOID = null;
			_Drop = null;
		}
	}
}
