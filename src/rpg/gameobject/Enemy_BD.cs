/*
 * Runs an enemy in the scene by tying its game item data, navmesh agent, animator and behavior
 * tree together. Init reads components and applies speed, radius and area mask to the agent; the
 * first Update afterwards builds the tree, fills its variables on start and registers its events.
 * Each later Update ends any freeze, ticks highlights and applies push-back impulses, moving the
 * agent directly on the master and through the transform view elsewhere. Game and animation events
 * become tree events such as onDamage, onFreeze and onDie, while priority-manager registration
 * follows visibility, freezing and activity.
 */
using pellavel.unity;
using UnityEngine;
using rpg.gameitem;
using Enemy = rpg.gameitem.Enemy;
using rpg.game;
using System;
using System.Collections.Generic;
using rpg.location;
using pellavel;

namespace rpg.gameobject
{
	[RequireComponent(typeof(AutoBehaviorTree))]
	public class Enemy_BD : GameItemObject
	{
		[SerializeField] private string _EnemyGroup;
		[SerializeField] private GameObject _DamageParticles;
		[SerializeField] private AutoEffect _DamageEffect;
		[SerializeField] private Renderer[] _HighlightRenderers;
		[SerializeField] private VisibleActions _EnableByRenderer;
		[SerializeField] private AutoEffect _DeathEffect;
		[SerializeField] private Transform _DeathEffectPoint;
		[SerializeField] private GameObject[] _PatrolPoints;
        [SerializeField] private TriggerDetector _TargetDetector;
        [SerializeField] private GameObject _DeadBody;
		[SerializeField] private GameObject _FrozenDeadBody;
		[SerializeField] private Fireball _Fireball;
		[SerializeField] private Transform _FireballPoint;
		[SerializeField] private AutoEffect _CastEffect;
		/// <summary>
		/// -1 means keep the agent's avoidance priority, and it also keeps the enemy out of
		/// EnemyPriorityManager.
		/// </summary>
		[SerializeField] private int _OverrideAgentPriority = -1;
		/// <summary>
		/// Multiplies the push-back impulse length from damage to give the push distance.
		/// </summary>
		[SerializeField] private float _PushBackSensivity = 1f;

		private Enemy m_enemy;
		private Transform m_transform;
		private AutoBehaviorTree m_autoBehaviorTree;
		private ObjectHighlighter m_highlighter = new ObjectHighlighter();
		private List<ImpulseSimulator> m_impulses = new List<ImpulseSimulator>();
		private Animator m_animator;
		private EnemySounds m_sounds;
		private PhotonTransformView m_transformView;
		private bool m_visible = false;
		private rpg.bd.SharedSceneTarget m_targetVariable;
		private BehaviorDesigner.Runtime.BehaviorTree m_behaviorTree;
		/// <summary>
		/// Set by Init so the tree is built on the next Update instead of inside Init.
		/// </summary>
		private bool m_initBehaviour = false;
		private WaitTimer m_freezeTimer = null;
		private bool m_frozen = false;
		/// <summary>
		/// Objects such as freeze effects that OnDie destroys immediately.
		/// </summary>
		private List<GameObject> m_destroyOnDeath = new List<GameObject>();

		public Enemy enemy { get { return m_enemy; } }
		public BehaviorDesigner.Runtime.BehaviorTree behaviorTree { get { return m_behaviorTree; } }
		public UnityEngine.AI.NavMeshAgent agent { get; private set; }
		/// <summary>
		/// When true, the tree keeps executing even while the enemy is not visible.
		/// </summary>
		public bool forceUpdate { get; set; }

		public string enemyGroupID
		{
			get { return _EnemyGroup; }
			set { _EnemyGroup = value; }
		}

		/// <summary>
		/// True while the animator is in the melee or attack-idle state.
		/// </summary>
		public bool onAttack
		{
			get
			{
				var state = AnimatorState.GetStateHash(m_animator);
				return state == bd.EnemyAnimationNames.MeleeHash || state == bd.EnemyAnimationNames.AttackIdleHash;
			}
		}

		private void Awake()
		{
			// Outside co-op, a renderer-visibility source drives m_visible, re-evaluates tree
			// execution and registers the enemy only while it is seen; otherwise the enemy counts
			// as always visible.
			if (_EnableByRenderer && !App.isCoop)
				_EnableByRenderer.onVisibleChanged += (visible) =>
				{
					m_visible = visible;
					m_autoBehaviorTree.UpdateBehaviorExecution();
					if (visible)
						RegisterEnemy();
					else
						UnregisterEnemy();
				};
			else
				m_visible = true;
		}

