/*
 * Behavior tree conditional that makes a boss cast a summon each time its health drops by a set
 * step. The summon spawns enemies of one ID at random summon points. OnUpdate runs a two-state
 * machine. In None it checks the health drop and the cap on alive summons, then starts the cast
 * animation. In OnSummon it waits for the "onSummon" animation event, which OnAnimationEvent turns
 * into m_summon, then spawns, and it finishes once the animator leaves the cast state. OnStart
 * registers the event handler once and OnBehaviorComplete unregisters it.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using rpg.location;
using rpg.bd.tasks;
using BehaviorDesigner.Runtime.Tasks;
using pellavel;
using pellavel.math;
using pellavel.unity;
using rpg.game;
using Enemy_BD = rpg.gameobject.Enemy_BD;
using EnemySounds = rpg.gameobject.EnemySounds;
using BehaviorDesignerConditional = BehaviorDesigner.Runtime.Tasks.Conditional;
using GameItem = rpg.gameitem.GameItem;
using SharedInt = BehaviorDesigner.Runtime.SharedInt;
using SharedFloat = BehaviorDesigner.Runtime.SharedFloat;
using SharedString = BehaviorDesigner.Runtime.SharedString;
using SharedGameObject = BehaviorDesigner.Runtime.SharedGameObject;
using SharedGameObjectList = BehaviorDesigner.Runtime.SharedGameObjectList;
using GameItemManager = rpg.gameitem.GameItemManager;
using Enemy = rpg.location.Enemy;
using EnemyItem = rpg.gameitem.Enemy;

namespace rpg.bd {

	/// <summary>
	/// Задача призыва врагов.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyBanditBossSummon: BehaviorDesignerConditional {

		[SerializeField] private SharedGameObjectList _SummonPoints;// Объекты, указывающие точки призыва.
		[SerializeField] private SharedInt _SummonAmount;           // Количество призываемых врагов.
		[SerializeField] private SharedString _SummonEnemyID;		// Кого призываем.
		[SerializeField] private SharedInt _SummonEveryHealth;      // Количество жизней воина, убыль которой вызывает призыв.
		[SerializeField] private SharedInt _SummonMaxAlive;         // Максимальное число призванных врагов.

		private List<Enemy> m_summonedEnemies = new List<Enemy>();	// Призванные враги.
		private Enemy m_enemy;          // Данные атакуемого врага.
		private Enemy_BD m_enemyObject;	// Враг.
		private float m_lastSummonedHealth;	// Количество жизней, при котором текущие враги о=были призваны.
		private float m_summonHealtStep;    // На какое количество жизней уменьшается враг до вызова очередного призыва.
		private bool m_summon;              // Флаг, что призыв еще не удален.
		private int m_summonHashState;      // Кэшированный хеш состояния призыва

		private State m_state;          // Состояние задачи
		private bool m_registered;      // В объекте зарегистрованы события
		private Animator m_animator;	// Аниматор
		private EnemySounds m_sounds;   // Звуки врага.

		public override void OnAwake() {
			m_enemyObject = GetComponent<gameobject.Enemy_BD>();
			m_sounds = GetComponent<gameobject.EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_enemy = m_enemyObject.locationObject.behavior.asEnemy;
			// Steps are counted from the health at wake-up, so the first summon needs one full
			// step of damage.
			m_lastSummonedHealth = m_enemy.health;
		}

		public override void OnStart() {
			// The flag keeps the handler from being registered twice when the task restarts. The
			// step and the cast-state hash are read only on this first start.
			if (!m_registered) {
				m_registered = true;
				Owner.RegisterEvent<string>("onAnimationEvent", OnAnimationEvent);
				m_summonHealtStep = _SummonEveryHealth.Value;
				m_summonHashState = Animator.StringToHash(pellavel.StringEnum.GetStringValue(EnemyAnimationType.Cast)); 
			}
		}

		public override void OnBehaviorComplete() {
			if (m_registered) {
				m_registered = false;
				Owner.UnregisterEvent<string>("onAnimationEvent", OnAnimationEvent);
			}
			base.OnBehaviorComplete();
		}

		enum State { None, OnSummon }

		public override TaskStatus OnUpdate() {
			if (!m_enemy.alive)
				return TaskStatus.Failure;
			switch (m_state) {
				case State.None:
					// No summon until health is at least one step below the last summon mark.
					if (m_lastSummonedHealth - m_enemy.health < m_summonHealtStep)
						return TaskStatus.Failure;
					// Если призвано максимальное число врагов - не призываем.
					if (m_summonedEnemies.Count(e => e.alive) >= _SummonMaxAlive.Value)
						return TaskStatus.Failure;
					// The mark snaps down to a multiple of the step, so extra damage is not
					// carried into the next step. Health 73 with step 20 gives mark 60, so the
					// next summon needs health 40 or less.
					m_lastSummonedHealth = m_enemy.health - m_enemy.health % m_summonHealtStep;
					AnimatorState.SetState(m_animator, m_summonHashState);
					// Clears any earlier event flag so spawning waits for the onSummon event of
					// this cast.
					m_summon = false;
					m_state = State.OnSummon;
					break;
				
				case State.OnSummon:
					if (m_summon) {
						m_summon = false;
						// A copy of the non-null points is used, and each chosen point is removed,
						// so no two summons share a point in one cast.
						var summonPoints = new List<GameObject>(pellavel.utils.Array.GetNonNull(_SummonPoints.Value.ToArray()));
						// The count is limited by the room left under the alive cap. Amount 3, cap
						// 4 and 2 alive summons give 2.
						var howMuchToSummon = Mathf.Min(_SummonAmount.Value, _SummonMaxAlive.Value - m_summonedEnemies.Count(e => e.alive));
						for(int i = 0; i < howMuchToSummon; i++) {
							if (summonPoints.Count == 0)
								break;
							var index = pellavel.math.Random.Default.Next(summonPoints.Count);
							var summonPoint = summonPoints[index];
							summonPoints.RemoveAt(index);
							var enemyItem = GameItemManager.CreateGameItem<EnemyItem>(_SummonEnemyID.Value);
							// A failed item creation stops the loop, while a failed placement only
							// skips this enemy.
							if (!enemyItem)
								break;
							var summonedEnemy = App.game.GetCurrentLocation().AddRuntimeObject(enemyItem, new Transformation(summonPoint.transform));
							if (summonedEnemy == null)
								continue;
							var enemy = summonedEnemy.behavior.asEnemy;
							// Summons join the boss's group and are announced through QHEvents.
							// Adding them to the list lets them count against the alive cap.
							enemy.enemyGroupID = m_enemyObject.enemyGroupID;
							QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams {
								loid = summonedEnemy.loid, itemID = enemyItem.itemID, position = summonedEnemy.transform.position
							});
							m_summonedEnemies.Add(enemy);
						}
					}
					// Success comes only after the animator has left the cast state. Resetting to
					// None lets the next health step start a new cast.
					if (AnimatorState.GetStateHash(m_animator) != m_summonHashState) {
						m_state = State.None;
						return TaskStatus.Success;
					}
					break;
			}
			return TaskStatus.Running;
		}

		void OnAnimationEvent(string eventName) {
			switch (eventName) {
				case "onSummon":
					// An onSummon event that arrives outside a cast is ignored.
					if (m_state == State.OnSummon)
						m_summon = true;
					break;
				case "onCastSound":
					// The sound is forwarded through QHEvents only when Play reports that it
					// played.
					if (m_sounds.Play(EnemySounds.SoundType.Cast))
						QHEvents.SendM2O_EnemyPlaySound(m_enemyObject.loid, EnemySounds.SoundType.Cast);
					break;
			}
		}

	}
}
