/*
 * Behavior-tree action that puts the Animator of the operated object into a fixed state; the state
 * hash is computed once on awake, and the Animator is refetched whenever the operated object
 * changes.
 */
using UnityEngine;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using pellavel.behaviordesigner.tasks.unity;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class Animate : Action_OperatedObject
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("Trigger name.")]
		[SerializeField] SharedString _AnimationState;

		int m_stateHash;
		Animator m_animator;
		
		public override void OnAwake()
		{
			onOperatedObjectUpdated += ()=>
			{
				m_animator = operatedObject.GetComponent<Animator>();
			};

			m_stateHash = Animator.StringToHash(_AnimationState.Value);

			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			if( m_animator )
				AnimatorState.SetState(m_animator,m_stateHash);
			// Succeeds even when no Animator was found.
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_AnimationState = null;
			base.OnReset();
		}
	}
}
