/*
 * Holds shared combat and item helpers. They cover armor-reduced damage with a floor of 1, linear
 * explosion damage and pushback falloff, quick-panel eligibility, melee range checks and a Y
 * rotation in radians.
 */
using System;
using UnityEngine;
using rpg.gameitem;
using rpg.gameobject;
using rpg.game;
using pellavel;

namespace rpg.game
{
    public static class GameUtils
    {
        /// <summary>
        /// Pushback per point of explosion damage: 100 damage at the centre gives a pushback of 5.
        /// </summary>
        private const float explosionDamageToPushback = 0.05f;

        public static float CalculateDamage(float damage, float armor, float damageDemultiplier = 1f)
        {
            // The expression equals 1 / (1 + 0.06 * armor). With armor 10, this is 1 / 1.6 =
            // 0.625, so 40 damage becomes 25 before the floor.
            float modifier = 1f - (0.06f * armor / (1f + 0.06f * armor));    // modifier should not be less than zero
            damage *= modifier * damageDemultiplier;
            return damage > 1f ? damage : 1f;                                // damage shoud not be less than 1
        }
        public static float CalculateExplosionDamage(float distance, float explosionDamage, float explosionRadius)
        {
            // Falls off linearly with distance: damage 100, radius 8, distance 2 gives 75. At or
            // beyond the radius the value is clamped to 0.
            float damage = explosionDamage * (1f - distance / explosionRadius);
            return damage > 0f ? damage : 0f;
        }
        public static float CalculateExplosionPushback(float distance, float explosionDamage, float explosionRadius)
        {
            float pushback = explosionDamage * explosionDamageToPushback * (1f - distance / explosionRadius);
            return pushback > 0f ? pushback : 0f;
        }
        /// <summary>
        /// Only Item-type game items qualify: heal items with a positive value and explode items. A
        /// null or falsy item and any other type return false.
        /// </summary>
        public static bool IsQuickPanelItem(GameItem gi)
        {
            if (!gi)
                return false;

            switch (gi.type)
            {
            case GameItem.Type.Item:
                {
                    Item item = gi.asItem;
                    switch (item.itemType)
                    {
                    case "heal":
                        return item.itemValue > 0;
                    case "explode":
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
        public static bool IsAtMeleeDistance(Vector3 pos, float radius, SceneTarget target, float meleeDistance)
        {
            // Subtracts both radii from the Helpers.GetDist2 distance, so bodies whose edges are
            // within meleeDistance count as in range.
            float d = Helpers.GetDist2(pos, target.GetPosition()) - target.target.radius - radius;
            return d <= meleeDistance;
        }
        public static float RotationY(UnityEngine.Transform transform)
        {
            return transform.eulerAngles.y * Mathf.Deg2Rad;
        }
    }
}
