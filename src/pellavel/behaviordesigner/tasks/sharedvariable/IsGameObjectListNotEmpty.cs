/*
 * Behavior tree condition that succeeds when the shared GameObject list is non-null and has at
 * least one element, and fails otherwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using System.Collections.Generic;

namespace pellavel.behaviordesigner.tasks.sharedvariable
{
	[TaskCategory("2 Zombie/Shared Variable")]
	public class IsGameObjectListNotEmpty : Conditional
	{
		[SharedRequired]
		[SerializeField]
		SharedGameObjectList _GameObjects;

		public override TaskStatus OnUpdate()
		{
			List<GameObject> objs = _GameObjects.Value;
			// A null list fails the same way as an empty one.
			return objs != null && objs.Count > 0 ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_GameObjects = null;
		}
	}
}
