/*
 * Conditional that succeeds when the shared target is within the owner's attack reach. The
 * settings are read once, on the first OnUpdate that has a target. The reach comes from the
 * owner's enemy item and is halved when _MoveToTarget is set; the agent radius comes from the
 * NavMeshAgent.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using rpg.gameobject;
using rpg.gameitem;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class IsTargetAtMeleeDistance : Conditional
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _Target;

		[SerializeField]
		private SharedBool _OnlyAliveTargets;

		[SerializeField]
		private SharedBool _MoveToTarget;

		private float m_maxDistance;
		private float m_agentRadius;
		private bool m_onlyAlive;

		private bool m_initialized;

		/// <summary>
		/// Values that are not found stay 0. An owner without an enemy item therefore has zero
		/// reach and passes only when the gap is 0 or less.
		/// </summary>
		private void Init()
		{
			if (m_initialized)
				return;
			m_onlyAlive = _OnlyAliveTargets.Value;
			var go = GetDefaultGameObject();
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
			if (_MoveToTarget.Value)
				m_maxDistance *= 0.5f;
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

			if(!m_initialized)
				Init();
			
			// _OnlyAliveTargets is read only once, inside Init.
			if (m_onlyAlive && !wrapper.alive)
				return TaskStatus.Failure;
			var target = wrapper.target;
			// Subtracts both radii so that reach is measured between the edges. For example, a
			// GetDist2 value of 3 with a target radius of 0.5 and an agent radius of 0.5 gives 2,
			// which passes with a reach of 2 or more.
			var dist = Helpers.GetDist2(transform.position, target.GetPosition()) - target.radius - m_agentRadius;
			return dist <= m_maxDistance ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_Target = null;
			_OnlyAliveTargets = null;
			_MoveToTarget = null;
			base.OnReset();
		}
	}
}
