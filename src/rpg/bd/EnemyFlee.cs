using rpg.bd.tasks;
using UnityEngine.AI;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using pellavel;
using BehaviorDesignerAction = BehaviorDesigner.Runtime.Tasks.Action;
using SharedInt = BehaviorDesigner.Runtime.SharedInt;

namespace rpg.bd {

	/// <summary>
	/// Бегство от света.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyFlee: BehaviorDesignerAction {

		[SharedRequired, SerializeField] private SharedInt _CurrentNavMeshMask;	// Текущая область навигации врага.

		private NavMeshAgent m_agent;	// Компонент навигации.
		private Animator m_animator;	// Аниматор.
		private int m_runStateHash;		// Хеш состояния "бежит"
		private Vector3 m_destinationPoint;	// Точка назначения.
		/// <summary>
		/// Starts true, so the out-of-light timer runs only after a real change from lit to unlit
		/// has been seen.
		/// </summary>
		private bool m_inLight;				// true - текущий компонент похода находится в пределах досягаемости света.
		private float m_outOfLightTime;		// Время, как находимся вне пределов досягаемости света.

		enum State { SeekFleePoint, Flee }
		private State m_state;	// Состояние задачи.

		public override void OnAwake() {
			m_agent = GetComponent<NavMeshAgent>();
			m_animator = GetComponent<Animator>();
			m_runStateHash = Animator.StringToHash(StringEnum.GetStringValue(EnemyAnimationType.Run));
			base.OnAwake();
		}

		public override void OnStart() {
			// Начальное состояние - найти позицию для бегства.
			m_state = State.SeekFleePoint;
			m_inLight = true;
		}

		public override TaskStatus OnUpdate() {
			// Если не в световой зоне, то можно и выйти.
			if (!m_inLight) {
				// Counts up only while out of light; the timer resets each time the enemy leaves
				// light again.
				m_outOfLightTime += GameTime.gameDeltaTime;
				// Не будем сразу рвать связь со светом. Зомби могут вернуться, если не успели войти в световую зону.
				// Выход через 0.2 секунды пребывания вне светового пятна.
				if (m_outOfLightTime >= 0.2f)
					return TaskStatus.Success;
			}
			switch (m_state) {
				// Необходимо найти точку для бегства.
				case State.SeekFleePoint:
					// Не нашли точку бегства - значит прячемся тут.
					if (!FindFleePoint.SeekFleePath(transform.position, ref m_destinationPoint))
						return TaskStatus.Failure;

					// Направимся в точку бегства.
					m_agent.SetDestination(m_destinationPoint);
					// Установим анимацию бегства.
					AnimatorState.SetState(m_animator, m_runStateHash);

					// Перейдем к состоянию бегства.
					m_state = State.Flee;
					break;
				// Мы убегаем.
				case State.Flee:
					// Проверка зоны навигации. Мы вошли в освещенную зону - отменяем бегство.
					// Определяем, находимся ли мы в световой зоне.
					var navMask = _CurrentNavMeshMask.Value;
					// The enemy counts as lit if its current area mask overlaps any light area.
					bool isInLight = (navMask & NavMeshAreas.allLightAreasMask) != 0;
					if (isInLight != m_inLight) {
						// Начинаем накапливать время пребывания вне светового пятна.
						if (!isInLight)
							m_outOfLightTime = 0.0f;
						m_inLight = isInLight;
					}
					// Проверим, добрались ли уже?
					if (m_agent.remainingDistance < 0.1f)
						return TaskStatus.Success;
					break;
			}
			return TaskStatus.Running;
		}
	}
}
