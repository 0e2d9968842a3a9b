/*
 * Drives one hero character in the scene through a state machine that has one state per activity:
 * idle, moving, attacking, skills, interacting, digging, push/pull, carrying, falling, lying and
 * dying. Each state keeps its logic in the private methods named after it with _Enter, _Update and
 * _Leave suffixes, and the machine is built with this object as its owner. The owned hero, whose
 * loid matches the current hero ID, takes input through the public methods and is ticked from
 * outside through ManualUpdate. Its state updates write m_velocity and m_forwardDirection, which
 * MoveHero turns into rigidbody motion each physics step. Copies of other players' heroes are
 * kinematic, tick themselves in Update, and react only to game events such as damage, death and
 * skills used.
 */
using rpg.game;
using rpg.gameitem;
using rpg.location;
using pellavel;
using pellavel.math;
using pellavel.unity;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

namespace rpg.gameobject
{
    /// <summary>
    /// Relies on GameItemObject for gameItem, loid, initialized, UpdatePosition and the OnGameEvent
    /// hook; Init is its setup entry and must finish before any per-frame method does work, which
    /// the initialized checks enforce.
    /// </summary>
    public class Hero : GameItemObject
    {
        /// <summary>
        /// One entry in the melee candidate list, wrapping a scene target that is inside the melee
        /// trigger together with the cached score that GetMeleeTarget uses to rank it.
        /// </summary>
        private class Target
        {
            public SceneTarget target;
            public rpg.gameitem.GameItem.Type type;
            /// <summary>
            /// Time.frameCount of the last scoring, so each target is weighted at most once per
            /// frame even if GetMeleeTarget is called several times.
            /// </summary>
            public int frame;
            /// <summary>
            /// Score from GetMeleeTarget: 1 minus angle/180, plus 1 for HP items or 2 for enemies,
            /// so any enemy outranks any non-enemy regardless of angle.
            /// </summary>
            public float weight;

            public Target(SceneTarget t)
            {
                this.target = t;
                // The type is copied once here, so later ranking and HasEnemyTarget use the type
                // the item had when it entered the trigger.
                this.type = t.lo.gameItem.type;
            }
        }

        /// <summary>
        /// Base run speed in units per second; Move, Approach and push/pull scale it, and approach
        /// time budgets are derived as distance / _Speed.
        /// </summary>
        [SerializeField] private float _Speed = 1f;
        [SerializeField] private float _CarrySpeedMultiplier = 0.5f;	// Multiplier for hero speed while carring items
        [SerializeField] private float _PushPullSpeedMultiplier = 0.5f;	// Multiplier for hero speed while push/pull objects
        /// <summary>
        /// Maximum turn rate in radians per second, passed to Vector3.RotateTowards in MoveHero
        /// scaled by the physics step.
        /// </summary>
        [SerializeField] private float _RotationVelocity = 10f;
        /// <summary>
        /// Its radius and center are what IsPickable measures against.
        /// </summary>
        [SerializeField] private SphereCollider _PickTrigger;
        [SerializeField] private TriggerActions _PickTriggerActions;
        [SerializeField] private GameObject _Shadow;
        /// <summary>
        /// Exactly one of these four lights is enabled in Init, chosen by whether the location is a
        /// dungeon and whether this hero is the owned one.
        /// </summary>
        [SerializeField] private SimpleLight _Light;
        [SerializeField] private SimpleLight _LightCoop;
        [SerializeField] private SimpleLight _LightDungeon;
        [SerializeField] private SimpleLight _LightDungeonCoop;
        /// <summary>
        /// Registered with m_highlighter in Init so damage and pick-up flashes tint these
        /// renderers; weapon, hat and shovel renderers are added as they are spawned.
        /// </summary>
        [SerializeField] private Renderer[] _HighlightRenderers;
        [SerializeField] private Renderer _HeroRenderer;

        [SerializeField] private AudioClip _StepsSound;
        [SerializeField] private AudioClip _TreasureStepsSound;
        [SerializeField] private AudioClip[] _DamageSounds;
        [SerializeField] private AudioClip _DiggingSound;
        [SerializeField] private AudioClip _FallSound;
        [SerializeField] private AudioClip _DeathSound;
        [SerializeField] private AudioClip _DeathMusic;
        /// <summary>
        /// Delay handed to Sound.PlaySoundAtPoint when death music starts in Die_Enter.
        /// </summary>
        [SerializeField] private float _DeathMusicDelay;
        [SerializeField] private AudioClip _DropSound;
        [SerializeField] private AudioClip _GetUpSound;

        [SerializeField] private AutoEffect _DiggingEffect;
        [SerializeField] private AutoEffect _HealEffect;
        [SerializeField] private AutoEffect _HealingEffect;
        [SerializeField] private ExperienceEffect _ExperienceEffect;

        [SerializeField] private Transform _HatPoint;
        [SerializeField] private Transform _WeaponPoint;
        [SerializeField] private Transform _DigShovelPoint;
        [SerializeField] private Transform _TreasurePoint;
        [SerializeField] private Transform _CarriedItemPoint;
        [SerializeField] private Transform _DropPoint;

        /// <summary>
        /// Minimum seconds between the start of a swing and the next one, enforced only after a
        /// swing that actually sent a hit.
        /// </summary>
        [SerializeField] private float _AttackInterval = 1f;
        [SerializeField] private Color _DamageHighlightColor = Color.red;

        /// <summary>
        /// Length in seconds of the color flash shown on item pick-up and on damage.
        /// </summary>
        private const float HIGHLIGHT_DURATION = 0.2f;
        private const float CAST_ELEVATION = 0.5f;
        private const bool CLOCKWISE_ROUND_ATTACK = true;

        [SerializeField] private TriggerActions _MeleeTriggerActions;
        /// <summary>
        /// Damage trigger for the RoundAttack skill; Init moves it under the weapon point and keeps
        /// it disabled except while that skill runs.
        /// </summary>
        [SerializeField] private AutoDamageTrigger _SpecialMeleeTrigger;

        private Transform m_transform;
        private AudioSource m_audioSource;
        private Rigidbody m_rigidbody;
        private Animator m_animator;
        /// <summary>
        /// Animator state hashes indexed by (int)AnimationType, built in Init from the enum's
        /// names, so each enum name must equal an animator state name.
        /// </summary>
        private int[] m_animHashes;
        private StateMachine<State> m_stateMachine;

        private rpg.gameitem.Hero m_hero;
        private HatObject m_hat;
        private WeaponObject m_weapon;
        private GameObject m_shovel;

        /// <summary>
        /// Scene targets currently inside the melee trigger; filled by OnMeleeTriggerEnter, trimmed
        /// by OnMeleeTriggerExit, and cleared of dead entries during GetMeleeTarget.
        /// </summary>
        private List<Target> m_targets = new List<Target>();
        /// <summary>
        /// Interaction objects whose trigger the hero is inside; entries are removed when they
        /// leave, get destroyed, are deactivated or stop being available.
        /// </summary>
        private List<HeroInteractionObject> m_interactionObjects = new List<HeroInteractionObject>();
        /// <summary>
        /// Loids of drops this client has already reported as picked before confirmation arrives;
        /// its size is counted against free backpack slots and entries leave on M2A_ItemPicked or
        /// M2P_PickItemFailed.
        /// </summary>
        private List<string> m_optimisticPicks = new List<string>();
        private ObjectHighlighter m_highlighter = new ObjectHighlighter();
        /// <summary>
        /// Active knock-back simulations, summed into movement each physics step and removed when
        /// finished.
        /// </summary>
        private List<ImpulseSimulator> m_impulses = new List<ImpulseSimulator>();

        /// <summary>
        /// Skills whose effect is attached to the hero; UpdateEffectsAndEquipment destroys the
        /// effect and clears the field once onSkill turns false.
        /// </summary>
        private rpg.gameitem.Hero.ISkill m_auraSkill;
        private rpg.gameitem.Hero.ISkill m_speedSkill;
        /// <summary>
        /// Starting at double.MinValue makes the first interval check pass, so the first swing
        /// never waits.
        /// </summary>
        private double m_lastAttackTime = double.MinValue;
        /// <summary>
        /// Set in Init from the melee trigger's sphere radius on the owned hero only; range checks
        /// compare edge-to-edge distance (centre distance minus both radii) with it.
        /// </summary>
        private float m_meleeRadius;
        /// <summary>
        /// True when this object's loid is the current hero ID; only then does the hero read
        /// triggers, move the rigidbody and apply damage.
        /// </summary>
        private bool m_owned;
        private bool m_updateEquipment;
        /// <summary>
        /// Latched while the action input is held; ManualUpdate calls DoAction every frame while it
        /// is set, and several paths clear it so one press does not repeat.
        /// </summary>
        private bool m_onAction;
        /// <summary>
        /// Desired horizontal velocity written by the Move, Approach, Attack and PushPull updates
        /// and consumed by MoveHero; Leave handlers reset it to zero so motion does not carry into
        /// the next state.
        /// </summary>
        private Vector3 m_velocity = Vector3.zero;
        /// <summary>
        /// Facing applied to the transform every physics step; states set it to aim at targets, and
        /// MoveHero updates it while turning.
        /// </summary>
        private Vector3 m_forwardDirection = Vector3.forward;
        private bool m_pause;

        /// <summary>
        /// Whether the latest swing sent a hit; the attack interval throttles only after a hit, so
        /// missed swings can repeat at once.
        /// </summary>
        private bool m_lastAttackDamage;
        private AutoEffect m_auraEffect;
        private AutoEffect m_speedEffect;
        private AutoEffect m_healingEffect;
        /// <summary>
        /// Experience gained since the last frame, summed so UpdateEffectsAndEquipment shows one
        /// effect for the total.
        /// </summary>
        private int m_experienceAdded = 0;
        private HeroInteractionObject m_currentInteractionObject;
        private HIO_CarriedItem m_carriedItem;
        /// <summary>
        /// Skill effects that must vanish if the hero dies; Die_Enter destroys them and clears the
        /// list.
        /// </summary>
        private List<MonoBehaviour> m_toDestroyOnDie = new List<MonoBehaviour>(128);
        /// <summary>
        /// Target chosen by AttakTarget; the Move state chases it and attacks once within reach,
        /// and it is cleared when it dies, on manual movement and on Stop.
        /// </summary>
        private SceneTarget m_autoTarget;

        private enum PushPullMove
        {
            None,
            Forward,
            Backward,

        }

        private enum State
        {
            None,
            Idle,
            Move,
            PushPull,
            Action,
            Attack,
            AttackSkill,
            Approach,
            CastSkill,
            Dig,
            Die,
            Dead,
            Lie,
            GetUp,
            Fall,
        }

        /// <summary>
        /// Values double as indexes into m_animHashes, so the order and names here must stay
        /// aligned with the animator's state names.
        /// </summary>
        private enum AnimationType
        {
            None,
            idle,
            idleCarry,
            idlePushPull,
            attackIdle,
            run,
            runNoWeapon,
            runCarry,
            runPush,
            runPull,
            die,
            action,
            talk,
            dig,
            lie,
            getUp,
            castAura,
            attack,
            attackRound,
            attackPower
        }

        private enum SoundType
        {
            None,
            Steps,
            StepsCarry,
            Damage,
            Digging,
            Death,
            Drop,
            Fall,
            GetUp
        }
        
