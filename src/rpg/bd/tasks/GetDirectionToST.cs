/*
 * Behavior tree action that stores the unit direction from this object to a scene target,
 * optionally flattened to the horizontal plane; with no target it still succeeds and leaves the
 * stored value unchanged.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class GetDirectionToST : BehaviorDesigner.Runtime.Tasks.Action
	{
		[SerializeField] private SharedSceneTarget _Target;
		[SerializeField] private SharedBool _Horizontal;
		[SharedRequired][SerializeField] private SharedVector3 _StoreDirection;

		public override TaskStatus OnUpdate()
		{
			var st = _Target.Value;
			if (st != null && st.target != null)
			{
				var dir = st.target.GetPosition() - gameObject.transform.position;
				// E.g. an offset of (3, 4, 0) becomes (3, 0, 0) and then (1, 0, 0).
				if (_Horizontal.Value)
					dir.y = 0;
				dir.Normalize();
				_StoreDirection.Value = dir;
			}
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Target = null;
			_Horizontal = null;
			_StoreDirection = null;
		}
	}
}
