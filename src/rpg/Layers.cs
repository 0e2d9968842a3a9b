using UnityEngine;

namespace rpg
{
    /// <summary>
    /// Layer indices and masks resolved by name. Init must run first; until then every value is 0.
    /// </summary>
    public static class Layers
    {
        public const string TAG_MAP_TILE = "MapTile";

        /// <summary>
        /// Fixed at 0 and never looked up in Init.
        /// </summary>
        public static int environment { get { return 0; } }
        public static int hero { get { return m_hero; } }
        public static int heroMeleeTrigger { get { return m_heroMeleeTrigger; } }
        public static int gameItem { get { return m_gameItem; } }
        public static int drop { get { return m_drop; } }
        public static int hp { get { return m_hp; } }
        public static int enemy { get { return m_enemy; } }
        public static int enemyAttackTrigger { get { return m_enemyAttackTrigger; } }
        public static int triggerDamageArea { get { return m_triggerDamageArea; } }
        public static int pet { get { return m_pet; } }
        public static int petAttackTrigger { get { return m_petAttackTrigger; } }
        public static int terrain { get { return m_terrain; } }
        public static int mapRender { get { return m_mapRender; } }
        public static int touchRaycast { get { return m_touchRaycast; } }
        public static int _default { get { return m_default; } }
        public static int ui { get { return m_ui; } }
        public static int defaultMask { get { return m_defaultMask; } }
        public static int terrainMask { get { return m_terrainMask; } }
        public static int groundMask { get { return m_groundMask; } }

        /// <summary>
        /// NameToLayer returns -1 for a name missing from the project. In C#, 1 &lt;&lt; -1 shifts
        /// by 31 and sets the sign bit.
        /// </summary>
        internal static void Init()
        {
            m_hero = LayerMask.NameToLayer("Hero");
            m_heroMeleeTrigger = LayerMask.NameToLayer("TriggerHeroMelee");
            m_gameItem = LayerMask.NameToLayer("GameItem");
            m_drop = LayerMask.NameToLayer("Drop");
            m_hp = LayerMask.NameToLayer("HP");
            m_enemy = LayerMask.NameToLayer("Enemy");
            m_enemyAttackTrigger = LayerMask.NameToLayer("TriggerEnemyAttack");
            m_triggerDamageArea = LayerMask.NameToLayer("TriggerDamageArea");
            m_pet = LayerMask.NameToLayer("Pet");
            m_petAttackTrigger = LayerMask.NameToLayer("PetAttackTrigger");
            m_terrain = LayerMask.NameToLayer("Terrain");
            m_mapRender = LayerMask.NameToLayer("MapRender");
            m_touchRaycast = LayerMask.NameToLayer("TouchRaycast");
            m_ui = LayerMask.NameToLayer("UI");
            m_default = LayerMask.NameToLayer("Default");

            // Masks are built after all the indices because they read the fields just set. If
            // Terrain were layer 8 and GameItem layer 9, groundMask would be 1 + 256 + 512 = 769.
            m_defaultMask = ToMask(_default);
            m_terrainMask = ToMask(terrain);
            m_groundMask = ToMask(_default, terrain, gameItem);
        }

        /// <summary>
        /// Turns a layer index into its bit, so layer 5 gives 32.
        /// </summary>
        public static int ToMask(int layer)
        {
            return 1 << layer;
        }

        /// <summary>
        /// ORs the bits together. Duplicate layers change nothing, and an empty list gives 0.
        /// </summary>
        public static int ToMask(params int[] layers)
        {
            int mask = 0;

            foreach (var layer in layers)
            {
                mask |= (1 << layer);
            }

            return mask;
        }

        static int m_hero = 0;
        static int m_heroMeleeTrigger = 0;
        static int m_gameItem = 0;
        static int m_drop = 0;
        static int m_hp = 0;
        static int m_enemy = 0;
        static int m_enemyAttackTrigger = 0;
        static int m_triggerDamageArea = 0;
        static int m_pet = 0;
        static int m_petAttackTrigger = 0;
        static int m_terrain = 0;
        static int m_mapRender = 0;
        static int m_touchRaycast = 0;
        static int m_default = 0;
        static int m_ui = 0;

        static int m_defaultMask = 0;
        static int m_terrainMask = 0;
        static int m_groundMask = 0;
    }
}