		protected override void Init()
		{
			m_enemy = gameItem as Enemy;
			m_transform = transform;
			m_autoBehaviorTree = GetComponent<AutoBehaviorTree>();
			m_animator = GetComponent<Animator>();
			m_sounds = GetComponent<EnemySounds>();
			agent = GetComponent<UnityEngine.AI.NavMeshAgent>();

			// A group id from the location data overrides the serialized one; an empty id keeps
			// the serialized value.
			var a_enemyGroup = locationObject.behavior.asEnemy.enemyGroupID;
			if (!string.IsNullOrEmpty(a_enemyGroup))
				enemyGroupID = a_enemyGroup;

			if (agent)
			{
				if (_OverrideAgentPriority != -1)
					agent.avoidancePriority = _OverrideAgentPriority;
				agent.speed = m_enemy.speed;
				agent.radius = m_enemy.radius;
				// The agent moves over the flee area mask rather than the walk mask.
				agent.areaMask = NavMeshAreas.enemyFleeMask;
				agent.enabled = true;
			}
			m_highlighter.AddHighglight(_HighlightRenderers);
			m_initBehaviour = true;
		}

		private void DoInitBehavior()
		{
			// Dead enemies keep executing regardless of visibility, so death handling in the tree
			// runs even off screen.
			m_autoBehaviorTree.isExecutionEnabled += () => gameObject.activeInHierarchy && enabled && (m_visible || forceUpdate || !sceneTarget.alive);

			m_autoBehaviorTree.CreateBehaviorTree();
			m_behaviorTree = m_autoBehaviorTree.behaviorTree;

			// Variables are pushed on every behavior start, so a restarted tree gets the same
			// loid, role, patrol points and effect objects.
			m_behaviorTree.OnBehaviorStart += (behavior) =>
			{
				m_behaviorTree.SetVariableValue("loid", loid);
				m_behaviorTree.SetVariableValue("isMaster", isMaster);
				m_behaviorTree.SetVariableValue("patrolPoints", new List<GameObject>(_PatrolPoints));
				if (_TargetDetector)
					m_behaviorTree.SetVariableValue("targetDetector", _TargetDetector.gameObject);
				m_behaviorTree.SetVariableValue("deadBody", _DeadBody);
				m_behaviorTree.SetVariableValue("frozenDeadBody", _FrozenDeadBody);
				m_behaviorTree.SetVariableValue("fearsLight", m_enemy.fearsLight);
				m_behaviorTree.SetVariableValue("enemyGroupID", _EnemyGroup);
				if (_CastEffect)
					m_behaviorTree.SetVariableValue("castEffect", _CastEffect.gameObject);
			};

			m_behaviorTree.RegisterEvent("onDeathDestroy", () =>
			{
				AutoEffect.Create(_DeathEffect, _DeathEffectPoint.position, Quaternion.identity);
			});
			// This object overload places the death effect at a passed GameObject, otherwise at
			// _DeathEffectPoint.
			m_behaviorTree.RegisterEvent<object>("onDeathDestroy", (point) => 
			{
				AutoEffect.Create(_DeathEffect, (point is GameObject ? (point as GameObject).transform : _DeathEffectPoint).position, Quaternion.identity);
			});

			// The action returned by TargetGroups.Register is invoked once SetBehavior has run and
			// the sceneTarget variable has been read.
			System.Action unregisterMyGroup = null;
			if (!string.IsNullOrEmpty(_EnemyGroup))
				unregisterMyGroup = TargetGroups.Register(_EnemyGroup, this);

			m_autoBehaviorTree.SetBehavior();
			m_targetVariable = m_behaviorTree.GetVariable("sceneTarget") as bd.SharedSceneTarget;

			if (unregisterMyGroup != null)
				unregisterMyGroup();

            // The handler receives this instance as me and clears the tree's target when the
            // destroyed object's loid matches the current target's.
            GameEvents.SubscribeForEvent<Enemy_BD>(QHEventType.L2O_ObjectDestroy, this, (me, e) =>
			{
				var st = me.m_targetVariable.Value;
				if (st != null && st.target && st.target.loid == e.receiver)
					me.m_behaviorTree.SendEvent<object>("clearTarget", st);
			});

			// Non-master instances are put straight into the idle animation state.
			if (!isMaster)
				AnimatorState.SetState(m_animator, bd.EnemyAnimationNames.IdleHash);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			RegisterEnemy();
		}

		private void OnDisable()
		{
			UnregisterEnemy();
		}

		protected override void OnDestroy()
		{
			UnregisterEnemy();
			base.OnDestroy();
		}

