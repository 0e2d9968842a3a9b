/*
 * An enemy behavior that takes damage as a target and tracks health. Health is saved as a fraction
 * of the enemy item's maximum. Damage is ignored for half a second after OnInit. When health first
 * reaches zero, the enemy sends a drop event for its location object.
 */
using UnityEngine;
using System.Runtime.Serialization;
using pellavel.unity;
using rpg.gameitem;
using pellavel;
using rpg.game;

namespace rpg.location
{
    // location object controll behavior for enemy

    [DataContract]
    public class Enemy : Behavior, ITarget
    {
        private double m_creationTime;
        /// <summary>
        /// Fraction of maximum health, starting at 1 (full). With maxHealth 200, a stored 0.25
        /// reads as health 50.
        /// </summary>
        [DataMember] private float m_health = 1f;
        private const double IMMUNE_TIME = 0.5;

        public Enemy()
        {
        }

        public override BehaviorType type { get { return BehaviorType.Enemy; } }
        /// <summary>
        /// Counts as changed whenever it is below or above full health.
        /// </summary>
        public override bool changed { get { return base.changed || health != enemy.maxHealth; } }

        public gameitem.Enemy enemy { get; private set; }

        public float health { get { return m_health * enemy.maxHealth; } set { m_health = value / enemy.maxHealth; } }
        public bool alive { get { return health > 0f; } }
        public float radius { get { return enemy.radius; } }
        public string enemyGroupID { get; set; }

        private bool inImunne
        {
            // True until IMMUNE_TIME game seconds have passed since OnInit recorded the creation
            // time.
            get { return m_creationTime + IMMUNE_TIME > GameTime.gameTime; }
        }

        protected override void OnInit(LocationObjectParams param)
        {
            enemy = me.gameItem.asEnemy;
            m_creationTime = GameTime.gameTime;
        }

        void ITarget.OnDamage(float damage, DamageType damageType)
        {
            // Aliveness is captured before the subtraction, so the drop fires only on the hit that
            // crosses zero and not on later hits.
            bool alive = this.alive;
            health -= damage;

            if (alive && !this.alive)
            {
                // killed
                Die(damageType);
            }
        }

        float ITarget.CalculateReceivedDamage(float damage, DamageType type)
        {
            return inImunne ? 0f : damage;
        }
        void ITarget.OnFreeze(float duration)
        {
        }

        private void Die(DamageType damageType)
        {
            string dropId = enemy.drop;
            // The behavior's own drop value, when set, overrides the enemy item's drop.
            if (!string.IsNullOrEmpty(drop))
                dropId = drop;

            if (!string.IsNullOrEmpty(dropId))
            {
                QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() { dropID = dropId, position = me.transform.position });
            }
        }
    }
}
