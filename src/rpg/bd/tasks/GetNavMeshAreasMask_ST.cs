using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class GetNavMeshAreasMask_ST : BehaviorDesigner.Runtime.Tasks.Action
	{
		[SerializeField] private SharedSceneTarget _SceneTarget;
		[SerializeField] private SharedInt _StoreAreaMask;

		/// <summary>
		/// Stores the target's area mask, or 0 when there is no scene target or its target object is
		/// gone, so later mask tests fail.
		/// </summary>
		public override TaskStatus OnUpdate()
		{
			var st = _SceneTarget.Value;
			if (st != null && st.target != null)
			{
				_StoreAreaMask.Value = GameObjectNavMeshAreaMask.GetMask(st.target.loid);
			}
			else
				_StoreAreaMask.Value = 0;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_SceneTarget = null;
			_StoreAreaMask = null;
		}
	}
}
