using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using pellavel.unity;
using rpg.bd.tasks;
using rpg.game;
using pellavel;
using pellavel.utils;
using Enemy_BD = rpg.gameobject.Enemy_BD;
using EnemySounds = rpg.gameobject.EnemySounds;
using BehaviorDesignerAction = BehaviorDesigner.Runtime.Tasks.Action;
using SharedGameObject = BehaviorDesigner.Runtime.SharedGameObject;
using SharedFloat = BehaviorDesigner.Runtime.SharedFloat;
using SharedBool = BehaviorDesigner.Runtime.SharedBool;

namespace rpg.bd {
	/// <summary>
	/// Смерть врага.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyDeath: BehaviorDesignerAction {

		[SerializeField] private SharedBool _DeathByExplosion;	// true - смерть от взрыва, false в остальных случаях.
		[SerializeField] private SharedGameObject _DeadBody;	// Объект "мертвое тело".
		[SerializeField] private SharedGameObject _FrozenDeadBody;// Объект "мертвое тело" для замороженного состояния.
		[SerializeField] private SharedBool _Frozen;			// Флаг замороженного состояния.
		[SerializeField] private SharedFloat _DeadBodyDelay;	// Время ожидания перед появлением "мертвого тела".

		private Enemy_BD m_enemy;			// Враг.
		private EnemySounds m_sounds;		// Звуки врага.
		private Animator m_animator;		// Аниматор.
		private BehaviorTree m_behaviorTree;// Behavior tree.
		private float m_waitTime;			// Время ожидания перед появлением объекта "мертвое тело".

		enum State { None, WaitAnimation, DeadBodyDelay }
		private State m_state;			// Состояние задачи.

		public override void OnAwake() {
			m_enemy = GetComponent<Enemy_BD>();
			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_behaviorTree = GetComponent<BehaviorTree>();
		}

		public override void OnStart() {
			// Враг не должен двигаться после смерти.
			m_enemy.agent.ResetPath();
			// Если погиб от взрыва, то отключим навигацию.
			if (_DeathByExplosion.Value)
				m_enemy.agent.enabled = false;
			// A frozen death uses the frozen body if one exists, otherwise the normal body.
			var deadBodyObject = _DeadBody.Value;
			// Если застыл - покажем объект мертвого застывшего тела.
			if (_Frozen.Value) {
				var frozenDeadBodyObject = _FrozenDeadBody.Value;
				if (frozenDeadBodyObject)
					deadBodyObject = frozenDeadBodyObject;
			}
			// Отключим обстрел тела.
			System.Array.ForEach(gameObject.GetComponentsInChildren<Collider>(), c => c.enabled = false);
			// Если в префабе есть мертвое тело, то спрячем модельку и выйдем.
			if (deadBodyObject) {
				// The live model is hidden, not destroyed, until the delay ends, so the spawned
				// body replaces it visually.
				System.Array.ForEach(gameObject.GetComponentsInChildren<Renderer>(), r => r.enabled = false);
				UnityEngine.Object.Instantiate(deadBodyObject, transform.position, transform.rotation);
				// Если замерз - немертвые не шипят перед смертью.
				if (!_Frozen.Value)
					m_sounds.Play(EnemySounds.SoundType.Death);
				m_state = State.DeadBodyDelay;
			} else {
				// Иначе переведем в анимацию смерти.
				AnimatorState.SetState(m_animator, EnemyAnimationNames.DieHash);
				// Resets animator speed in case an earlier effect changed it, so the death clip
				// plays at normal rate.
				m_animator.speed = 1.0f;
				m_sounds.Play(EnemySounds.SoundType.Death);
				m_state = State.WaitAnimation;
			}
		}
		
		public override TaskStatus OnUpdate() {
			switch (m_state) {
				// Ожидание смерти врага
				case State.WaitAnimation:
					// Waits until the animator reaches the Dead state that follows Die.
					if (AnimatorState.GetStateHash(m_animator) != EnemyAnimationNames.DeadHash)
						break;
					m_state = State.DeadBodyDelay;
					break;

				// Ожидание появления мертвого тела.
				case State.DeadBodyDelay:
					// Game time is used, so the delay pauses along with the game.
					m_waitTime += GameTime.gameDeltaTime;
					if (m_waitTime < _DeadBodyDelay.Value)
						break;
					QHEvents.SendS2S_DeathShown(m_enemy.loid, DamageType.Unknown);
					// Sent before destroying the object so that listeners still receive it.
					m_behaviorTree.SendEvent("onDeathDestroy");
					ObjectHelper.Destroy(gameObject, 0.0f);
					return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}
	}
}