		public void Highlight(Color color, float duration)
		{
			m_highlighter.Highlight(color, duration);
		}

		public void AddImpulse(float distance, float startSpeed, Vector3 direction)
		{
			if (distance > 0)
				m_impulses.Add(new ImpulseSimulator(distance, startSpeed, direction));
		}

		private void Update()
		{
			if (!initialized)
				return;

			// The deferred tree build happens once, on the first Update after Init.
			if (m_initBehaviour)
			{
				DoInitBehavior();
				m_initBehaviour = false;
			}

			// Everything below, including the freeze end and impulses, is skipped while the tree
			// is disabled.
			if (!m_autoBehaviorTree.behaviorEnabled)
				return;

			if (!isMaster && !m_transformView)
				m_transformView = GetComponent<PhotonTransformView>();

			var deltaTime = pellavel.GameTime.gameDeltaTime;

			// When the freeze timer converts to true, the freeze ends: the enemy can register
			// again, the highlight returns to black and a non-master animator resumes.
			if (m_freezeTimer)
			{
				m_freezeTimer = null;
				m_frozen = false;
				RegisterEnemy();
				m_highlighter.SetDefaultColor(Color.black);
				if (!isMaster)
					m_animator.speed = 1;
			}

			m_highlighter.Update();

			if (m_impulses.Count > 0)
			{
				var delta = Vector3.zero;
				// Iterating backwards lets finished impulses be removed without skipping the next
				// one.
				for (int i = m_impulses.Count - 1; i >= 0; --i)
				{
					var imp = m_impulses[i];
					delta += imp.Simulate(deltaTime);
					if (imp.finished)
						m_impulses.RemoveAt(i);
				}
				var realDelta = delta;
				// Push-back is kept horizontal; e.g. a summed delta of (0.2, 0.1, -0.3) moves the
				// enemy by (0.2, 0, -0.3).
				realDelta.y = 0;
				if (isMaster)
				{
					// The master moves through the agent when it is enabled, otherwise by setting
					// the transform directly; other peers only set the transform view's local
					// shift.
					if (agent && agent.enabled)
						agent.Move(realDelta);
					else
						m_transform.position += realDelta;
				}
				else if (m_transformView)
					m_transformView.localShift = realDelta;
			}
			else if (m_transformView)
				m_transformView.localShift = Vector3.zero;

			UpdatePosition();
		}

		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);

