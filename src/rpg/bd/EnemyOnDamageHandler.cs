/*
 * Lets an enemy with no live target turn on whoever just damaged it. The "onDamage" event stores
 * the attacker. The next OnUpdate sends "setTarget" with that attacker's wrapper, but only when
 * the shared target is missing or dead and the attacker is within melee distance. The stored
 * attacker is cleared afterwards either way, so each hit is weighed once, and the task returns
 * Success on every update.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using UnityEngine;
using rpg.game;
using rpg.gameobject;
using rpg.gameitem;
using pellavel;


namespace rpg.bd
{
	[TaskCategory ("Quest Hunter")]
	public class EnemyOnDamageHandler : Action 
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;
		
		
		private float m_maxDistance;
		private float m_radius;
		/// <summary>
		/// Events go through the BehaviorTree component on this same game object.
		/// </summary>
		private BehaviorTree m_behaviorTree;
		private bool m_registered;
		private SceneTarget m_attacker;
		private SceneTargetWrapper m_attackerWrapper;
		
		
		public override void OnAwake()
		{
			Enemy enemy = GetComponent<Enemy_BD>().enemy;
			m_maxDistance = enemy.maxAttackDistance;
			m_radius = enemy.radius;
			m_behaviorTree = GetComponent<BehaviorTree>();
		}


		public override void OnStart()
		{
			if(!m_registered)
			{
				m_registered = true;
				this.Owner.RegisterEvent<object>("onDamage", OnDamage);
			}
		}
		
		
		public override void OnBehaviorComplete()
		{
			if(m_registered)
			{
				m_registered = false;
				this.Owner.UnregisterEvent<object>("onDamage", OnDamage);
			}
			base.OnBehaviorComplete();
		}
		
		
		public override TaskStatus OnUpdate()
		{
			if(m_attacker == null)
				return TaskStatus.Success;
			
			SceneTargetWrapper wrapper = _SceneTarget.Value;
			if(wrapper == null || !wrapper.alive)
			{
				if(GameUtils.IsAtMeleeDistance(transform.position, m_radius, m_attacker, m_maxDistance))
					m_behaviorTree.SendEvent<object>("setTarget", m_attackerWrapper);
			}
			
			m_attacker = null;
			return TaskStatus.Success;
		}
		
		
		/// <summary>
		/// Several hits before the next update overwrite each other, so only the last live attacker
		/// counts. Payloads that are dead or not wrappers are ignored.
		/// </summary>
		private void OnDamage(object owrapper)
		{
			SceneTargetWrapper wrapper = owrapper as SceneTargetWrapper;
			if(wrapper != null && wrapper.alive)
			{
				m_attacker = wrapper.target;
				m_attackerWrapper = wrapper;
			}
		}
	}
}