        /// <summary>
        /// Game-side hero data that holds weapon, hat, skills, backpack and health.
        /// </summary>
        public rpg.gameitem.Hero hero { get { return m_hero; } }
        public IBackpack backpack { get { return m_hero.backpack; } }
        /// <summary>
        /// Null while no weapon object has been spawned, even if the hero data already has a
        /// weapon.
        /// </summary>
        public rpg.gameitem.Weapon weapon { get { return m_weapon ? m_weapon.weapon : null; } }
        public float maxSpeed { get { return _Speed; } }
        /// <summary>
        /// True only in the Idle state; fight idle counts too, since it is the same state.
        /// </summary>
        public bool stay { get { return m_stateMachine.state == State.Idle; } }
        public bool fall { get { return m_stateMachine.state == State.Fall; } }
        public bool alive { get { return m_hero.alive; } }
        public float radius { get { return m_hero.radius; } }

        /// <summary>
        /// Order matters: components and animation hashes are prepared first, then the state
        /// machine table, lights and shovel; non-owned copies stop early as kinematic bodies with
        /// their triggers off, while the owned hero hooks its trigger callbacks and picks its
        /// starting state.
        /// </summary>
        protected override void Init()
        {
            m_hero = gameItem as rpg.gameitem.Hero;

            // Ownership is fixed here for the object's lifetime; later checks all rely on this
            // flag.
            m_owned = loid == App.game.currentHeroID;

            m_transform = transform;
            m_rigidbody = GetComponent<Rigidbody>();
			m_animator = GetComponent<Animator>();

            // A dedicated source parented at the hero's origin carries looping sounds such as
            // steps and digging so they follow the hero.
            m_audioSource = Sound.CreateDefaulAudioSource();
            m_audioSource.transform.SetParent(m_transform);
            m_audioSource.transform.localPosition = Vector3.zero;

            // Enum names are hashed in declaration order, so m_animHashes[(int)AnimationType.run]
            // is the hash of the string "run".
            var names = System.Enum.GetNames(typeof(AnimationType));
            m_animHashes = new int[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                m_animHashes[i] = Animator.StringToHash(names[i]);
            }

            // Movement is driven through the rigidbody in MoveHero, so any NavMeshAgent on the
            // object is removed.
            Destroy(GetComponent<UnityEngine.AI.NavMeshAgent>());

            // COOP - Set material
            if (App.isCoop)
            {
                var player = App.coop.GetPlayer(loid);
                if (player != null)
                {
                    // Material index is the coop ID plus one, so the player with coopID 0 gets
                    // Materials/hero_1; if the material is missing the default stays.
                    var mat = ResourceHelper.Load<Material>("Materials/hero_" + (player.coopID + 1));
                    if (mat) _HeroRenderer.material = mat;
                }
            }

            m_highlighter.AddHighglight(_HighlightRenderers);
            m_updateEquipment = true;

            // Starts in None, which has an explicit transition only to Lie, so the first real
            // state is set at the end of Init.
            m_stateMachine = new StateMachine<State>(this, State.None);
            m_stateMachine.AllowTransitionsFromAny(State.Idle);
            m_stateMachine.AllowTransitionsFromAny(State.Die);
            m_stateMachine.AllowTransitionsFromAny(State.Fall, State.Die, State.Dead);

            // Explicit pairs beyond the any-state entries; for example Approach is listed only
            // from Attack, and GetUp only from Lie, which in turn is listed only from None.
            m_stateMachine.AddTransition(State.Idle, State.Action);
            m_stateMachine.AddTransition(State.Idle, State.Attack);
            m_stateMachine.AddTransition(State.Idle, State.AttackSkill);
            m_stateMachine.AddTransition(State.Idle, State.CastSkill);
            m_stateMachine.AddTransition(State.Idle, State.Move);
            m_stateMachine.AddTransition(State.Idle, State.PushPull);
            m_stateMachine.AddTransition(State.Idle, State.Dig);
            m_stateMachine.AddTransition(State.Idle, State.Die);

            m_stateMachine.AddTransition(State.Action, State.Move);
            m_stateMachine.AddTransition(State.Move, State.Action);
            m_stateMachine.AddTransition(State.Move, State.Attack);
            m_stateMachine.AddTransition(State.Move, State.AttackSkill);
            m_stateMachine.AddTransition(State.Move, State.PushPull);
            m_stateMachine.AddTransition(State.Move, State.CastSkill);

            m_stateMachine.AddTransition(State.Attack, State.Approach);
            m_stateMachine.AddTransition(State.Attack, State.AttackSkill);
            m_stateMachine.AddTransition(State.Attack, State.Move);
            m_stateMachine.AddTransition(State.Attack, State.CastSkill);

            m_stateMachine.AddTransition(State.AttackSkill, State.Move);
            m_stateMachine.AddTransition(State.AttackSkill, State.Attack);

            m_stateMachine.AddTransition(State.CastSkill, State.Move);
            m_stateMachine.AddTransition(State.CastSkill, State.Attack);

            m_stateMachine.AddTransition(State.Dig, State.Attack);
            m_stateMachine.AddTransition(State.Dig, State.AttackSkill);
            m_stateMachine.AddTransition(State.Dig, State.Move);

            m_stateMachine.AddTransition(State.Die, State.Dead);

            m_stateMachine.AddTransition(State.None, State.Lie);
            m_stateMachine.AddTransition(State.Lie, State.GetUp);

            // Light selection: a dungeon location with a non-owned hero enables only
            // _LightDungeonCoop; outside a dungeon the owned hero enables only _Light.
            var isDungeon = App.game.currentLocationDungeon;
            _Light.gameObject.SetActive(!isDungeon && m_owned);
            _LightCoop.gameObject.SetActive(!isDungeon && !m_owned);

            _LightDungeon.gameObject.SetActive(isDungeon && m_owned);
            _LightDungeonCoop.gameObject.SetActive(isDungeon && !m_owned);

            // The shovel is created once, parented to the dig point, registered for highlighting
            // and kept hidden except during Dig.
            m_shovel = ObjectCreator.CreateShovel();
            m_shovel.transform.SetParent(_DigShovelPoint, false);
            m_shovel.transform.localPosition = Vector3.zero;
            m_shovel.transform.localRotation = Quaternion.identity;
            AddHighglight(m_shovel.gameObject);
            m_shovel.SetActive(false);

            // Copies of other heroes get no trigger logic and a kinematic body, since their
            // position comes from UpdatePosition in Update.
            if (!m_owned)
            {
                _PickTriggerActions.gameObject.SetActive(false);
                _MeleeTriggerActions.gameObject.SetActive(false);
                _SpecialMeleeTrigger.gameObject.SetActive(false);
                m_rigidbody.isKinematic = true;
                Idle();
                return;
            }

            // Pick-ups and melee targeting are handled only for the owned hero through these
            // callbacks.
            _PickTriggerActions.onEnterActions += OnPickTriggerEnter;
            _MeleeTriggerActions.onEnterActions += OnMeleeTriggerEnter;
            _MeleeTriggerActions.onExitActions += OnMeleeTriggerExit;

            _SpecialMeleeTrigger.gameObject.SetActive(false);
            // The round-attack trigger rides on the weapon point, lifted 0.5 units locally, so it
            // follows the swing.
            _SpecialMeleeTrigger.transform.SetParent(_WeaponPoint, false);
            _SpecialMeleeTrigger.transform.SetLocalY(0.5f);

            // Melee reach equals the melee trigger's radius, keeping the range test consistent
            // with what enters m_targets.
            m_meleeRadius = _MeleeTriggerActions.GetComponent<SphereCollider>().radius;
            // Facing starts from the prefab's rotation so MoveHero does not snap the hero around;
            // the check that follows starts the hero lying, waiting for GetUp, only in the
            // tutorial location without a save outside coop, and in Idle otherwise.
            m_forwardDirection = m_transform.forward;

            // COOP - Stay
            if ((App.game.currentLocationID != "level_tutorial_v2") || App.game.hasCurrentLocationSave || App.isCoop) Idle();
            else Lie();
        }

        /// <summary>
        /// Horizontal reach test: the limit is trigger radius + object radius + 0.1, so with radius
        /// 1 and object radius 0.5 a point is pickable when its squared XZ offset is at most 1.6² =
        /// 2.56; height is ignored.
        /// </summary>
        public bool IsPickable(Vector3 pos, float radius)
        {
            float maxDist = _PickTrigger.radius + radius + 0.1f;
            Vector3 dir = pos - _PickTrigger.center;
            dir.y = 0f;
            return dir.sqrMagnitude <= maxDist * maxDist;
        }

