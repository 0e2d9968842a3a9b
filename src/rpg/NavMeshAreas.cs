using UnityEngine;
using UnityEngine.AI;

namespace rpg
{
    /// <summary>
    /// NavMesh area indices and masks resolved by name in Init. All are 0 before it runs.
    /// </summary>
    public static class NavMeshAreas
    {
        /// <summary>
        /// These values index m_enum2Area and need not equal the project's area indices.
        /// ToAreaIndex maps them, and value 2 is not named.
        /// </summary>
        public enum Area { Walkable = 0, NotWalkable = 1, LightArea = 3, LightAreaExtension = 4 };

        public static int walkable { get { return m_walkable; } }
        public static int notWalkable { get { return m_notWalkable; } }
        public static int lightArea { get { return m_lightArea; } }
        public static int lightAreaExtension { get { return m_lightAreaExtension; } }
        public static int heroWalkableMask { get { return m_heroWalkableMask; } }
        public static int enemyWalkableMask { get { return m_enemyWalkableMask; } }
        public static int enemyFleeMask { get { return m_enemyFleeMask; } }
        public static int enemyWalkableMaskNoLight { get { return m_enemyWalkableNoLightMask; } }
        public static int petWalkableMask { get { return m_petWalkableMask; } }
        public static int lightAreasMask { get { return m_lightAreasMask; } }
        public static int allLightAreasMask { get { return m_allLightAreasMask; } }

        internal static void Init()
        {
            // GetAreaFromName returns -1 for a name the project does not define.
            m_walkable = NavMesh.GetAreaFromName("Walkable");
            m_notWalkable = NavMesh.GetAreaFromName("Not Walkable");
            m_lightArea = NavMesh.GetAreaFromName("LightArea");
            m_lightAreaExtension = NavMesh.GetAreaFromName("LightAreaExtension");

            // Every one of the 32 slots first maps to Not Walkable, so any other Area value in
            // 0..31 resolves to it. Values outside 0..31 throw IndexOutOfRangeException.
            pellavel.utils.Array.Fill(m_enum2Area, m_notWalkable);

            m_enum2Area[(int)Area.Walkable] = m_walkable;
            m_enum2Area[(int)Area.NotWalkable] = m_notWalkable;
            m_enum2Area[(int)Area.LightArea] = m_lightArea;
            m_enum2Area[(int)Area.LightAreaExtension] = m_lightAreaExtension;

            // If walkable, lightArea and lightAreaExtension were 0, 3 and 4, the mask would be 1 +
            // 8 + 16 = 25.
            m_heroWalkableMask = ToMask(walkable, lightArea, lightAreaExtension);
            m_enemyWalkableMask = ToMask(walkable);
            m_enemyFleeMask = ToMask(walkable, lightArea, lightAreaExtension);
            m_petWalkableMask = ToMask(walkable, lightArea, lightAreaExtension);
            m_lightAreasMask = ToMask(lightArea);
            m_allLightAreasMask = ToMask(lightArea, lightAreaExtension);
            // The no-light enemy mask is the hero mask: walkable plus both light areas.
            m_enemyWalkableNoLightMask = m_heroWalkableMask;
        }

        public static int ToMask(int area)
        {
            return 1 << area;
        }

        public static int ToMask(params int[] areas)
        {
            int mask = 0;
            foreach(var area in areas)
            {
                mask |= (1 << area);
            }
            return mask;
        }

        public static int ToAreaIndex(Area area)
        {
            return m_enum2Area[(int)area];
        }

        /// <summary>
        /// Goes through the enum table, so it uses the project's area index rather than the enum
        /// value.
        /// </summary>
        public static int ToMask(Area area)
        {
            return 1 << ToAreaIndex(area);
        }

        public static int ToMask(params Area[] areas)
        {
            int mask = 0;
            foreach (var area in areas)
            {
                mask |= (1 << ToAreaIndex(area));
            }
            return mask;
        }

        static int m_walkable = 0;
        static int m_notWalkable = 0;
        static int m_lightArea = 0;
        static int m_lightAreaExtension = 0;

        static int[] m_enum2Area = new int[32];

        static int m_heroWalkableMask = 0;
        static int m_enemyWalkableMask = 0;
        static int m_enemyFleeMask = 0;
        static int m_enemyWalkableNoLightMask = 0;
        static int m_petWalkableMask = 0;
        static int m_lightAreasMask = 0;
        static int m_allLightAreasMask = 0;
    }
}
