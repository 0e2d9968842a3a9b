/*
 * Behavior tree condition that compares the operated object's animator state hash with a chosen
 * enemy animation and succeeds only on an exact match.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using pellavel;
using pellavel.behaviordesigner.tasks.unity;
using pellavel.unity;
using UnityEngine;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	[TaskDescription("Returns success if the specified name matches the name of the active state or transition.")]
	public class IsEnemyInAnimationState : Conditional_OperatedObject
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The state name to compare")]
		[SerializeField] private SharedEnemyAnimation _State;

		private int m_state;
		private Animator m_animator;

		public override void OnAwake()
		{
			onOperatedObjectUpdated += () =>
			{
				m_animator = operatedObject.GetComponent<Animator>();
			};
			// The hash is computed once here, so changes to _State after awake are not seen by
			// OnUpdate.
			m_state = Animator.StringToHash(_State.Value.GetStringValue());
			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			// A missing animator logs a warning on every update and fails the check.
			if (!m_animator)
			{
				pellavel.LOG.Warning("Animator is null");
				return TaskStatus.Failure;
			}

			var state = AnimatorState.GetStateHash(m_animator);
			if (state == m_state)
				return TaskStatus.Success;

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_State = null;
			base.OnReset();
		}
	}
}
