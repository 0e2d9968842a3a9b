/*
 * Copies one shared scene target into another and always succeeds; both variables then refer to
 * the same wrapper object.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


namespace rpg.bd
{
	[TaskCategory("Quest Hunter")]
	public class SetSharedSceneTarget : Action
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTaget;

		[SerializeField]
		private SharedSceneTarget _SceneTagetValue;

		public override TaskStatus OnUpdate()
		{
			_SceneTaget.Value = _SceneTagetValue.Value;
			return TaskStatus.Success;
		}
	}
}