			switch (e.eventType)
			{
				case QHEventType.S2S_Damaged:
					OnDamage(e);
					break;

				case QHEventType.S2S_Frozen:
					OnFreeze(e);
					break;

				case QHEventType.S2S_Dead:
					OnDie(e);
					break;

				case QHEventType.M2O_EnemyPlaySound:
					m_sounds.Play(e.As<EnemySounds.SoundType>());
					break;
			}
		}

		private void OnDamage(rpg.game.IEvent e)
		{
			// Events without damage parameters are ignored entirely.
			var hits = e.As<QHEvents.DamageParams>();
			if (hits == null)
				return;

			if (m_behaviorTree)
			{
				var atkObject = App.game.location.GetObject(hits.attacker);
				if (atkObject != null)
				{
					// Only attackers whose behavior is an ITarget are reported to the tree,
					// wrapped as a scene target.
					var atkTarget = atkObject.behavior as rpg.location.ITarget;
					if (atkTarget != null)
						m_behaviorTree.SendEvent<object>("onDamage", new bd.SceneTargetWrapper(new SceneTarget(atkTarget, atkObject, null)));
				}
			}

			if (!m_frozen)
			{
				// E.g. an impulse of length 2 with sensitivity 0.5 pushes the enemy 1 unit,
				// starting at speed 10; a frozen enemy is not pushed.
				float pushBack = hits.pushBackImpulse.length * _PushBackSensivity;
				if (pushBack > 0)
					AddImpulse(pushBack, 10, hits.pushBackImpulse.asVector.normalized);
			}

			m_highlighter.Highlight(GlobalParams.game.damageHighlightColor, GlobalParams.game.damageHighlightDuration);

			// The sound is broadcast to other peers only when it actually played locally.
			if(m_sounds.Play(EnemySounds.SoundType.Damage))
				QHEvents.SendM2O_EnemyPlaySound(loid, EnemySounds.SoundType.Damage);

			AutoEffect.Create(_DamageEffect, m_transform);
		}

		private void OnFreeze(rpg.game.IEvent e)
		{
			var freezingTime = e.asFloat;
			m_frozen = true;
			UnregisterEnemy();

			// Avoidance priority 0 is the most important in Unity, so other agents steer around
			// the frozen one.
			if (agent)
				agent.avoidancePriority = 0;

			if (!isMaster)
				m_animator.speed = 0;
			
			m_highlighter.SetDefaultColor(Color.blue);
			m_freezeTimer = new WaitTimer(freezingTime);
			if (m_behaviorTree)
				m_behaviorTree.SendEvent<object>("onFreeze", freezingTime);

			// The freeze effect is listed for destruction on death and is otherwise removed 3
			// seconds after the freeze time.
			var freezeEffect = ObjectCreator.CreateEffect_Freeze(m_transform);
			if (freezeEffect)
			{
				m_destroyOnDeath.Add(freezeEffect.gameObject);
				var timed = freezeEffect.GetComponent<TimedActions>();
				if (timed)
					timed.SetDelay(freezingTime);
				ObjectHelper.Destroy(freezeEffect, freezingTime + 3f);
			}
		}

		private void OnDie(rpg.game.IEvent e)
		{
			if (!string.IsNullOrEmpty(_EnemyGroup))
				TargetGroups.Unregister(_EnemyGroup, this);

			// A higher value is less important in Unity avoidance, so other agents no longer yield
			// to the dead one.
			if (agent)
				agent.avoidancePriority = 100;

			if (!isMaster)
				App.coop.DeinitGameItemObject(this);
			
			if (m_behaviorTree)
			{
				var killBy = e.As<DamageType>();
				// The tree receives true when the kill was an explosion; a disabled tree is
				// re-evaluated so it can still process the death.
				m_behaviorTree.SendEvent<object>("onDie", killBy == DamageType.Explosion);
				if (!m_autoBehaviorTree.behaviorEnabled)
					m_autoBehaviorTree.UpdateBehaviorExecution();
			}

			m_destroyOnDeath.ForEach(o => ObjectHelper.Destroy(o, 0f));
			m_destroyOnDeath.Clear();
		}

		private void RegisterEnemy()
		{
			// Registration needs an initialized, unfrozen, visible and active enemy, and even then
			// only a master with an agent and an overridden priority is added.
			if (!initialized || m_frozen || !m_visible || !gameObject.activeInHierarchy)
				return;

			if (agent && _OverrideAgentPriority != -1 && isMaster)
				EnemyPriorityManager.RegisterEnemy(this);
		}

		private void UnregisterEnemy()
		{
			// Unregistering runs whenever there is an agent, without the conditions that
			// RegisterEnemy checks.
			if (agent)
				EnemyPriorityManager.UnregisterEnemy(this);
		}

		private void OnAnimationEvent(string eventName)
		{
			if (m_behaviorTree)
				m_behaviorTree.SendEvent("onAnimationEvent", eventName);
		}

		private void OnAnimationDamage()
		{
			if (m_behaviorTree)
			{
				m_behaviorTree.SendEvent("onMeleeDamage");
				var sceneTargetVar = m_behaviorTree.GetVariable("sceneTarget") as bd.SharedSceneTarget;
				if (sceneTargetVar == null || sceneTargetVar.Value == null)
					return;
				var st = sceneTargetVar.Value.target;
				// The range check measures surface to surface: both radii are subtracted before
				// comparing with maxAttackDistance.
				var distToTarget = Helpers.GetDist2(m_transform.position, st.GetPosition()) - st.radius - m_enemy.radius;
				if (distToTarget > m_enemy.maxAttackDistance)
					return; 

				if (!_Fireball)
				{
					// Without a fireball prefab, the hit is applied as a direct melee hit event on
					// the target.
					QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams()
					{
						target = st.loid,
						damage = m_enemy.damage,
						damageType = DamageType.Attack
					});
					if (!st.alive && m_sounds.Play(EnemySounds.SoundType.WinCry))
						QHEvents.SendM2O_EnemyPlaySound(loid, EnemySounds.SoundType.WinCry);
				}
				else
				{
					var fball = Instantiate(_Fireball);
					// The fireball flies horizontally from _FireballPoint toward where the target
					// is now.
					var dir = st.GetPosition() - m_transform.position; dir.y = 0.0f; dir.Normalize();
					fball.transform.position = _FireballPoint.position;
					fball.Init(loid, m_enemy.damage, DamageType.Attack, dir);
				}
			}
		}

		private void OnAnimationDistanceAttack()
		{
			if (m_behaviorTree)
				m_behaviorTree.SendEvent("onDistanceAttack");
		}

		private void OnAnimationSound(UnityEngine.Object sound)
		{
			// Only AudioClip arguments are played; anything else is ignored.
			var clip = sound as AudioClip;
			if (clip)
				m_sounds.audioSource.PlayOneShot(clip);
		}
	}
}
