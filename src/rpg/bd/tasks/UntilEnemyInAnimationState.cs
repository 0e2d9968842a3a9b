/*
 * Conditional that keeps running while the operated object's Animator is in the chosen enemy
 * animation state, and succeeds once it leaves that state. It fails with a warning when no
 * Animator was found. The Animator is fetched again whenever the operated object changes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel;
using pellavel.behaviordesigner.tasks.unity;
using rpg.gameobject;


namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	[TaskDescription("Wait until enemy state matches the active state or transition.")]
	public class UntilEnemyInAnimationState : Conditional_OperatedObject
	{
		[BehaviorDesigner.Runtime.Tasks.Tooltip("The state name to compare")]
		[SerializeField]
		private SharedEnemyAnimation _State;

		private int m_state;
		private Animator m_animator;

		public override void OnAwake()
		{
			onOperatedObjectUpdated += ()=>{
				m_animator = operatedObject.GetComponent<Animator>();
			};
			// The hash is fixed here, so changes to _State after OnAwake are not seen.
			m_state = Animator.StringToHash(_State.Value.GetStringValue());

			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			if(!m_animator)
			{	
				LOG.Warning("Animator is null");
				return TaskStatus.Failure;
			}
			
			var stateHash = AnimatorState.GetStateHash(m_animator);
			
			// For example, with _State set to Run, the task returns Running for as long as the run
			// state plays and succeeds on the first update in any other state.
			if (stateHash == m_state)
				return TaskStatus.Running;
			
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_State = null;
			base.OnReset();
		}
	}
}
