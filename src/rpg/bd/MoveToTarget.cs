/*
 * Behavior tree action that moves the enemy toward a target. OnStart reads the target from the
 * shared variable and switches the animator to the run state. Each OnUpdate sends the target's
 * current position to the NavMeshAgent and also copies it into _SceneTargetPos.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel;
using rpg.gameobject;

namespace rpg.bd
{
	[TaskCategory("Quest Hunter")]
	public class MoveToTarget : Action
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;

		[SharedRequired]
		[SerializeField]
		private SharedVector3 _SceneTargetPos;

		private UnityEngine.AI.NavMeshAgent m_agent;
		private Animator m_animator;
		private int m_stateHash;

		private SceneTarget m_target;
		
		public override void OnAwake()
		{
			m_agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
			m_animator = GetComponent<UnityEngine.Animator>();
			m_stateHash = Animator.StringToHash(EnemyAnimationType.Run.GetStringValue());
			base.OnAwake();
		}

		public override void OnStart()
		{
			// Cleared first so that, when no target is set, every later OnUpdate fails instead of
			// using a target from an earlier run.
			m_target = null;
			var wrapper = _SceneTarget.Value;
			if (wrapper == null || wrapper.target == null)
				return;
			m_target = wrapper.target;

			AnimatorState.SetState(m_animator, m_stateHash);
		}

		public override TaskStatus OnUpdate()
		{
			if (m_target == null)
				return TaskStatus.Failure;
			var pos = m_target.GetPosition();
			_SceneTargetPos.Value = pos;
			var isSet = m_agent.SetDestination(pos);
			// Returns Running while the agent accepts the destination and Success once
			// SetDestination returns false.
			return isSet ? TaskStatus.Running : TaskStatus.Success;
		}
	}
}
