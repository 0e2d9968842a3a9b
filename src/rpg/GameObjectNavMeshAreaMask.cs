using UnityEngine;
using rpg.location;
using System.Collections.Generic;

namespace rpg
{
    /// <summary>
    /// Caches the NavMesh area mask under each location object's position and recomputes it at most
    /// once per frame.
    /// </summary>
    public static class GameObjectNavMeshAreaMask
    {
        public static int GetMask(string loid)
        {
            // Returns 0 for an empty loid or an unknown object. Unknown objects are not cached, so
            // they are looked up again on every call.
            if (string.IsNullOrEmpty(loid)) return 0;

            Data d;
            if (!m_objects.TryGetValue(loid, out d))
            {
                var lo = App.game.location.GetObject(loid);
                if (lo == null) return 0;

                d = new Data();
                d.lo = lo;
                // -1 never equals Time.frameCount, so the first call always computes the mask.
                d.frame = -1;
                m_objects[loid] = d;
            }

            if (d.frame != Time.frameCount)
            {
                NavMeshHelpers.GetMaskAtPoint(d.lo.transform.position.asVector, out d.mask);
                d.frame = Time.frameCount;
            }

            return d.mask;
        }

        public static bool CheckMask(string loid, int mask)
        {
            // True when the object stands on any area in mask. Always false for unknown objects,
            // whose mask is 0.
            return (GetMask(loid) & mask) != 0;
        }

        public static void Remove(string loid)
        {
            if (string.IsNullOrEmpty(loid)) return;

            if (m_objects.ContainsKey(loid))
                m_objects.Remove(loid);
        }

        public static void Clear()
        {
            m_objects.Clear();
        }

        static void UpdateMask(Data d)
        {
            NavMeshHelpers.GetMaskAtPoint(d.lo.transform.position.asVector, out d.mask);
        }

        ///////////////////////////////////////////////////////////////////////

        class Data
        {
            public int mask;
            public int frame;
            public ILocationObject lo;
        }

        static Dictionary<string, Data> m_objects = new Dictionary<string, Data>();
    }
}
