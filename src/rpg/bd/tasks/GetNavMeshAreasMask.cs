/*
 * Behavior tree action that looks up the navmesh area mask for the object whose id is in _LOID,
 * stores it as an int and always succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class GetNavMeshAreasMask : BehaviorDesigner.Runtime.Tasks.Action
	{
		[SerializeField] private SharedString _LOID;
		[SerializeField] private SharedInt _StoreAreaMask;

		public override TaskStatus OnUpdate()
		{
			_StoreAreaMask.Value = GameObjectNavMeshAreaMask.GetMask(_LOID.Value);

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_LOID = null;
			_StoreAreaMask = null;
		}
	}
}
