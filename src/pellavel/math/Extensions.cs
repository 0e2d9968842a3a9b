/*
 * Extension methods that clamp a value into a range. The generic Clamp compares through
 * IComparable<T> and tests the lower bound first, so when min exceeds max, values below min return
 * min.
 */
using System;

namespace pellavel.math
{
    public static class Extensions
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
                return min;
            if (val.CompareTo(max) > 0)
                return max;
            return val;
        }

        public static float Clamp01(this float val)
        {
            // NaN fails both comparisons and is returned unchanged.
            if (val < 0f)
                return 0f;
            if (val > 1f)
                return 1f;
            return val;
        }
    }
}
