/*
 * Behavior tree action that copies a scene target's world position into a shared Vector3; with no
 * target or target object it leaves the stored value as it was and still reports success.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class GetSceneTargetPosition : BehaviorDesigner.Runtime.Tasks.Action
	{
		[SerializeField] private SharedSceneTarget _Target;
		[SharedRequired][SerializeField] private SharedVector3 _StorePosition;

		public override TaskStatus OnUpdate()
		{
			var st = _Target.Value;
			if (st != null && st.target != null)
				_StorePosition.Value = st.target.GetPosition();
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Target = null;
			_StorePosition = null;
		}
	}
}