        /// <summary>
        /// Brings the spawned weapon and hat in line with the hero data: a different or missing
        /// object is destroyed, replaced and parented at its mount point; if the data has no weapon
        /// or hat, the current object is left as it is.
        /// </summary>
        private void UpdateEquipment()
        {
            if (m_hero.weapon)
            {
                if (!m_weapon || m_weapon.gameItem != m_hero.weapon)
                {
                    if (m_weapon)
                    {
                        RemoveHighglight(m_weapon.gameObject);
                        ObjectHelper.Destroy(m_weapon, 0f);
                    }

                    // Tells whether an earlier weapon object existed; only the very first weapon
                    // shows the game HUD and switches a running hero from runNoWeapon to run.
                    bool isReplacement = m_weapon;
                    m_weapon = m_hero.weapon.InstantiateGIObject<WeaponObject>(m_hero.weapon.instanceID);
                    if (m_weapon)
                    {
                        // A fresh weapon starts out of attack mode, and state handlers turn that
                        // mode on through SetOnAttackWeapon.
                        m_weapon.SetOnAttack(false);
                        m_weapon.transform.SetParent(_WeaponPoint, false);
                        m_weapon.transform.localPosition = Vector3.zero;
                        m_weapon.transform.localRotation = Quaternion.identity;
                        AddHighglight(m_weapon.gameObject);
                        m_weapon.gameObject.SetActive(true);

                        if (!isReplacement)
                        {
                            ClientEvents.SendEvent("appearGameHUD", true);
                            if (m_stateMachine.state == State.Move) PlayAnim(AnimationType.run);
                        }
                    }
                }
            }
            if (m_hero.hat)
            {
                if (!m_hat || m_hat.gameItem != m_hero.hat)
                {
                    if (m_hat)
                    {
                        RemoveHighglight(m_hat.gameObject);
                        ObjectHelper.Destroy(m_hat, 0f);
                    }
                    m_hat = m_hero.hat.InstantiateGIObject<HatObject>(m_hero.hat.instanceID);
                    if (m_hat)
                    {
                        m_hat.transform.SetParent(_HatPoint, false);
                        m_hat.transform.localPosition = Vector3.zero;
                        m_hat.transform.localRotation = Quaternion.identity;
                        AddHighglight(m_hat.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one action press in priority order: drop a carried item, otherwise choose
        /// between an interaction object and a melee target, using the object when nothing else
        /// competes; it is called again every frame while m_onAction is set.
        /// </summary>
        private void DoAction()
        {
            if (m_carriedItem)
            {
                DropCarriedItem();
                Idle();
                m_onAction = false;
                return;
            }

            var melee = GetMeleeTarget();
            if (melee != null && m_currentInteractionObject != null)
            {
                var dir = m_transform.forward;
                var pos = m_transform.position;

                var angle = Vector3.Angle(dir, Helpers.GetDir3(pos, m_currentInteractionObject.transform.position));
                // With both candidates present, the object wins only if it lies within 60 degrees
                // of facing, e.g. an object 45° off the nose is used even with an enemy in reach.
                if (angle < 60f)
                {
                    Action(m_currentInteractionObject);
                    return;
                }

                Attack(melee);
                return;
            }

            if (melee == null && m_currentInteractionObject != null)
            {
                Action(m_currentInteractionObject);
                return;
            }
            // Reached with or without a melee target; Attack returns at once without a weapon and
            // ignores a repeat for the target already being attacked, so holding the button does
            // not restart the swing.
            Attack(melee);
        }

        /// <summary>
        /// Pausing during Move switches to Idle and ticks the machine with zero time; m_pause
        /// itself only suppresses the heal effect in OnGameEvent.
        /// </summary>
        public void OnPause(bool pause)
        {
            if (pause && m_stateMachine.state == State.Move)
            {
                Idle();
                m_stateMachine.ManualUpdate(0f);
            }
            m_pause = pause;
        }

        /// <summary>
        /// Per-frame driver for the owned hero, which Update skips: clears a dead auto target,
        /// ticks states, checks for falling, refreshes the selected interaction object, repeats a
        /// held action, then updates effects, the audio listener and the global shader position.
        /// </summary>
        public void ManualUpdate(float dt)
        {
            if (m_autoTarget != null && !m_autoTarget.alive) m_autoTarget = null;
            m_stateMachine.ManualUpdate(dt);

            var newState = m_stateMachine.state;

            // Falling is detected only once the hero is below y = -1 and dropping faster than 0.5
            // units/s, e.g. y -1.2 with vertical velocity -3 enters Fall.
            if (newState != State.Fall)
            {
                if (m_transform.position.y < -1f)
                {
                    if (m_rigidbody.velocity.y < -0.5f)
                    {
                        Fall(m_rigidbody.velocity);
                    }
                }
            }

            // Selection is frozen while carrying, acting or pushing so the highlighted object does
            // not change mid-interaction.
            if (!m_carriedItem && newState != State.Action && newState != State.PushPull)
            {
                for (int i = m_interactionObjects.Count - 1; i >= 0; i--)
                {
                    var hio = m_interactionObjects[i];
                    if (!hio)
                    {
                        m_interactionObjects.RemoveAt(i);
                        continue;
                    }
                    if (!hio.gameObject.activeSelf || !hio.availableForInteraction)
                    {
                        RemoveInteractionObject(hio);
                    }
                }

                var hio_sel = GetHeroInteractionObject();
                // On a change of choice the old object is unhighlighted and the new one
                // highlighted.
                if (hio_sel != m_currentInteractionObject)
                {
                    if (m_currentInteractionObject) m_currentInteractionObject.SelectForInteraction(false);
                    if (hio_sel) hio_sel.SelectForInteraction(true);
                    m_currentInteractionObject = hio_sel;
                }
            }

            if (m_onAction) DoAction();

            UpdateEffectsAndEquipment();

            // The listener sits one unit above the hero's position and takes the hero's rotation.
            Sound.SetListenerPos(m_transform.position + new Vector3(0f, 1f, 0f), m_transform.rotation);
            Shader.SetGlobalVector("_HeroPos", m_transform.position);
        }

        /// <summary>
        /// Copies of other heroes tick here at game time; the owned hero returns at once because
        /// ManualUpdate drives it.
        /// </summary>
        private void Update()
        {
            if (!initialized || m_owned) return;
            float dt = GameTime.gameDeltaTime;
            UpdatePosition();
            m_stateMachine.ManualUpdate(dt);
            UpdateEffectsAndEquipment();
        }

        /// <summary>
        /// Shared by both update paths: advances highlight flashes, removes expired aura and speed
        /// effects, respawns equipment when needed and shows batched experience.
        /// </summary>
        private void UpdateEffectsAndEquipment()
        {
            m_highlighter.Update();

            if (m_auraSkill != null && !m_auraSkill.onSkill)
            {
                ObjectHelper.Destroy(m_auraEffect, 0f);
                m_auraEffect = null;
                m_auraSkill = null;
            }
            if (m_speedSkill != null && !m_speedSkill.onSkill)
            {
                ObjectHelper.Destroy(m_speedEffect, 0f);
                m_speedEffect = null;
                m_speedSkill = null;
            }
            // Runs whenever a refresh was requested by Init or S2S_ItemEquipped, and also on every
            // frame that lacks a weapon or hat object.
            if (m_updateEquipment || !m_weapon || !m_hat)
            {
                m_updateEquipment = false;
                UpdateEquipment();
            }
            // Gains batched in one frame show as one total, e.g. events of 10 and 15 produce a
            // single effect of 25.
            if (m_experienceAdded > 0)
            {
                ExperienceEffect.Create(m_experienceAdded, _ExperienceEffect, m_transform);
                m_experienceAdded = 0;
            }
        }

        private void FixedUpdate()
        {
            if (!initialized) return;
            MoveHero(Time.fixedDeltaTime);
        }

        /// <summary>
        /// Physics step for the owned, living hero: sums knock-back, turns toward the desired
        /// direction at a limited rate, and writes rigidbody velocity while keeping its vertical
        /// part; during push/pull the movable object gets matching velocity.
        /// </summary>
        private void MoveHero(float dt)
        {
            if (!m_owned) return;

            var state = m_stateMachine.state;
            if (state == State.Die || state == State.Dead) return;

            var impulseVelocity = Vector3.zero;
            // Iterates backwards so finished impulses can be removed in place.
            for (int i = m_impulses.Count - 1; i >= 0; i--)
            {
                var impulse = m_impulses[i];
                impulseVelocity += impulse.Simulate(dt);
                if (impulse.finished) m_impulses.RemoveAt(i);
            }

            // Horizontal displacement wanted for this step; any vertical part of m_velocity is
            // dropped.
            var moveVector = m_velocity * dt;
            moveVector.y = 0f;

            var moveLenght = moveVector.magnitude;
            bool isPushPull = state == State.PushPull;
            if (!isPushPull)
            {
                // Turning is limited, so the hero moves along the partly turned direction: with
                // rate 10 and dt 0.02 it turns at most 0.2 radians (about 11.5°) per step and
                // reverses along a curve.
                if (moveLenght > 0.001f)
                {
                    var moveDir = moveVector / moveLenght;
                    moveDir = Vector3.RotateTowards(m_transform.forward, moveDir, _RotationVelocity * dt, 1f);
                    moveVector = moveDir * moveLenght;

                    m_forwardDirection = moveDir;
                }

                // Knock-back is applied only outside push/pull, where the hero is locked to one
                // axis.
                moveVector += impulseVelocity;
            }
            // Facing is reapplied every step and angular velocity cleared so collisions cannot
            // spin the hero.
            m_transform.forward = m_forwardDirection;
            m_rigidbody.angularVelocity = Vector3.zero;

            // Displacement is turned back into velocity, and the rigidbody's own vertical velocity
            // is added so gravity and falling still act.
            var velocity = moveVector / dt;
            var rVelocity = velocity;
            rVelocity.y += m_rigidbody.velocity.y;
            m_rigidbody.velocity = rVelocity;

            // The movable follows with the hero's horizontal velocity, 20% faster when pulling
            // (e.g. 2 becomes 2.4), keeping its own vertical velocity.
            if (isPushPull)
            {
                var pp = m_stateMachine.GetCurrentStateParam<PushPullParams>();
                var mVelocity = pp.state == PushPullParams.State.Pull ? velocity * 1.2f : velocity;
                mVelocity.y = pp.movable.velocity.y;
                pp.movable.velocity = mVelocity;
            }

            UpdatePosition();
        }

        /// <summary>
        /// Collects interaction objects for the owned, living hero: only gameItem-layer colliders
        /// with an available HeroInteractionObject, each added once.
        /// </summary>
        private void OnTriggerEnter(Collider c)
        {
            if (!initialized || !m_owned || !alive) return;

            var layer = c.gameObject.layer;
            if (layer == Layers.gameItem)
            {
                var hio = c.GetComponent<HeroInteractionObject>();
                if (hio && hio.availableForInteraction && !m_interactionObjects.Contains(hio)) m_interactionObjects.Add(hio);
            }
        }

        /// <summary>
        /// Has no alive check, so objects are still dropped from the list after the hero dies.
        /// </summary>
        private void OnTriggerExit(Collider c)
        {
            if (!initialized || !m_owned) return;

            var layer = c.gameObject.layer;
            if (layer == Layers.gameItem)
            {
                var hio = c.GetComponent<HeroInteractionObject>();
                if (hio) RemoveInteractionObject(hio);
            }
        }

        /// <summary>
        /// Handles drops touched by the pick trigger: quest items skip the capacity check, a full
        /// backpack sends BackpackFull and stops, and otherwise a pick request is sent.
        /// </summary>
        private void OnPickTriggerEnter(Collider c)
        {
            if (!initialized || !alive) return;
            var layer = c.gameObject.layer;

            if (layer == Layers.drop)
            {
                var dropObj = c.GetComponent<DropObject>();
                if (!dropObj || !dropObj.pickable) return;

                var drop = dropObj.behavior.asDrop;
                if (!Game.IsQuestItem(drop.dropItem.itemID) && !m_hero.backpack.CanPut(drop.dropItem, drop.dropAmount))
                {
                    QHEvents.SendS2S_BackpackFull(loid);
                    return;
                }

                QHEvents.SendA2M_PickItem(loid, dropObj.loid);

                // Optimistic pick
                if (!App.isMaster)
                {
                    if (( !drop.dropItem.instance && m_hero.backpack.HasItem(drop.dropItem.itemID)) ||
                        m_optimisticPicks.Count < m_hero.backpack.GetEmptySlotCount())
                    {
                        m_optimisticPicks.Add(dropObj.loid);
                        QHEvents.SendS2S_ItemPicked(loid, dropObj.loid);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Melee targets are tracked by trigger contact; AddTarget rejects null, dead and duplicate
        /// targets.
        /// </summary>
        private void OnMeleeTriggerEnter(Collider c)
        {
            if (!initialized) return;

            var target = GameHelpers.GetSceneTarget(c);
            if (target != null) AddTarget(target);
        }

        private void OnMeleeTriggerExit(Collider c)
        {
            if (!initialized) return;

            var target = GameHelpers.GetSceneTarget(c);
            if (target != null)
            {
                // Removes every entry for that target, so none is left behind.
                m_targets.RemoveAll(t => t.target == target);
            }
        }

        /// <summary>
        /// Picks the selectable object closest to the hero's facing by angle; destroyed entries are
        /// pruned on the way.
        /// </summary>
        private HeroInteractionObject GetHeroInteractionObject()
        {
            if (m_interactionObjects.Count == 0) return null;

            var fwd = m_transform.forward;
            var pos = m_transform.position;

            HeroInteractionObject result = null;
            float minAngle = 360f;
            for (int i = m_interactionObjects.Count - 1; i >= 0; i--)
            {
                var hio = m_interactionObjects[i];
                if (!hio)
                {
                    pellavel.utils.Array.RemoveAt<HeroInteractionObject>(m_interactionObjects, i);
                    continue;
                }

                if (!hio.selectable) continue;

                var d = hio.transform.position - pos;
                var angle = Vector3.Angle(d, fwd);
                if (angle >= minAngle) continue;

                var movable = hio as HIO_Movable;
                // Movables are offered only when the hero is roughly lined up on one axis: with
                // deltaHeroPos 0.5, offset (0.3, 2) qualifies while (1, 1) is skipped.
                if (movable)
                {
                    var p = hio.transform.position - pos;
                    if (Mathf.Abs(p.x) > movable.deltaHeroPos && Mathf.Abs(p.z) > movable.deltaHeroPos) continue;
                }

                result = hio;
                minAngle = angle;
            }
            return result;
        }

        /// <summary>
        /// Removes the object and, if it was the selected one, clears its selection highlight and
        /// the current reference.
        /// </summary>
        private void RemoveInteractionObject(HeroInteractionObject hio)
        {
            if (!hio) return;

            int index = m_interactionObjects.IndexOf(hio);
            if (index != -1) m_interactionObjects.RemoveAt(index);
            if (hio == m_currentInteractionObject)
            {
                m_currentInteractionObject.SelectForInteraction(false);
                m_currentInteractionObject = null;
            }
        }

        /// <summary>
        /// Dispatches game events after the base class handles them; most cases only set flags or
        /// trigger visuals, and the heavier ones go to the handlers below.
        /// </summary>
        protected override void OnGameEvent(IEvent e)
        {
            base.OnGameEvent(e);

            switch (e.eventType)
            {
                case QHEventType.S2S_ItemPicked:
                    OnItemPicked(e);
                    break;
                case QHEventType.S2S_ItemEquipped:
                    m_updateEquipment = true;
                    break;
                case QHEventType.A2A_HeroSkillUsed:
                    OnHeroSkillUsed(e);
                    break;

                case QHEventType.S2S_Damaged:
                    OnDamage(e);
                    break;
                case QHEventType.S2S_Dead:
                    OnDie(e);
                    break;

                case QHEventType.M2A_TakenToHand:
                    OnTakenToHand(e);
                    break;
                case QHEventType.M2A_DroppedFromHand:
                    OnDroppedFromHand(e);
                    break;

                // No heal effect while using a healing point, which spawns its own effect, and
                // none while paused or for zero heal; the healing-point case returns from the
                // whole method.
                case QHEventType.S2S_Healed:
                    if (m_stateMachine.state == State.Action)
                    {
                        var p = m_stateMachine.GetCurrentStateParam<ActionParams>();
                        if (p.obj.behavior.type == BehaviorType.iHealingPoint) return;
                    }
                    float addHealth = e.asFloat;
                    if (!m_pause && addHealth > 0f) AutoEffect.Create(_HealEffect, m_transform);
                    break;

                case QHEventType.S2S_ExperienceAdded:
                    m_experienceAdded += e.asInt;
                    break;

                // Both confirmation and failure remove the pending pick, freeing its place in the
                // optimistic slot count.
                case QHEventType.M2A_ItemPicked:
                    m_optimisticPicks.RemoveAll(loid => loid == e.asString);
                    break;
                case QHEventType.M2P_PickItemFailed:
                    var dropLoid = e.asString;
                    m_optimisticPicks.RemoveAll(loid => loid == dropLoid);
                    break;
            }
        }

        /// <summary>
        /// Deaths of type Fall return without running the die sequence; in coop the object is
        /// deinitialized from coop tracking before dying.
        /// </summary>
        private void OnDie(IEvent e)
        {
            var damageType = e.As<DamageType>();
            if (damageType == DamageType.Fall) return;

            if (App.isCoop)
            {
                App.coop.DeinitGameItemObject(this);
            }

            Die();
        }

        private void OnItemPicked(IEvent e)
        {
            m_highlighter.Highlight(Color.yellow, HIGHLIGHT_DURATION);
        }

        /// <summary>
        /// Replays another player's skill on this copy: the skill is marked used in the hero data
        /// and its effect spawned; lightning is placed at the sender's position and power or fire
        /// attacks take the sender's rotation.
        /// </summary>
        private void OnHeroSkillUsed(IEvent e)
        {
            // The owned hero already created its effect when casting, so it ignores its own
            // broadcast.
            if (m_owned) return;

            var p = e.As<QHEvents.HeroSkillUsedParams>();
            if (p == null) return;

            m_hero.UseSkill(p.skillType);

            var effect = CreateSkill(p.skillType);
            if (!effect) return;
            switch (p.skillType)
            {
                case rpg.gameitem.Hero.SkillType.LightingAttack:
                    effect.transform.position = p.transform.position.asVector;
                    break;
                case rpg.gameitem.Hero.SkillType.PowerAttack:
                case rpg.gameitem.Hero.SkillType.FireAttack:
                    effect.transform.rotation = p.transform.rotation.asQuaternion;
                    break;
            }
        }

        /// <summary>
        /// Every copy plays the damage sound and flash; only the owned, living hero takes
        /// knock-back and reacts, with digging interrupted and an idle hero striking back.
        /// </summary>
        private void OnDamage(IEvent e)
        {
            var p = e.As<QHEvents.DamageParams>();
            if (p == null) return;
            PlaySound(SoundType.Damage);
            m_highlighter.Highlight(_DamageHighlightColor, HIGHLIGHT_DURATION);

            if (!alive || !m_owned) return;
            // Knock-back distance is the push-back length, starting at speed 10 along its
            // direction; a zero length adds nothing.
            AddImpulse(p.pushBackImpulse.length, 10f, p.pushBackImpulse.asVector.normalized);
            switch (m_stateMachine.state)
            {

                case State.Dig:
                    Idle();
                    break;
                case State.Idle:
                    var attacker = App.game.location.GetObject(p.attacker);
                    if (attacker == null) break;
                    var target = attacker.behavior as ITarget;
                    if (target == null) break;
                    // Edge-to-edge distance: a centre distance of 2 with radii 0.5 and 0.5 gives
                    // 1, so with melee radius 1.2 the hero auto-attacks the attacker.
                    var dist = (attacker.transform.position.asVector - m_transform.position).magnitude - radius - target.radius;
                    if (dist <= m_meleeRadius) Attack(new SceneTarget(target, attacker), true);
                    break;
            }
        }

        /// <summary>
        /// Confirms a take-to-hand request sent by Action: carried items are attached and the hero
        /// idles, while movables start push/pull.
        /// </summary>
        private void OnTakenToHand(IEvent e)
        {
            var loid = e.asString;
            var go = GameItemObject.GetByLOID(loid);
            if (!go) return;

            var ci = go as HIO_CarriedItem;
            if (ci)
            {
                TakeCarriedItem(ci);
                Idle();
                return;
            }
            var movable = go as HIO_Movable;
            if (movable)
            {
                PushPull(movable);
                return;
            }
        }

        /// <summary>
        /// Confirms a release: carried items are dropped, and for a movable the hero goes to Idle,
        /// ending push/pull.
        /// </summary>
        private void OnDroppedFromHand(IEvent e)
        {
            var loid = e.asString;
            var go = GameItemObject.GetByLOID(loid);
            if (!go) return;

            var ci = go as HIO_CarriedItem;
            if (ci)
            {
                DropCarriedItem();
                return;
            }
            var movable = go as HIO_Movable;
            if (movable)
            {
                Idle();
                return;
            }
        }

        /// <summary>
        /// Zero or negative distances are ignored, so damage without push-back adds no impulse.
        /// </summary>
        private void AddImpulse(float distance, float startSpeed, Vector3 direction)
        {
            if (distance > 0f) m_impulses.Add(new ImpulseSimulator(distance, startSpeed, direction));
        }

        /// <summary>
        /// Drops any held item first, attaches the new one at the carry point, asks Photon for
        /// ownership of its view and hides the weapon while carrying.
        /// </summary>
        private void TakeCarriedItem(HIO_CarriedItem ci)
        {
            if (!ci) return;

            DropCarriedItem();

            m_carriedItem = ci;
            m_carriedItem.OnTake();

            m_carriedItem.transform.SetParent(_CarriedItemPoint, false);
            m_carriedItem.transform.localPosition = Vector3.zero;
            m_carriedItem.transform.localRotation = Quaternion.identity;

            if (m_carriedItem.photonView) m_carriedItem.photonView.RequestOwnership();

            if (m_weapon) m_weapon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Detaches the item facing forward, sends the drop request and throws it with a unit
        /// forward impulse, 8 for bombs; the weapon is shown again.
        /// </summary>
        private void DropCarriedItem()
        {
            if (!m_carriedItem) return;

            m_carriedItem.transform.SetParent(null);
            m_carriedItem.transform.rotation = Quaternion.LookRotation(m_transform.forward);
            QHEvents.SendA2M_DropFromHand(loid, m_carriedItem.loid);

            var impulse = m_transform.forward;
            if (m_carriedItem is HIO_Bomb) impulse *= 8f;
            m_carriedItem.OnDrop(impulse);

            m_carriedItem = null;

            if (m_weapon) m_weapon.gameObject.SetActive(true);
        }

        /// <summary>
        /// Adds or removes every child renderer of the object, so attachments follow the hero's
        /// flashes.
        /// </summary>
        private void AddHighglight(GameObject go)
        {
            m_highlighter.AddHighglight(go.GetComponentsInChildren<Renderer>());
        }

        private void RemoveHighglight(GameObject go)
        {
            m_highlighter.RemoveHighglight(go.GetComponentsInChildren<Renderer>());
        }

        /// <summary>
        /// One-shot sounds play at the hero's position; looping ones (steps, carry steps, digging)
        /// replace whatever loops on the hero's own source; a missing clip plays nothing.
        /// </summary>
        private void PlaySound(SoundType soundType)
        {
            AudioClip clip = null;
            bool loop = false;
            switch (soundType)
            {
                case SoundType.Steps:
                    clip = _StepsSound;
                    loop = true;
                    break;
                case SoundType.StepsCarry:
                    clip = _TreasureStepsSound;
                    loop = true;
                    break;
                case SoundType.Damage:
                    clip = GetClip(_DamageSounds);
                    break;
                case SoundType.Digging:
                    clip = _DiggingSound;
                    loop = true;
                    break;
                case SoundType.Death:
                    clip = _DeathSound;
                    break;
                case SoundType.Drop:
                    clip = _DropSound;
                    break;
                case SoundType.Fall:
                    clip = _FallSound;
                    break;
                case SoundType.GetUp:
                    clip = _GetUpSound;
                    break;
                default:
                    return;
            }
            if (clip == null) return;

            if (!loop)
            {
                Sound.PlaySoundAtPoint(clip, m_transform.position);
                return;
            }

            m_audioSource.Stop();
            m_audioSource.clip = clip;
            m_audioSource.loop = loop;
            m_audioSource.Play();
        }

        private void StopSounds()
        {
            if (m_audioSource) m_audioSource.Stop();
        }

        /// <summary>
        /// Picks a random clip, or null for a null or empty array.
        /// </summary>
        private AudioClip GetClip(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            return clips[pellavel.math.Random.Default.Next(clips.Length)];
        }


        /// <summary>
        /// Marks the hit moment for the current state: Attack gets doDamage and Action gets
        /// doAction, which the next state update consumes; other states ignore it.
        /// </summary>
        private void Animation_Damage()
        {
		    switch (m_stateMachine.state) {
			    case State.Attack:
					    var p = m_stateMachine.GetCurrentStateParam<AttackParams>(State.Attack);
					    if (p != null) p.doDamage = true;
					    return;
			    case State.Action:
					    var a = m_stateMachine.GetCurrentStateParam<ActionParams>(State.Action);
					    if (a != null) a.doAction = true;
					    return;
		    }
        }

        /// <summary>
        /// Like Animation_Damage, but only for the Action state.
        /// </summary>
        private void Animation_Action()
        {
            var p = m_stateMachine.GetCurrentStateParam<ActionParams>(State.Action);
            if (p != null)
            {
                p.doAction = true;
                return;
            }
        }

        private void Animation_AttackSound()
        {
            if (m_weapon && m_weapon._AttackSound)
            {
                Sound.PlaySoundAtPoint(m_weapon._AttackSound, m_transform.position);
            }
        }

        /// <summary>
        /// Gives the current swing a forward lunge budget consumed by Approach in Attack_Update:
        /// maxDist 1 at speed 4 allows 0.25 seconds.
        /// </summary>
        private void Animation_AttackMove(float maxDist)
        {
			var p = m_stateMachine.GetCurrentStateParam<AttackParams>(State.Attack);
			if (p == null) return;

			p.approachData = new ApproachData();
			p.approachData.maxDist = maxDist;
			p.approachData.maxTime = maxDist / _Speed;
			p.approachData.lastPos = m_transform.position;
        }

        /// <summary>
        /// Dig dust appears 0.5 units ahead of the hero.
        /// </summary>
        private void Animation_DigParticles()
        {
            AutoEffect.Create(_DiggingEffect, m_transform.position + m_transform.forward * 0.5f, Quaternion.identity);
        }

        private void PlayAnim(AnimationType animType)
        {
            AnimatorState.SetState(m_animator, m_animHashes[(int) animType]);
        }

        /// <summary>
        /// Compares the animator's current state hash, which states use to detect that a one-shot
        /// animation has ended.
        /// </summary>
        private bool IsInAnimState(AnimationType animType)
        {
            return AnimatorState.GetStateHash(m_animator) == m_animHashes[(int) animType];
        }

		/// <summary>
		/// doAction is raised by the animation callbacks; onAction becomes true once the
		/// interaction request has been sent.
		/// </summary>
		private class ActionParams {
			public HeroInteractionObject obj;
			public HIO_NPC npc;
			public HIO_GameResource resource;
			public AnimationType animType;
			public bool doAction;
			public bool onAction;
		}

		/// <summary>
		/// Carried items and movables never enter the Action state: a take-to-hand request is sent
		/// and the hero idles, the real pick-up or push starting when M2A_TakenToHand arrives; the
		/// action latch is cleared so a held button does not repeat it.
		/// </summary>
		private void Action(HeroInteractionObject obj) {
            if (!obj)
            {
                Idle();
                return;
            }

			if (obj is HIO_CarriedItem)
			{
				DropCarriedItem();
				QHEvents.SendA2M_TakeToHand(loid, obj.loid);
                Idle();
                m_onAction = false;
				return;
			}

			if (obj is HIO_Movable)
			{
				DropCarriedItem();
				QHEvents.SendA2M_TakeToHand(loid, obj.loid);
                Idle();
                m_onAction = false;
				return;
			}

			var p = new ActionParams();
			p.obj = obj;
            p.npc = obj as HIO_NPC;
            p.resource = obj as HIO_GameResource;
			m_stateMachine.SetState(State.Action, p);
		}

		/// <summary>
		/// Resources are worked with the attack animation and a visible weapon; other objects use
		/// talk or action with the weapon hidden. The hero faces the object, and an NPC is turned
		/// to face back.
		/// </summary>
		private void Action_Enter(ActionParams p) {
			DropCarriedItem();

            if (p.resource)
            {
                p.animType = AnimationType.attack;
            }
            else
            {
                p.animType = (p.obj.uiType == HeroInteractionObject.UIType.Talk) ? AnimationType.talk : AnimationType.action;
                ShowWeapon(false);
            }

			PlayAnim(p.animType);

			var dir = p.obj.transform.position - m_transform.position;
			dir.y = 0f;
			dir.Normalize();
			m_forwardDirection = dir;
			if (p.npc) p.npc.Face(-dir);
		}

		/// <summary>
		/// Two phases: wait for the animation to mark doAction, then wait for the object to stop
		/// interacting and return to Idle, dropping the object if it became unavailable.
		/// </summary>
		private void Action_Update(float dt, ActionParams p) {
			if (p.onAction && !p.obj.interactable.onInteraction)
			{
                if (!p.obj.availableForInteraction) RemoveInteractionObject(p.obj);
				Idle();
				return;
			}

			if (p.doAction && !p.onAction)
			{
				p.doAction = false;
				p.onAction = true;
                m_onAction = false;

                // Without the needed item a notification is shown instead of the interaction
                // request; onAction is already set, so the next update ends the state.
                var neededItemID = p.obj.gameItem.asInteractable.neededItem;
                if (!string.IsNullOrEmpty(neededItemID) && !App.game.currentHero.backpack.HasItem(neededItemID))
                {
                    ClientEvents.SendEvent("notification", Localization.GetUIText("notif_need") + " " + Shop.GetStoreGameItem(neededItemID).title);
                }
                else
                {
				    QHEvents.SendA2M_Interact(loid, p.obj.loid);
                }

                if (p.obj.behavior.type == BehaviorType.iHealingPoint)
                {
                    m_healingEffect = AutoEffect.Create(_HealingEffect, this.transform);
                }
                // Clearing the selection lets ManualUpdate choose afresh once the action ends.
                m_currentInteractionObject = null;
			}
		}

		/// <summary>
		/// Stops an interaction still running when the state is left early, removes any healing
		/// effect and shows the weapon again.
		/// </summary>
		private void Action_Leave(ActionParams p) {
			if (p.onAction && p.obj.interactable.onInteraction)
			{
				QHEvents.SendA2M_StopInteraction(loid, p.obj.loid);
			}
            if (m_healingEffect) ObjectHelper.Destroy(m_healingEffect, 0f);
            ShowWeapon(true);
		}

		/// <summary>
		/// Approach goes either toward a scene target or along a fixed direction; the direction
		/// form ends in fight idle.
		/// </summary>
		private class ApproachParams {
			public SceneTarget target;
			public Vector3 dir;
			public bool fightIdle;
			public ApproachData data = new ApproachData();
		}

		/// <summary>
		/// Accumulated distance and time, with limits; maxTime stops the approach even when the
		/// hero is blocked and cannot cover maxDist.
		/// </summary>
		private class ApproachData {
			public float dist;
			public float time;
			public float maxTime;
			public float maxDist;
			public Vector3 lastPos = Vector3.zero;
		}

		/// <summary>
		/// Time budget equals distance over base speed, e.g. 2 units at speed 4 gives 0.5 seconds.
		/// </summary>
		private void Approach(SceneTarget target, float maxDist) {
            if (target == null)
            {
                Idle();
                return;
            }

			var p = new ApproachParams();
			p.target = target;
			p.data.maxDist = maxDist;
			p.data.maxTime = maxDist / _Speed;
			m_stateMachine.SetState(State.Approach, p);
		}

        private void Approach(Vector3 dir, float maxDist)
        {
			var p = new ApproachParams();
			p.dir = dir;
			p.data.maxDist = maxDist;
			p.data.maxTime = maxDist / _Speed;
            p.fightIdle = true;
			m_stateMachine.SetState(State.Approach, p);
		}

		private void Approach_Enter(ApproachParams p) {
			p.data.lastPos = m_transform.position;
			PlayAnim(m_weapon ? AnimationType.run : AnimationType.runNoWeapon);
		}

		/// <summary>
		/// Tracks a target's live position flattened to the ground, or keeps the fixed direction,
		/// until the shared Approach step reports done.
		/// </summary>
		private void Approach_Update(float dt, ApproachParams p) {
			Vector3 dir;
			if (p.target == null)
			{
				dir = p.dir;
			}
			else
			{
				dir = p.target.GetPosition() - m_transform.position;
				dir.y = 0f;
				dir.Normalize();
			}
			if (Approach(dir, dt, p.data))
            {
                if (p.fightIdle)
                    Idle_Fight();
                else
				    Idle();
				return;
			}
		}

        private void Approach_Leave(ApproachParams p)
        {
            m_velocity = Vector3.zero;
        }

		/// <summary>
		/// Shared step for approaches and attack lunges: adds the distance actually moved since the
		/// last call, returns true and stops once either limit is reached, and otherwise sets
		/// velocity with the last step shortened to land on maxDist.
		/// </summary>
		private bool Approach(Vector3 dir, float dt, ApproachData p) {
			var pos = m_transform.position;
			p.dist += (pos - p.lastPos).magnitude;
			p.lastPos = pos;

			if (p.dist >= p.maxDist || p.time >= p.maxTime)
			{
			    m_velocity = Vector3.zero;
				return true;
			}

			p.time += dt;

			float speed = _Speed;

			float dist = dt * speed;
			// Shortened last step: maxDist 1, covered 0.9, speed 4, dt 0.05 gives a step of 0.2
			// beyond the remaining 0.1, so speed becomes 2.
			if (dist + p.dist > p.maxDist)
			{
				dist = p.maxDist - p.dist;
				speed = dist / dt;
			}

			m_forwardDirection = dir;
			m_velocity = dir * speed;

			return false;
		}

		/// <summary>
		/// OnAttack means a swing is playing, OnIdle means waiting out the interval; attackNumber
		/// counts swings started in this Attack state.
		/// </summary>
		private class AttackParams {
			public SceneTarget target;
			public bool autoAttack;
			public State state;
            public bool doDamage;
			public int attackNumber;
            public bool approach;
			public float approachDist;
            public ApproachData approachData;

            public enum State
            {
                OnAttack,
                OnIdle,
            }
            public bool targetAlive { get { return target != null && target.alive; } }

			/// <summary>
			/// Starts a swing and restarts the interval clock; m_lastAttackDamage is reset so only
			/// a hit from this swing throttles the next one.
			/// </summary>
			public void SetAttack(Hero hero)
			{
				hero.PlayAnim(AnimationType.attack);
				hero.m_lastAttackTime = GameTime.gameTime;
				hero.m_lastAttackDamage = false;
				state = State.OnAttack;
				attackNumber++;
			}

			public void SetIdle(Hero hero)
			{
				hero.PlayAnim(AnimationType.attackIdle);
				state = State.OnIdle;
			}
		}

		/// <summary>
		/// Needs a weapon; repeating the target already being attacked is ignored, so held input
		/// does not restart the swing.
		/// </summary>
		private void Attack(SceneTarget target, bool auto = false) {
			if (!m_hero.weapon) return;
			if (m_stateMachine.state == State.Attack && m_stateMachine.GetCurrentStateParam<AttackParams>().target == target) return;

			DropCarriedItem();

			var p = new AttackParams();
			p.target = target;
			p.autoAttack = auto;
			m_stateMachine.SetState(State.Attack, p);
		}

		/// <summary>
		/// If the last swing hit within the interval the state opens in attack idle: with interval
		/// 1 and a hit 0.4 s ago, the next swing starts 0.6 s later.
		/// </summary>
		private void Attack_Enter(AttackParams p) {

			if (GameTime.gameTime - m_lastAttackTime < _AttackInterval && m_lastAttackDamage) p.SetIdle(this);
			else p.SetAttack(this);

			SetOnAttackWeapon(true);
		}

		/// <summary>
		/// Each frame decides whether a new swing starts, checks range at that moment, then faces
		/// the target, applies the hit on the damage frame and runs any lunge.
		/// </summary>
		private void Attack_Update(float dt, AttackParams p) {
			bool nextAttack = false;
			switch (p.state)
			{
				case AttackParams.State.OnAttack:
					// A swing ends when the animator has left the attack state.
					if (!IsInAnimState(AnimationType.attack))
					{
						if (GameTime.gameTime - m_lastAttackTime < _AttackInterval && m_lastAttackDamage)
						{
							p.SetIdle(this);
							break;
						}
						nextAttack = true;
					}
					break;
				case AttackParams.State.OnIdle:
					if (GameTime.gameTime - m_lastAttackTime >= _AttackInterval) nextAttack = true;
					break;
			}

			if (nextAttack)
			{
				// At the start of each new swing the target is checked against the melee radius by
				// edge-to-edge distance; if it has moved out of reach an auto attack re-targets it
				// by moving again, and a manual attack drops back to Idle.
				if (p.targetAlive && Helpers.GetDist2(p.target.GetPosition(), m_transform.position) - p.target.radius - radius > m_meleeRadius)
				{
					if (p.autoAttack)
					{
						// reset autotarget and attack next in attack()
						m_autoTarget = null;
						AttakTarget(p.target);
					}
					else Idle();
					return;
				}
				// A first swing (the state opened in idle), or an auto attack on a live target,
				// swings again; a manual attack ends after one swing in fight idle or an approach.
				if (p.attackNumber == 0) p.SetAttack(this);
				else if (p.autoAttack && p.targetAlive) p.SetAttack(this);
				else
				{
					if (!p.approach) Idle_Fight();
                    else if (p.target != null)
                        Approach(p.target, p.approachDist);
					else Approach(m_transform.forward, p.approachDist);
					return;
				}
			}

			// Without a live target the lunge still runs forward and a pending damage flag is
			// discarded.
			if (!p.targetAlive)
			{
				if (p.approachData != null && Approach(m_transform.forward, dt, p.approachData)) p.approachData = null;
				if (p.doDamage) p.doDamage = false;
			}
			else
			{
				var dir = Helpers.GetDir3(m_transform.position, p.target.GetPosition());
				m_forwardDirection = dir;

				if (p.doDamage)
				{
					p.doDamage = false;

					// The hit is sent only if the target is still in edge-to-edge reach when the
					// damage frame arrives, pushing it along the facing direction scaled by the
					// weapon's push-back.
					if (Helpers.GetDist2(p.target.GetPosition(), m_transform.position) - p.target.radius - radius <= m_meleeRadius)
					{
						m_lastAttackDamage = true;
						QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams
						{
							target = p.target.loid,
							damage = m_hero.fullDamage,
							damageType = DamageType.Attack,
							pushBackImpulse = new Position(dir * m_hero.weapon.pushBack)
						});
					}
				}

				if (p.approachData != null && Approach(dir, dt, p.approachData))
				{
					p.approachData = null;
				}
			}
		}

        /// <summary>
        /// Stops any lunge and takes the weapon out of attack mode.
        /// </summary>
        private void Attack_Leave(AttackParams p)
        {
            m_velocity = Vector3.zero;
            SetOnAttackWeapon(false);
        }

        private class AttackSkillParams
        {
            public rpg.gameitem.Hero.SkillType skill;
        }

        /// <summary>
        /// Only RoundAttack reaches this state, through UseSkill; it needs a weapon and drops any
        /// carried item.
        /// </summary>
        private void AttackSkill(rpg.gameitem.Hero.SkillType skill)
        {
            if (!m_hero.weapon) return;
            DropCarriedItem();

            var p = new AttackSkillParams();
            p.skill = skill;
            m_stateMachine.SetState(State.AttackSkill, p);
        }

        /// <summary>
        /// CreateSkill starts the round animation and arms the special trigger on the owned hero;
        /// in multiplayer the skill is broadcast with the effect's transform for other copies to
        /// replay.
        /// </summary>
        private void AttackSkill_Enter(AttackSkillParams p)
        {
            var effect = CreateSkill(p.skill);
            SetOnAttackWeapon(true);
            if (App.isMultiplayer) QHEvents.SendA2A_HeroSkillUsed(loid, new QHEvents.HeroSkillUsedParams { skillType = p.skill, transform = new Transformation(effect.transform) });
            return;
        }

        /// <summary>
        /// When the round animation ends the hero resumes chasing an auto target, or waits in fight
        /// idle.
        /// </summary>
        private void AttackSkill_Update(float dt, AttackSkillParams p)
        {
            if (!IsInAnimState(AnimationType.attackRound))
            {
                if (m_autoTarget != null)
                    MoveAutoTarget();
                else
                    Idle_Fight();
                return;
            }
        }

        /// <summary>
        /// Disarms the round-attack trigger so it deals no damage after the skill.
        /// </summary>
        private void AttackSkill_Leave(AttackSkillParams p)
        {
            switch (p.skill)
            {
                case rpg.gameitem.Hero.SkillType.RoundAttack:
                    _SpecialMeleeTrigger.gameObject.SetActive(false);
                    break;
            }
            SetOnAttackWeapon(false);
        }


        private class CastSkillParams
        {
            public rpg.gameitem.Hero.SkillType skill;
            public AnimationType castAnim;
        }

        private void CastSkill(rpg.gameitem.Hero.SkillType skill)
        {
            if (!m_hero.weapon) return;

            var p = new CastSkillParams();
            p.skill = skill;
            m_stateMachine.SetState(State.CastSkill, p);
        }

        /// <summary>
        /// Power and fire attacks play attackPower and all other cast skills castAura; the
        /// broadcast carries the hero's own transform.
        /// </summary>
        private void CastSkill_Enter(CastSkillParams p)
        {
            CreateSkill(p.skill);
            p.castAnim = p.skill == rpg.gameitem.Hero.SkillType.PowerAttack || p.skill == rpg.gameitem.Hero.SkillType.FireAttack ? AnimationType.attackPower : AnimationType.castAura;
            PlayAnim(p.castAnim);
            SetOnAttackWeapon(true);
            if (App.isMultiplayer) QHEvents.SendA2A_HeroSkillUsed(loid, new QHEvents.HeroSkillUsedParams { skillType = p.skill, transform = new Transformation(m_transform) });
            return;
        }

        /// <summary>
        /// Leaves as soon as the animator is no longer in the cast animation chosen on entry.
        /// </summary>
        private void CastSkill_Update(float dt, CastSkillParams p)
        {
            if (!IsInAnimState(p.castAnim))
            {
                if (m_autoTarget != null)
                    MoveAutoTarget();
                else
                    Idle_Fight();
                return;
            }
        }

        private void CastSkill_Leave(CastSkillParams p)
        {
            SetOnAttackWeapon(false);
        }


        /// <summary>
        /// Clears any auto target; ignored during skills, and while pushing or pulling it steers
        /// the push direction toward the point.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            m_autoTarget = null;
            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                case State.PushPull: PushPull(pos); break;
                default: MoveAutoTarget(pos); break;
            }
        }

        // dir has length <= 1
        public void MoveTo(Vector2 dir)
        {
            // The stick vector is normalized in MoveAutoTarget, so its length does not change
            // speed, and a zero vector makes Move_Update idle; during Attack a held action button
            // blocks steering.
            m_autoTarget = null;
            switch (m_stateMachine.state)
            {
                case State.Attack:
                    if (m_onAction) return;
                    break;
                case State.AttackSkill: return;
                case State.CastSkill: return;

                case State.PushPull: PushPull(dir); break;
                default: MoveAutoTarget(dir); break;
            }
        }

        /// <summary>
        /// Chasing the same target again is ignored; otherwise the target is stored and the Move
        /// state chases it until close enough to attack.
        /// </summary>
        public void AttakTarget(SceneTarget target)
        {
            if (m_autoTarget == target) return;

            DropCarriedItem();

            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                default:
                    m_autoTarget = target;
                    MoveAutoTarget();
                    break;
            }
        }

        /// <summary>
        /// Button press and release: while pushing or pulling a press lets go of the object;
        /// otherwise the latch follows the button and a press acts at once.
        /// </summary>
        public void OnAction(bool on)
        {
            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                default:
                    if (m_stateMachine.state == State.PushPull)
                    {
                        if (on)
                        {
                            Idle();
                            m_onAction = false;
                        }
                        return;
                    }

                    if (m_onAction == on) return;
                    m_onAction = on;
                    if (on) DoAction();
                    break;
            }
        }

        /// <summary>
        /// Uses the given object instead of the automatic choice, falling back to DoAction() when
        /// it is null; a carried item is dropped first.
        /// </summary>
        public void DoAction(HeroInteractionObject hio)
        {
            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                default:
                    if (!hio)
                    {
                        DoAction();
                        return;
                    }
                    if (m_carriedItem)
                    {
                        DropCarriedItem();
                        Idle();
                        m_onAction = false;
                    }

                    m_currentInteractionObject = hio;
                    Action(m_currentInteractionObject);
                    break;
            }
        }

        /// <summary>
        /// Walks to the object; Move_Update starts the action once the object enters the
        /// interaction list.
        /// </summary>
        public void MoveToAction(HeroInteractionObject hio)
        {
            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                default:
                    if (hio) MoveHIO(hio);
                    break;
            }
        }

        /// <summary>
        /// Ignored during another skill; the hero data must accept the skill, then RoundAttack
        /// becomes an attack skill and every other type a cast.
        /// </summary>
        public void UseSkill(rpg.gameitem.Hero.SkillType skillType)
        {
            if (m_stateMachine.state == State.CastSkill || m_stateMachine.state == State.AttackSkill) return;
            if (!m_hero.UseSkill(skillType)) return;

            switch (skillType)
            {
                case rpg.gameitem.Hero.SkillType.RoundAttack:
                    AttackSkill(skillType);
                    break;

                default:
                    CastSkill(skillType);
                    break;
            }
        }

        /// <summary>
        /// Clears the auto target and idles, except during skills, which always play out.
        /// </summary>
        public void Stop()
        {
            switch (m_stateMachine.state)
            {
                case State.AttackSkill: return;
                case State.CastSkill: return;

                default:
                    m_autoTarget = null;
                    Idle();
                    break;
            }
        }

        private class DeadParams
        {
            public float deathTime;
            public bool eventSent;
        }

        private void Dead()
        {
            var p = new DeadParams();

            m_stateMachine.SetState(State.Dead, p);
        }

        private void Dead_Enter(DeadParams p)
        {
        }

        /// <summary>
        /// Sends DeathShown once, the first time more than 3 seconds have passed in Dead.
        /// </summary>
        private void Dead_Update(float dt, DeadParams p)
        {
            p.deathTime += dt;
            if (!p.eventSent && p.deathTime > 3f)
            {
                QHEvents.SendS2S_DeathShown(loid, DamageType.Unknown);
                p.eventSent = true;
            }
        }

        private class DieParams
        {
            public bool dieAnimStarted;
        }

        /// <summary>
        /// Drops any carried item before the Die state starts.
        /// </summary>
        private void Die()
        {
            DropCarriedItem();

            var p = new DieParams();
            m_stateMachine.SetState(State.Die, p);
        }

        /// <summary>
        /// Freezes the body, plays death animation and sound, removes skill effects, starts delayed
        /// death music, disables every child collider so no trigger fires afterwards, and hides the
        /// shadow.
        /// </summary>
        private void Die_Enter(DieParams p)
        {
            m_rigidbody.isKinematic = true;
            PlayAnim(AnimationType.die);
            PlaySound(SoundType.Death);

            m_toDestroyOnDie.ForEach(go => ObjectHelper.Destroy(go, 0f));
            m_toDestroyOnDie.Clear();

            Sound.PlaySoundAtPoint(_DeathMusic, m_transform.position, _DeathMusicDelay);
            System.Array.ForEach(GetComponentsInChildren<Collider>(), c => c.enabled = false);
            if (_Shadow) _Shadow.SetActive(false);
        }

        /// <summary>
        /// Moves to Dead once the die animation is no longer current; non-owned copies first wait
        /// to see it start, so they do not skip it before the animator switches.
        /// </summary>
        private void Die_Update(float dt, DieParams p)
        {
            if (!p.dieAnimStarted) p.dieAnimStarted = IsInAnimState(AnimationType.die);
            if (m_owned || p.dieAnimStarted)
            {
                if (!IsInAnimState(AnimationType.die))
                {
                    Dead();
                    return;
                }
            }
        }

        public class DiggingParams
        {
            public WaitTimer showTreassure;
        }

        /// <summary>
        /// Drops any carried item before digging.
        /// </summary>
        public void Dig()
        {
            DropCarriedItem();

            var p = new DiggingParams();
            m_stateMachine.SetState(State.Dig, p);
        }

        /// <summary>
        /// The shovel replaces the weapon only when both exist; the digging sound loops on the
        /// hero's source.
        /// </summary>
        private void Dig_Enter(DiggingParams p)
        {
            PlayAnim(AnimationType.dig);
            p.showTreassure = new WaitTimer(3.0);
            PlaySound(SoundType.Digging);

            if (m_weapon && m_shovel)
            {
                m_weapon.gameObject.SetActive(false);
                m_shovel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Once the timer set in Dig_Enter tests true, the dig is sent for the ground point 0.5
        /// units ahead at y 0 and the hero idles.
        /// </summary>
        private void Dig_Update(float dt, DiggingParams p)
        {
            if (p.showTreassure)
            {
                var possiblePos = m_transform.position + m_transform.forward * .5f;
                possiblePos.y = 0;
                QHEvents.SendA2A_Dig(loid, new Position(possiblePos));
                Idle();
                return;
            }
        }

        /// <summary>
        /// Stops the looping dig sound, hides the shovel and remounts and shows the weapon.
        /// </summary>
        private void Dig_Leave(DiggingParams p)
        {
            StopSounds();
            if (m_shovel) m_shovel.gameObject.SetActive(false);
            if (m_weapon)
            {
                m_weapon.transform.SetParent(_WeaponPoint, false);
                m_weapon.gameObject.SetActive(true);
            }
        }

		private class FallParams {
			public float fallTime;
		}

		private void Fall(Vector3 initialVelocity) {
			var p = new FallParams();
			m_stateMachine.SetState(State.Fall, p);
		}

		private void Fall_Enter(FallParams p) {
			PlaySound(SoundType.Fall);
		}

		/// <summary>
		/// Falling ends as soon as the vertical velocity is no longer negative, for example on
		/// landing.
		/// </summary>
		private void Fall_Update(float dt, FallParams p) {
			p.fallTime += dt;
			if (m_rigidbody.velocity.y >= 0f)
			{
				Idle();
				return;
			}
		}

        private void Fall_Leave(FallParams p)
        {
        }

		private class GetUpParams {
		}

		/// <summary>
		/// Only a lying hero can get up; the state idles when the animation ends and its Leave
		/// restores the shadow hidden by Lie.
		/// </summary>
		public void GetUp() {
			if (m_stateMachine.state != State.Lie) return;
			var p = new GetUpParams();
			m_stateMachine.SetState(State.GetUp, p);
		}

		private void GetUp_Enter(GetUpParams p) {
			PlayAnim(AnimationType.getUp);
			PlaySound(SoundType.GetUp);
		}

		private void GetUp_Update(float dt, GetUpParams p) {
			if (!IsInAnimState(AnimationType.getUp))
			{
				Idle();
			}
		}

		private void GetUp_Leave(GetUpParams p) {
			if (_Shadow) _Shadow.SetActive(true);
		}

		private bool HasTarget(SceneTarget target)
		{
			return m_targets.Find(t => t.target == target) != null;
		}

		/// <summary>
		/// Uses the type recorded when each target entered the trigger.
		/// </summary>
		private bool HasEnemyTarget()
		{
			foreach (var target in m_targets)
			{
				if (target.type == GameItem.Type.Enemy)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns a live auto target unless excluded; otherwise scores every target in the melee
		/// list and returns the highest, or null when none is left.
		/// </summary>
		public SceneTarget GetMeleeTarget(bool includeAutotarget = true)
		{
			if (includeAutotarget && m_autoTarget != null && m_autoTarget.alive) return m_autoTarget;
			if (m_targets.Count == 0) return null;
			int frame = Time.frameCount;

			Vector3 fwd = m_transform.forward;
			Vector3 pos = m_transform.position;

			for (int i = m_targets.Count - 1; i >= 0; i--)
			{
				var t = m_targets[i];
				if (t == null || !t.target.alive)
				{
					pellavel.utils.Array.RemoveAt<Target>(m_targets, i);
					continue;
				}

				if (t.frame == frame) continue;

				var st = t.target;
				t.frame = frame;
				var dir = st.GetPosition() - pos;
				var angle = Vector3.Angle(dir, fwd);
				// Worked scores: an enemy 90° off the nose gets 0.5 + 2 = 2.5, an HP item dead
				// ahead 1 + 1 = 2, so the enemy is chosen.
				var angleValue = 1f - angle * (1f / 180f);

				switch (t.type)
				{
					case GameItem.Type.HP: angleValue += 1f; break;
					case GameItem.Type.Enemy: angleValue += 2f; break;
				}

				t.weight = angleValue;
			}

			if (m_targets.Count == 0) return null;

			// Sorted descending by weight; a weight cached earlier in the same frame is reused.
			m_targets.Sort((t1, t2) =>
			{
				if (t1.weight == t2.weight) return 0;
				else return t1.weight < t2.weight ? 1 : -1;
			});
			return m_targets[0].target;
		}

		private void AddTarget(SceneTarget target)
		{
			if (target == null || !target.alive) return;
			if (m_targets.Find(t => t.target == target) != null) return;

			m_targets.Add(new Target(target));
		}

		/// <summary>
		/// Spawns the skill effect and configures it by type; damage parts are initialized only on
		/// the owned hero so the damage is applied once, and a cast effect is spawned for every
		/// type.
		/// </summary>
		private AutoEffect CreateSkill(rpg.gameitem.Hero.SkillType skillType)
		{
			var effect = ObjectCreator.CreateEffect_HeroSkill(skillType, m_transform);
			if (!effect) return null;

			switch (skillType)
			{
				// Aura and speed effects stay attached until their skill ends, as checked in
				// UpdateEffectsAndEquipment.
				case rpg.gameitem.Hero.SkillType.Aura:
					effect.transform.SetParent(m_transform, true);
					m_auraSkill = m_hero.GetSkill(skillType);
					m_auraEffect = effect;
					m_toDestroyOnDie.Add(m_auraEffect);
					break;
				case rpg.gameitem.Hero.SkillType.Speed:
					effect.transform.SetParent(m_transform, true);
					m_speedSkill = m_hero.GetSkill(skillType);
					m_speedEffect = effect;
					m_toDestroyOnDie.Add(m_speedEffect);
					break;
				case rpg.gameitem.Hero.SkillType.Freeze:
					var trigger = effect.GetComponentInChildren<FreezeTrigger>();
					if (trigger && m_owned) trigger.Init(loid);
					break;
				case rpg.gameitem.Hero.SkillType.PoisonAttack:
					var poisonTrigger = effect.GetComponentInChildren<AutoDamageRepeatTrigger>();
					if (poisonTrigger && m_owned) poisonTrigger.Init(loid, m_hero.GetSkill(skillType).value, DamageType.Attack);
					break;
				case rpg.gameitem.Hero.SkillType.TornadoAttack:
					var tornado = effect.GetComponentInChildren<Tornado>();
					if (tornado && m_owned) tornado.Init(loid, m_hero.GetSkill(skillType).value, DamageType.Attack);
					break;
				case rpg.gameitem.Hero.SkillType.LightingAttack:
                    // Lightning strikes the best melee target when there is no auto target, or the
                    // auto target within the search radius, and otherwise lands searchRadius ahead
                    // of the hero.
                    float searchRadius = GlobalParams.game.skillLightingMaxDistance;
					SceneTarget target = null;
					if (!m_autoTarget) target = GetMeleeTarget(false);
					else
					{
                        var dir = m_autoTarget.GetPosition() - m_transform.position;
						if (dir.magnitude <= searchRadius) target = m_autoTarget;
					}
                    var effectPos = target ? target.GetPosition() : (m_transform.position + m_transform.forward * searchRadius);
					effect.transform.position = effectPos;
					m_toDestroyOnDie.Add(effect);
					var lightningTrigger = effect.GetComponentInChildren<AutoDamageTrigger>();
					if (lightningTrigger && m_owned) lightningTrigger.Init(loid, m_hero.GetSkill(skillType).value, DamageType.Attack);
					break;
                // On the owned hero this starts the round animation and arms the special melee
                // trigger with the skill's value and the weapon's push-back.
                case rpg.gameitem.Hero.SkillType.RoundAttack:
                    if (m_owned)
                    {
                        PlayAnim(AnimationType.attackRound);
                        _SpecialMeleeTrigger.Init(loid, m_hero.GetSkill(skillType).value, DamageType.Attack, m_hero.weapon.pushBack);
                        _SpecialMeleeTrigger.gameObject.SetActive(true);
                    }
                    m_toDestroyOnDie.Add(effect);
                    break;
				default:
					effect.transform.rotation = m_transform.rotation;
					var damageTrigger = effect.GetComponentInChildren<AutoDamageTrigger>();
					if (damageTrigger && m_owned) damageTrigger.Init(loid, m_hero.GetSkill(skillType).value, DamageType.Attack);
					break;
			}

			ObjectCreator.CreateEffect_HeroSkillCast(skillType, m_transform);
			return effect;
		}

        private void SetOnAttackWeapon(bool onAttack)
        {
            if (m_weapon) m_weapon.SetOnAttack(onAttack);
        }

        private void ShowWeapon(bool show)
        {
            if (m_weapon) m_weapon.gameObject.SetActive(show);
        }

        public class IdleParams
        {
            public bool fightIdle;
            public WaitTimer timer;
        }

		/// <summary>
		/// Leaving push/pull through Idle sends the release request for the held movable.
		/// </summary>
		private void Idle()
		{
            if (m_stateMachine.state == State.PushPull)
            {
                var mp = m_stateMachine.GetCurrentStateParam<PushPullParams>();
                QHEvents.SendA2M_DropFromHand(loid, mp.movable.loid);
            }

			var p = new IdleParams();
			m_stateMachine.SetState(State.Idle, p);
		}

        /// <summary>
        /// Fight idle holds the attack pose for 2 seconds before regular idle checks resume.
        /// </summary>
        private void Idle_Fight()
        {
            var p = new IdleParams();
            p.timer = new WaitTimer(2.0);
            m_stateMachine.SetState(State.Idle, p);
        }

        /// <summary>
        /// Carrying always wins; otherwise the fight pose is used while the timer is waiting or
        /// when an enemy is in the melee list.
        /// </summary>
        private void PlayIdle(IdleParams p)
        {
			if (m_carriedItem)
			{
				PlayAnim(AnimationType.idleCarry);
				return;
			}

            if (p.timer != null && p.timer.waiting)
            {
                p.fightIdle = true;
            }
            else
            {
			    p.fightIdle = HasEnemyTarget();
            }
            if (p.fightIdle)
            {
				PlayAnim(AnimationType.attackIdle);
            }
            else
            {
				PlayAnim(AnimationType.idle);
            }
        }

		private void Idle_Enter(IdleParams p) {
			PlayIdle(p);
		}

		/// <summary>
		/// On the owned hero, once any fight timer is done, reruns PlayIdle whenever the presence
		/// of any melee target differs from the recorded pose.
		/// </summary>
		private void Idle_Update(float dt, IdleParams p) {
            if (!m_owned) return;

            if (p.timer != null && p.timer.waiting) return;

			bool fightIdle = m_targets.Count != 0;
			if (fightIdle != p.fightIdle)
			{
				PlayIdle(p);
			}
		}

        private class LieParams
        {
        }

        private void Lie()
        {
            var p = new LieParams();
            m_stateMachine.SetState(State.Lie, p);
        }

        /// <summary>
        /// The shadow is hidden while lying and restored in GetUp_Leave.
        /// </summary>
        private void Lie_Enter(LieParams p)
        {
            PlayAnim(AnimationType.lie);
            if (_Shadow) _Shadow.SetActive(false);
        }

		public class MoveParams {
			public MoveType moveType;
			public Vector3 moveToPos = Vector3.zero;
			public Vector3 moveDir = Vector3.zero;
			public HeroInteractionObject hio;
			public enum MoveType {
				ToPos,
				Directional,
				AutoTarget,
                HIO,
			}
		}

		/// <summary>
		/// When already moving, the current params are changed in place, so a new destination does
		/// not re-enter Move and restart the run animation and steps sound.
		/// </summary>
		private void MoveAutoTarget(Vector3 pos)
		{
			MoveParams p;
			if (m_stateMachine.state != State.Move) p = new MoveParams();
			else p = m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			p.moveToPos = pos;
			p.moveType = MoveParams.MoveType.ToPos;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

		private void MoveAutoTarget(Vector2 dir)
		{
			MoveParams p;
			if (m_stateMachine.state != State.Move) p = new MoveParams();
			else p = m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			dir.Normalize();
			p.moveDir = new Vector3(dir.x, 0f, dir.y);
			p.moveType = MoveParams.MoveType.Directional;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

		private void MoveAutoTarget()
		{
			MoveParams p;
			if (m_stateMachine.state != State.Move) p = new MoveParams();
			else p = m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			p.moveType = MoveParams.MoveType.AutoTarget;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

		private void MoveHIO(HeroInteractionObject hio)
		{
			MoveParams p;
			if (m_stateMachine.state != State.Move) p = new MoveParams();
			else p = m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
            p.hio = hio;
			p.moveType = MoveParams.MoveType.HIO;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

        /// <summary>
        /// Picks the carry run and its steps sound, or run or runNoWeapon with regular steps.
        /// </summary>
        private void Move_Enter(MoveParams p) {
            if (m_carriedItem)
            {
                PlayAnim(AnimationType.runCarry);
                PlaySound(SoundType.StepsCarry);
                return;
            }

			PlayAnim(m_weapon ? AnimationType.run : AnimationType.runNoWeapon);
            PlaySound(SoundType.Steps);
        }

		/// <summary>
		/// Computes a direction for the current move type, switching to Idle, Attack or Action when
		/// the goal is reached, then sets velocity.
		/// </summary>
		private void Move_Update(float dt, MoveParams p) {
			var pos = m_transform.position;
			Vector3 dir;
            switch (p.moveType) {
				case MoveParams.MoveType.Directional:
					dir = p.moveDir;
                    if (dir.sqrMagnitude == 0f)
                    {
                        Idle();
                        return;
                    }
					break;
				case MoveParams.MoveType.ToPos:
					dir = p.moveToPos - pos;
					dir.y = 0f;
					var dirL = dir.magnitude;
					// Arrival within 0.1 units of the point ends the move.
					if (dirL < 0.1f)
					{
						Idle();
						return;
					}
					dir /= dirL;
					break;
				case MoveParams.MoveType.AutoTarget:
					// The chase is dropped if the target dies or is more than 50 units away; it
					// attacks below 70% of melee reach, e.g. below 1.05 with a radius of 1.5.
					if (m_autoTarget == null || !m_autoTarget.alive || (m_autoTarget.GetPosition() - m_transform.position).magnitude > 50f)
					{
						Idle();
						return;
					}

					dir = m_autoTarget.GetPosition() - pos;
					dir.y = 0f;

					var dist = dir.magnitude - m_autoTarget.radius - radius;
					if (dist < m_meleeRadius * 0.7f)
					{
						Attack(m_autoTarget, true);
						return;
					}
					if (dist <= 0f)
					{
						Idle();
						return;
					}
					dir /= dist;
					break;
                case MoveParams.MoveType.HIO:
                    if (!p.hio)
                    {
                        Idle();
                        return;
                    }
                    // Being inside the object's interaction trigger counts as arrival.
                    if (m_interactionObjects.Contains(p.hio))
                    {
                        Action(p.hio);
                        return;
                    }
					dir = p.hio.transform.position - pos;
					dir.y = 0f;
					dir.Normalize();
                    break;
                default:
                    Idle();
                    return;
			}

			// Speed is base × the speed skill multiplier while active × the carry multiplier, e.g.
			// 4 × 0.5 = 2 while carrying.
			var speed = _Speed;
			if (m_speedSkill != null && m_speedSkill.onSkill) speed *= GlobalParams.game.skillSpeedMultiplier;
			if (m_carriedItem) speed *= _CarrySpeedMultiplier;

			dir.Normalize();
			m_velocity = dir * speed;
		}

        /// <summary>
        /// Stops the steps loop and zeroes velocity for the next state.
        /// </summary>
        private void Move_Leave(MoveParams p)
        {
            StopSounds();
            m_velocity = Vector3.zero;
        }


        /// <summary>
        /// moveType is the axis of motion, pushDir points from hero to object along it, dir holds
        /// the player's input projected on that axis, and startDistanceSq is the grip distance that
        /// PushPull_Update uses to release.
        /// </summary>
        private class PushPullParams
        {
            public enum State
            {
                None,
                Hold,
                Push,
                Pull,
            }

            public HIO_Movable movable;
            public HIO_Movable.MoveType moveType;
            public Vector2 dir;
            public Vector3 pushDir;
            public float lockedCoordinate;
            public State state;
            public float startDistanceSq;
            public RigidbodyConstraints initialConstraints;

            /// <summary>
            /// Repeated calls with the same state do nothing, so animations and sounds are not
            /// restarted each frame; Hold stops the movable and Push or Pull frees it along the
            /// axis.
            /// </summary>
            public void SetState(State s, Hero hero)
            {
                if (s == state) return;

                switch (s)
                {
                    case State.Hold:
                        hero.PlayAnim(AnimationType.idlePushPull);
                        hero.StopSounds();
                        movable.EnableMove(HIO_Movable.MoveType.None);
                        break;
                    case State.Push:
                        hero.PlayAnim(AnimationType.runPush);
                        hero.PlaySound(SoundType.StepsCarry);
                        movable.EnableMove(moveType);
                        break;
                    case State.Pull:
                        hero.PlayAnim(AnimationType.runPull);
                        hero.PlaySound(SoundType.StepsCarry);
                        movable.EnableMove(moveType);
                        break;
                }

                state = s;
            }

            /// <summary>
            /// Keeps only the component along the axis: on axis X, input (0.6, 0.8) becomes (1, 0);
            /// purely sideways input becomes zero, which makes PushPull_Update hold.
            /// </summary>
            public void UpdateDir(Vector2 dir)
            {
                switch (moveType)
                {
                    case HIO_Movable.MoveType.X:
                        dir.y = 0f;
                        break;
                    case HIO_Movable.MoveType.Z:
                        dir.x = 0f;
                        break;
                    default:
                        return;
                }

                this.dir = dir.normalized;
            }
        }

        /// <summary>
        /// Both overloads only steer an active push/pull; the point form uses the direction from
        /// hero to point.
        /// </summary>
        private void PushPull(Vector2 dir)
        {
            if (m_stateMachine.state != State.PushPull) return;

            var p = m_stateMachine.GetCurrentStateParam<PushPullParams>();
            p.UpdateDir(dir);
        }

        private void PushPull(Vector3 pos)
        {
            if (m_stateMachine.state != State.PushPull) return;

            var p = m_stateMachine.GetCurrentStateParam<PushPullParams>();
            p.UpdateDir(Helpers.GetDir2(m_transform.position, pos));
        }

        /// <summary>
        /// The axis follows the larger horizontal component of the offset: (0.8, 0, 0.6) gives axis
        /// X with push direction (1, 0, 0) and the hero's z locked.
        /// </summary>
        private void PushPull(HIO_Movable movable)
        {
            if (!movable)
            {
                Idle();
                return;
            }

            DropCarriedItem();

            var p = new PushPullParams();
            p.movable = movable;

            // determine push/pull dir

            var dir = (movable.transform.position - m_transform.position).normalized;
            dir.y = 0f;

            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
            {
                dir.z = 0f;
                p.moveType = HIO_Movable.MoveType.X;
                p.lockedCoordinate = m_transform.position.z;
            }
            else
            {
                dir.x = 0f;
                p.moveType = HIO_Movable.MoveType.Z;
                p.lockedCoordinate = m_transform.position.x;
            }
            p.pushDir = dir.normalized;

            p.startDistanceSq = (movable.transform.position - m_transform.position).sqrMagnitude;

            m_stateMachine.SetState(State.PushPull, p);
        }

        /// <summary>
        /// The perpendicular position is frozen on the rigidbody and the original constraints are
        /// kept for PushPull_Leave; the hero faces along the push direction.
        /// </summary>
        private void PushPull_Enter(PushPullParams p)
        {
            p.initialConstraints = m_rigidbody.constraints;
            switch (p.moveType)
            {
                case HIO_Movable.MoveType.X:
                    m_rigidbody.constraints = p.initialConstraints | RigidbodyConstraints.FreezePositionZ;
                    break;
                case HIO_Movable.MoveType.Z:
                    m_rigidbody.constraints = p.initialConstraints | RigidbodyConstraints.FreezePositionX;
                    break;
            }

            p.movable.SelectForInteraction(false);

            m_forwardDirection = p.pushDir;

            p.SetState(PushPullParams.State.Hold, this);
            p.movable.SetOnMove(true);
            
            ShowWeapon(false);
        }

        /// <summary>
        /// Releases when the squared distance grows more than 0.3 beyond the start, e.g. from 1.0
        /// to beyond about 1.14 units; otherwise moves along the axis at reduced speed.
        /// </summary>
        private void PushPull_Update(float dt, PushPullParams p)
        {
            if (p.startDistanceSq + 0.3f < (p.movable.transform.position - m_transform.position).sqrMagnitude)
            {
                Idle();
                return;
            }

            if (p.dir.sqrMagnitude == 0f)
            {
                p.SetState(PushPullParams.State.Hold, this);
                m_velocity = Vector3.zero;
                return;
            }

            var dir = Vector3.zero;
            bool isPull = false;
            switch (p.moveType)
            {
                case HIO_Movable.MoveType.X:
                    dir.x = p.dir.x;
                    // Input opposite to the push direction means pulling.
                    isPull = dir.x * p.pushDir.x < 0f;
                    break;
                case HIO_Movable.MoveType.Z:
                    dir.z = p.dir.y;
                    isPull = dir.z * p.pushDir.z < 0f;
                    break;
            }

            // Speed is base times the push/pull multiplier, e.g. 4 × 0.5 = 2, and MoveHero gives
            // the movable 2.4 when pulling.
            var speed = _Speed * _PushPullSpeedMultiplier;
            m_velocity = dir * speed;

            if (isPull)
                p.SetState(PushPullParams.State.Pull, this);
            else
                p.SetState(PushPullParams.State.Push, this);
        }

        /// <summary>
        /// Restores rigidbody constraints, stops the object and sounds, clears the selection, shows
        /// the weapon and clears the action latch so a held button does not grab again.
        /// </summary>
        private void PushPull_Leave(PushPullParams p)
        {
            m_velocity = Vector3.zero;
            m_rigidbody.constraints = p.initialConstraints;
            StopSounds();
            p.SetState(PushPullParams.State.Hold, this);
            p.movable.SetOnMove(false);
            m_currentInteractionObject = null;

            ShowWeapon(true);
            m_onAction = false;
        }
    }
}
