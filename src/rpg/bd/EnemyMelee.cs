/*
 * Runs a melee attack loop against the shared scene target as a Behavior Designer action. While
 * the target exists and is alive, the task moves between an attack-idle animation and a melee
 * animation, and a swing can only start once the attack interval has passed since the last hit.
 * The hit time is recorded when the owner's "onMeleeDamage" event fires, not when the swing
 * starts. That time is written both locally and to the shared _LastAttackTime, so later runs keep
 * the same cooldown. Each update also turns the enemy toward the target, and the shared enemy
 * state is Melee while the task runs and None once it ends.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using UnityEngine;
using rpg.gameobject;
using rpg.game;
using rpg.gameitem;
using pellavel;
using pellavel.behaviordesigner;
using pellavel.unity;


namespace rpg.bd
{
	[TaskCategory ("Quest Hunter")]
	public class EnemyMelee : Action 
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;
		[SharedRequired]
		[SerializeField]
		private SharedVector3 _SceneTargetPos;
		[SharedRequired]
		[SerializeField]
		private SharedDouble _LastAttackTime;
		[SharedRequired]
		[SerializeField]
		private SharedFloat _FaceToTargetRotationSpeed;
		[SharedRequired]
		[SerializeField]
		private SharedEnemyState _State;
		
		private Enemy_BD m_enemy;
		private Animator m_animator;
		private EnemySounds m_sounds;
		private int m_idleStateHash;
		private int m_meleeStateHash;
		private float m_maxDistance;
		private float m_radius;
		private float m_attackInterval;
		/// <summary>
		/// Local copy of the cooldown start. OnStart loads it from the shared variable and
		/// OnAnimationDamage refreshes it, and the interval checks in OnUpdate read only this copy.
		/// </summary>
		private double m_lastAttackTime;
		private float m_rotationSpeed;
		/// <summary>
		/// OnStart runs every time the task starts, so this flag keeps the event handler from being
		/// added more than once. OnBehaviorComplete removes the handler and clears the flag.
		/// </summary>
		private bool m_registered;
		private bool m_initialized;
		
		
		private enum State
		{
			None,
			Melee,
			Idle,
		}
		
		private State m_state;
		
		
		public override void OnAwake()
		{
			m_enemy = GetComponent<Enemy_BD>();
			m_maxDistance = m_enemy.enemy.maxAttackDistance;
			m_radius = m_enemy.enemy.radius;
			m_attackInterval = m_enemy.enemy.attackInterval;
			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_idleStateHash = Animator.StringToHash(EnemyAnimationType.AttackIdle.GetStringValue());
			m_meleeStateHash = Animator.StringToHash(EnemyAnimationType.Melee.GetStringValue());
		}


		public override void OnStart()
		{
			if(!m_initialized)
			{
				// The rotation speed is read only on the first start, so later changes to
				// _FaceToTargetRotationSpeed never reach this task.
				m_rotationSpeed = _FaceToTargetRotationSpeed.Value;
				m_initialized = true;
			}
			
			// Starting from None makes the first update choose Idle or Melee from the cooldown.
			m_state = State.None;
			
			if(!m_registered)
			{
				m_registered = true;
				this.Owner.RegisterEvent("onMeleeDamage", OnAnimationDamage);
			}
			
			m_lastAttackTime = _LastAttackTime.Value;
			_State.Value = EnemyState.Melee;
		}
		
		
		public override void OnBehaviorComplete()
		{
			if(m_registered)
			{
				m_registered = false;
				this.Owner.UnregisterEvent("onMeleeDamage", OnAnimationDamage);
			}
			base.OnBehaviorComplete();
		}
		
		
		public override TaskStatus OnUpdate()
		{
			SceneTargetWrapper wrapper = _SceneTarget.Value;
			if(wrapper == null)
				return TaskStatus.Failure;
			
			SceneTarget target = wrapper.target;
			if(!target || !target.alive)
				return TaskStatus.Failure;
			
			
			switch(m_state)
			{
			case State.None:
				// Example: last hit at 10.0 with a 2.0 interval gives Idle at gameTime 11.5, and a
				// melee attempt from 12.0 onward.
				if(GameTime.gameTime < m_lastAttackTime + m_attackInterval)
					SetState(State.Idle, target);
				else
				{
					// A melee attempt fails only when the target is out of melee distance, and
					// that fails the whole task.
					if(!SetState(State.Melee, target))
						return TaskStatus.Failure;
				}
				break;
			
			case State.Idle:
				if(GameTime.gameTime >= m_lastAttackTime + m_attackInterval)
				{
					if(!SetState(State.Melee, target))
						return TaskStatus.Failure;
				}
				break;

			case State.Melee:
				// Once the animator leaves the melee state, the task returns to Idle. If no damage
				// event fired during the swing, the cooldown is still over and the next update
				// swings again.
				if(m_animator.GetStateHash() != m_meleeStateHash)
					SetState(State.Idle, target);
				break;
			}
			
			var dir = transform.position.GetDir3(target.GetPosition());
			// The turn step is degrees per second times Deg2Rad times delta time. For example, 180
			// at 0.02 s turns about 3.6 degrees per update. A magnitude delta of 0 keeps the
			// length of forward unchanged.
			transform.forward = Vector3.RotateTowards(transform.forward, dir, m_rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0);
			
			return TaskStatus.Running;
		}


		public override void OnEnd()
		{
			_State.Value = EnemyState.None;
		}
		
#region Internal

		/// <summary>
		/// Returns false only for Melee out of range, and in that case m_state is left unchanged.
		/// Idle always succeeds.
		/// </summary>
		private bool SetState(State state, SceneTarget target)
		{
			switch(state)
			{
			case State.Idle:
				m_animator.SetState(m_idleStateHash);
				break;
			
			case State.Melee:
				if(!GameUtils.IsAtMeleeDistance(transform.position, m_radius, target, m_maxDistance))
					return false;
				
				m_animator.SetState(m_meleeStateHash);
				
				// The sound event is sent only when a clip actually played locally.
				if(m_sounds.Play(EnemySounds.SoundType.Melee))
					QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, EnemySounds.SoundType.Melee);
				break;
			}
			
			m_state = state;
			return true;
		}


		private void OnAnimationDamage()
		{
			m_lastAttackTime = GameTime.gameTime;
			_LastAttackTime.Value = m_lastAttackTime;
		}
		
#endregion
	}
}
