/*
 * Melee distance check that also reads the owner's animator state. It fails for dead targets and
 * while the melee or attack idle state plays. While the run state plays, it requires the gap to be
 * within half the reach. The reach and agent radius are read once, from the enemy item and the
 * NavMeshAgent, on the first update with a live target.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameobject;
using rpg.gameitem;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class IsTargetAtMeleeDistanceEnemy : Conditional
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _Target;

		private float m_maxDistance;
		private float m_agentRadius;
		private Animator m_animator;

		private bool m_initialized;

		private void Init()
		{
			if (m_initialized)
				return;
			var go = GetDefaultGameObject();
			m_animator = go.GetComponent<Animator>();
			var item_obj = go.GetComponent<GameItemObject>();
			if (item_obj)
			{
				var item = item_obj.gameItem;
				var enemy = item.asEnemy;
				if (enemy)
				{
					m_maxDistance = enemy.maxAttackDistance;
				}
			}
			var agent = go.GetComponent<UnityEngine.AI.NavMeshAgent>();
			if (agent)
			{
				m_agentRadius = agent.radius;
			}

			m_initialized = true;
		}

		public override TaskStatus OnUpdate()
		{
			var wrapper = _Target.Value;
			if (wrapper == null)
				return TaskStatus.Failure;

			if(!wrapper.alive)
				return TaskStatus.Failure;

			if(!m_initialized)
				Init();
			
			var stateHash = AnimatorState.GetStateHash(m_animator);
			// Relies on EnemyAnimationNames.Init having run, since before that both hashes are 0.
			if (stateHash == EnemyAnimationNames.MeleeHash || stateHash == EnemyAnimationNames.AttackIdleHash)
				return TaskStatus.Failure;

			var target = wrapper.target;
			var dist = Helpers.GetDist2(transform.position, target.GetPosition()) - target.radius - m_agentRadius;
			// For example, with a reach of 2, a running enemy passes at a gap of 1 or less, and an
			// enemy in any other allowed state passes at 2 or less.
			if (stateHash == EnemyAnimationNames.RunHash)
				return dist <= m_maxDistance * 0.5f ? TaskStatus.Success : TaskStatus.Failure;
			return dist <= m_maxDistance ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_Target = null;
			base.OnReset();
		}
	}
}
