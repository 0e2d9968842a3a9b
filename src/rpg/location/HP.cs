/*
 * A behavior for destroyable location objects. Health starts at the full health of the HP game
 * item and is reduced by incoming damage with no reduction or immunity. A drop event fires once,
 * when health first falls to zero or below.
 */
using UnityEngine;
using System.Runtime.Serialization;
using pellavel.unity;
using rpg.gameitem;
using pellavel;
using rpg.game;

namespace rpg.location
{
    // location object controll behavior for destroyable objects: trees, bushes, stones, mushrooms, etc.

    [DataContract]
    public class HP : Behavior, ITarget
    {
        public HP()
        {
        }

        public override BehaviorType type { get { return BehaviorType.HP; } }
        /// <summary>
        /// Health is not a data member, so this compares the current value against the item's full
        /// health.
        /// </summary>
        public override bool changed { get { return base.changed || health != hp.health; } }

        public rpg.gameitem.HP hp { get; private set; }
        public float health { get; private set; }
        public bool alive { get { return health > 0f; } }
        public float radius { get { return hp.radius; } }

        protected override void OnInit(LocationObjectParams param)
        {
            base.OnInit(param);

            hp = me.gameItem.asHP;
            health = hp.health;
        }

        float ITarget.CalculateReceivedDamage(float damage, DamageType type)
        {
            return damage;
        }
        void ITarget.OnDamage(float damage, DamageType damageType)
        {
            // Taking aliveness before subtracting limits the drop to the killing hit.
            bool alive = this.alive;
            health -= damage;

            if (alive && !this.alive)
            {
                // die
                string dropID = !string.IsNullOrEmpty(drop) ? drop : hp.drop;

                if (!string.IsNullOrEmpty(dropID))
                {
                    QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() { dropID = dropID, position = me.transform.position });
                }
            }
        }
        void ITarget.OnFreeze(float duration)
        {
        }
    }
}
