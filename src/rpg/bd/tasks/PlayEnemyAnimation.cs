/*
 * Action that switches the Animator to the state named by the chosen enemy animation and always
 * succeeds. When the object has no Animator, it does nothing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class PlayEnemyAnimation : Action
	{
		[SerializeField]
		private SharedEnemyAnimation _AnimationType;

		private Animator m_animator;

		private int m_stateHash;
		
		public override void OnAwake()
		{
			m_animator = GetComponent<Animator>();
			// The hash is computed once here, so changing _AnimationType after OnAwake does not
			// change which state is played.
			m_stateHash = Animator.StringToHash(_AnimationType.Value.GetStringValue());
		}

		public override TaskStatus OnUpdate()
		{
			if (m_animator)
				AnimatorState.SetState(m_animator, m_stateHash);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_AnimationType = EnemyAnimationType.None;
		}
	}
}
