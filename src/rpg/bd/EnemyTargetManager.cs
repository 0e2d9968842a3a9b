/*
 * Chooses and keeps the enemy's target on every update and stays Running. There are three
 * candidates: the attacker stored by "onDamage", the nearest live target inside the trigger
 * detector, and the current target. A target change is sent as "setTarget" and "onTargetSelected"
 * events to the behavior tree, and _SceneTarget is not written here. While the shared state is
 * Melee, both attacker switching and nearest-target searching are skipped. An enemy with a
 * detector and no group ID drops its target after five seconds with nothing detected.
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
using pellavel.unity;


namespace rpg.bd
{
	[TaskCategory ("Quest Hunter")]
	public class EnemyTargetManager : Action 
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;
		[SerializeField]
		private SharedGameObject _TargetDetector;
		[SerializeField]
		private SharedBool _FearsLight;
		[SerializeField]
		private SharedString _EnemyGroupID;
		[SharedRequired]
		[SerializeField]
		private SharedEnemyState _State;
		
	
		private Enemy_BD m_enemy;
		private TriggerDetector m_triggerDetector;
		private BehaviorTree m_behaviorTree;
		private EnemySounds m_sounds;
		private int m_areasMask;
		private float m_maxDistance;
		private float m_radius;
		private bool m_registered;
		private bool m_initialized;
		private SceneTarget m_attacker;
		private bool m_onDelay;
		private float m_delayTime;
		
		
		public override void OnStart()
		{
			if(!m_initialized)
			{
				m_enemy = GetComponent<Enemy_BD>();
				m_maxDistance = m_enemy.enemy.maxAttackDistance;
				m_radius = m_enemy.enemy.radius;
				m_behaviorTree = GetComponent<BehaviorTree>();
				m_sounds = GetComponent<EnemySounds>();
				// SetTarget checks targets against this walkable mask. It is chosen by _FearsLight
				// and fixed at the first start.
				m_areasMask = _FearsLight.Value ? NavMeshAreas.enemyWalkableMask : NavMeshAreas.enemyWalkableMaskNoLight;
				m_initialized = true;
			}
			
			
			if(!m_registered)
			{
				m_registered = true;
				this.Owner.RegisterEvent<object>("onDamage", OnDamage);
				// GetDefaultGameObject falls back to the task's own game object when no detector
				// is set. The lookup is repeated after OnBehaviorComplete clears m_registered.
				m_triggerDetector = GetDefaultGameObject(_TargetDetector.Value).GetComponent<TriggerDetector>();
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
			SceneTargetWrapper wrapper = _SceneTarget.Value;
			SceneTarget target = wrapper != null ? wrapper.target : null;
			// The attacker is taken and cleared up front, so a hit is considered for this one
			// update only.
			SceneTarget attacker = m_attacker;
			m_attacker = null;
			
			// An attacker replaces the target only when there is no target or the attacker is
			// strictly closer. Squared distances are compared, for example 9 (3 m) against 16 (4
			// m) means a switch.
			if(attacker && attacker != target && _State.Value != EnemyState.Melee)
			{
				if(!target)
				{
					if(SetTarget(attacker))
						return TaskStatus.Running;
				}
				else
				{
					Vector3 pos = transform.position;
					float attackerDist = (attacker.GetPosition() - pos).sqrMagnitude;
					float targetDist = (target.GetPosition() - pos).sqrMagnitude;
					if(attackerDist < targetDist && SetTarget(attacker))
						return TaskStatus.Running;
				}
			}
			
			
			if(target && !target.alive)
			{
				// A dead target is cleared even during melee, and the no-detection timer is reset.
				m_behaviorTree.SendEvent<object>("clearTarget", wrapper);
				m_onDelay = false;
				return TaskStatus.Running;
			}

			
			if(_State.Value == EnemyState.Melee)
				return TaskStatus.Running;
			
			
			
			if(!target)
			{
				target = GetNearestTarget();
				if(!target)
					return TaskStatus.Running;
				

				if(SetTarget(target))
				{
					if(m_sounds.Play(EnemySounds.SoundType.BattleCry))
						QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, EnemySounds.SoundType.BattleCry);
				}
				return TaskStatus.Running;
			}
			
			SceneTarget nearestTarget = GetNearestTarget();
			// Any nearer detected target takes over, so the target follows the closest live object
			// in the detector.
			if(nearestTarget && nearestTarget != target && SetTarget(nearestTarget))
				return TaskStatus.Running;
			
			// In the Idle state the current target is sent again on each update, which also skips
			// the delay logic below.
			if(target && _State.Value == EnemyState.Idle && SetTarget(target))
				return TaskStatus.Running;
			
			
			
			// Reached only with a live current target. Game time accumulates while the detector is
			// empty, and any detection resets it. At 0.02 s per update, 250 empty updates reach 5
			// s and clear the target.
			if(m_triggerDetector && string.IsNullOrEmpty(_EnemyGroupID.Value))
			{
				if(nearestTarget)
					m_onDelay = false;
				else if(!m_onDelay)
				{
					m_onDelay = true;
					m_delayTime = 0;
				}
				
				if(m_onDelay)
				{
					m_delayTime += GameTime.gameDeltaTime;
					if(m_delayTime >= 5f)
					{
						m_onDelay = false;
						if(!nearestTarget)
							m_behaviorTree.SendEvent<object>("clearTarget", wrapper);
					}
				}
			}
			
			return TaskStatus.Running;
		}
		
		
		private void OnDamage(object owrapper)
		{
			SceneTargetWrapper wrapper = owrapper as SceneTargetWrapper;
			if(wrapper != null && wrapper.alive)
				m_attacker = wrapper.target;
		}
		
		
		/// <summary>
		/// Skips destroyed objects, objects without GameItemObject, and dead or missing targets. On
		/// equal distances the first one found is kept. Returns null with no detector or no match.
		/// </summary>
		private SceneTarget GetNearestTarget()
		{
			if(!m_triggerDetector)
				return null;
			
			
			float dist = float.MaxValue;
			Vector3 pos = transform.position;
			SceneTarget target = null;
			
			foreach(GameObject o in m_triggerDetector.triggedGameObjecs)
			{
				if(!o)
					continue;
				
				GameItemObject item = o.GetComponent<GameItemObject>();
				if(!item)
					continue;
				
				SceneTarget entity = item.sceneTarget;
				if(entity == null || !entity.alive)
					continue;
				
				float d = (item.transform.position - pos).sqrMagnitude;
				if(d >= dist)
					continue;
				
				target = entity;
				dist = d;
			}
			
			return target;
		}


		private bool SetTarget(SceneTarget target)
		{
			int mask = GameObjectNavMeshAreaMask.GetMask(target.loid);
			// A target whose area mask shares no bit with the enemy's mask is accepted only within
			// melee distance. For example, 0b0100 & 0b0011 is 0.
			if((mask & m_areasMask) == 0)
			{
				if(!GameUtils.IsAtMeleeDistance(transform.position, m_radius, target, m_maxDistance))
					return false;
			}

			var targetWrapper = new SceneTargetWrapper(target);
			m_behaviorTree.SendEvent<object>("setTarget", targetWrapper);
			m_behaviorTree.SendEvent<object>("onTargetSelected", targetWrapper);
			m_onDelay = false;
			
			return true;
		}
	}
}
