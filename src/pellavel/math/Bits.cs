/*
 * Lists the set bits of an int in ascending order: 10 (binary 1010) gives [1, 3], and any negative
 * value includes index 31.
 */
using System.Collections.Generic;

namespace pellavel.math
{
    public static class Bits
    {
        public static int[] GetBitIndices(int bits)
        {
            List<int> list = new List<int>(32);
            for (int index = 0; index < 32; ++index)
            {
                if ((bits & (1 << index)) != 0)
                    list.Add(index);
            }
            return list.ToArray();
        }
    }
}
