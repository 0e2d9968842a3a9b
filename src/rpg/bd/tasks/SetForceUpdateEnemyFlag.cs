/*
 * Action that copies _ForceUpdate onto the owner's Enemy_BD forceUpdate flag and always succeeds.
 * The component is looked up once in OnAwake, so the owner must carry one.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameobject;


namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class SetForceUpdateEnemyFlag : Action
	{
		[SerializeField]
		private SharedBool _ForceUpdate;

		private Enemy_BD m_enemy;

		public override void OnAwake()
		{
			base.OnAwake();
			m_enemy = GetDefaultGameObject().GetComponent<Enemy_BD>();
		}

		public override TaskStatus OnUpdate()
		{
			m_enemy.forceUpdate = _ForceUpdate.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_ForceUpdate = null;
		}
	}
}
