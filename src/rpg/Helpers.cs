using System;
using UnityEngine;
using rpg.game;

namespace rpg
{
    public static class Helpers
    {
        /// <summary>
        /// Distance on the XZ plane only, with y ignored. For example, (0,5,0) to (3,0,4) gives 5.
        /// </summary>
        public static float GetDist2(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            d.y = 0.0f;
            return d.magnitude;
        }

        public static float GetDist2(ITransformation from, ITransformation to)
        {
            float dx = from.position.x - to.position.x;
            float dz = from.position.z - to.position.z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        public static float GetDist3(ITransformation from, ITransformation to)
        {
            float dx = from.position.x - to.position.x;
            float dy = from.position.y - to.position.y;
            float dz = from.position.z - to.position.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Squared XZ distance for comparisons without a square root. (0,0,0) to (3,9,4) gives 25.
        /// </summary>
        public static float GetSqDist2(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            d.y = 0.0f;
            return d.sqrMagnitude;
        }

        /// <summary>
        /// Direction from "from" to "to"
        /// </summary>
        public static Vector3 GetDir3(this Vector3 from, Vector3 to)
        {
            // Flattened to XZ before normalizing. Points with equal x and z give a zero vector.
            Vector3 v = to - from;
            v.y = 0.0f;
            v.Normalize();
            return v;
        }

        public static Vector3 GetDir3(Vector3 from, Vector3 to, out float distance)
        {
            // Unlike the overload without distance, this one keeps y. Equal points give distance
            // 0, and the division then produces NaN components.
            Vector3 v = to - from;
            distance = v.magnitude;
            v /= distance;
            return v;
        }

        public static Vector2 GetDir2(Vector3 from, Vector3 to)
        {
            Vector2 v = To2D(to - from);
            v.Normalize();
            return v;
        }

        public static Vector2 GetDir2(Vector3 from, Vector3 to, out float distance)
        {
            Vector2 v = To2D(to - from);
            distance = v.magnitude;
            v /= distance;
            return v;
        }

        public static Vector2 GetDir2(Vector2 from, Vector2 to)
        {
            Vector2 v = to - from;
            v.Normalize();
            return v;
        }

        public static Vector2 GetDir2(Vector2 from, Vector2 to, out float distance)
        {
            Vector2 v = to - from;
            distance = v.magnitude;
            v /= distance;
            return v;
        }

        public static float GetAngle(Vector3 dir)
        {
            // Angle of a unit XZ direction from +x, in (0, 2π]. dir must be normalized for Acos.
            // (0,0,-1) gives 3π/2, and (1,0,0) gives 2π rather than 0.
            float result = Mathf.Acos(dir.x);
            return dir.z > 0 ? result : 2f * Mathf.PI - result;
        }

        public static Vector2 To2D(this Vector3 v3)
        {
            // World x and z become 2D x and y, and height is dropped. To3D reverses this with y
            // set to 0.
            return new Vector2(v3.x, v3.z);
        }

        public static Vector3 To3D(this Vector2 v2)
        {
            return new Vector3(v2.x, 0.0f, v2.y);
        }

        public static Color SetAlpha(this Color c, float a)
        {
            c.a = a;
            return c;
        }

        public static string GenerateTimeID()
        {
            // Whole seconds since a fixed UTC epoch, written in hex. Two calls within the same
            // second return the same ID.
            var time = System.DateTime.UtcNow - new System.DateTime(2017, 1, 1);
            return ((int)time.TotalSeconds).ToString("x");
        }
    }
}
