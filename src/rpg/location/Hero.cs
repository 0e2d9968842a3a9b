/*
 * A hero behavior that forwards health, radius and damage to the hero game item. Incoming damage
 * is reduced by the hero's full armor, plus the aura skill value while that skill is on. The
 * freeze skill's value serves as the freeze duration this hero applies. The behavior never reports
 * itself as changed or needing a save.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using rpg.gameitem;
using rpg.game;
using pellavel;

namespace rpg.location
{
    [DataContract]
    public class Hero : Behavior, ITarget, IFreezer, IActor
    {

        public Hero()
        {
        }

        public override BehaviorType type { get { return BehaviorType.Hero; } }
        public override bool needSave { get { return false; } }
        public override bool changed { get { return false; } }

        public rpg.gameitem.Hero hero { get; private set; }

        public float health { get { return hero.health; } }
        public bool alive { get { return health > 0f; } }
        public float radius { get { return hero.radius; } }

        protected override void OnInit(LocationObjectParams param)
        {
            hero = me.gameItem.asHero;
        }

        /// <summary>
        /// Converts a boxed attack parameter given as the enum itself, an Int32 or an Int64
        /// narrowed to Int32. Any other value maps to SkillType.None.
        /// </summary>
        private rpg.gameitem.Hero.SkillType GetSkillFromAttackParams(object attackParam)
        {
            if (attackParam is rpg.gameitem.Hero.SkillType)
                return (rpg.gameitem.Hero.SkillType)attackParam;
            if (attackParam is Int32)
                return (rpg.gameitem.Hero.SkillType)(Int32)attackParam;
            if (attackParam is Int64)
                return (rpg.gameitem.Hero.SkillType)(Int32)(Int64)attackParam;
            return rpg.gameitem.Hero.SkillType.None;
        }

        float IFreezer.GetFreezeDuration()
        {
            rpg.gameitem.Hero.ISkill freeze_skill = hero.GetSkill(rpg.gameitem.Hero.SkillType.Freeze);
            // A hero without the freeze skill gives a duration of 0.
            return freeze_skill != null ? freeze_skill.value : 0f;
        }
        float ITarget.CalculateReceivedDamage(float damage, DamageType type)
        {
            // With fullArmor 10 and an active aura of 5, armor becomes 15, so 40 damage becomes 40
            // / 1.9, about 21.05.
            float armor = hero.fullArmor;
            rpg.gameitem.Hero.ISkill aura = hero.GetSkill(rpg.gameitem.Hero.SkillType.Aura);
            if (aura != null && aura.onSkill)
                armor += aura.value;

            return GameUtils.CalculateDamage(damage, armor);
        }
        void ITarget.OnDamage(float damage, DamageType damageType)
        {
            // Damage is applied as a negative health change on the hero item, which keeps the
            // authoritative health.
            hero.ChangeHealth(-damage, damageType);
        }
        void ITarget.OnFreeze(float duration)
        {
        }
    }
}
