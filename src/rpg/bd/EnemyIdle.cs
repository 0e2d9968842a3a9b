using UnityEngine;
using UnityEngine.AI;
using rpg.gameobject;
using pellavel.math;
using pellavel.unity;
using Quaternion = UnityEngine.Quaternion;
using BehaviorDesignerAction = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime.Tasks;
using pellavel;
using SharedFloat = BehaviorDesigner.Runtime.SharedFloat;

namespace rpg.bd {

	/// <summary>
	/// Действие "ничего не делать".
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyIdle: BehaviorDesignerAction {

		[SharedRequired, SerializeField] SharedSceneTarget _SceneTarget;	// Объект, которого враг видел в последний раз.
		[SerializeField] private SharedFloat _FaceToTargetRotationSpeed;	// Скорость поворота врага к объекту, который он видел в последний раз.
		[SharedRequired, SerializeField] private SharedEnemyState _State;	// Состояние врага.

		private Animator m_animator;			// Аниматор.
		private NavMeshAgent m_agent;			// Компонент навигации.
		private int m_idleStateHash;			// Хеш состояния "стоит".
		private SceneTarget m_target;			// Объект, которого враг видел в последний раз.
		private float m_rotationSpeed;			// Скорость поворота врага к объекту, который он видел в последний раз.
		private bool m_initialized;				// Задача инициализирована.

		public override void OnAwake() {
			m_animator = GetComponent<Animator>();
			m_agent = GetComponent<NavMeshAgent>();
			m_idleStateHash = Animator.StringToHash(StringEnum.GetStringValue(EnemyAnimationType.Idle));
		}

		public override void OnStart() {
			// Rotation speed is read only once; later changes to the shared value are ignored.
			if (!m_initialized) {
				m_rotationSpeed = _FaceToTargetRotationSpeed.Value;
				m_initialized = true;
			}
			// Остановимся.
			m_agent.ResetPath();

			// Установим анимацию бездействия.
			AnimatorState.SetState(m_animator, m_idleStateHash);

			// Marks the enemy as idle while the task runs; OnEnd clears this again.
			_State.Value = EnemyState.Idle;
		}

		public override TaskStatus OnUpdate() {
			// Повернемся в сторону обнаруженного объекта.
			var target = _SceneTarget.Value;
			if (target != null && target.alive) {
				var dir = Helpers.GetDir3(transform.position, target.target.GetPosition());
				// Turns by at most speed × Deg2Rad × dt radians per frame. For example, 180
				// degrees per second at dt 0.02 gives about 0.063 radians. The zero magnitude
				// change keeps forward a unit vector.
				transform.forward = Vector3.RotateTowards(transform.forward, dir, m_rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0.0f);
			}
			// Never finishes on its own; it runs until an interrupt or a parent ends it.
			return TaskStatus.Running;
		}

		public override void OnEnd() {
			_State.Value = EnemyState.None;
		}
	}
}
