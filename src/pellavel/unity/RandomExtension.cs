/*
 * Extension methods that build random 2D and 3D unit vectors by normalizing components drawn from
 * nextFloatSym. An all-zero draw normalizes to the zero vector.
 */
using UnityEngine;
using pellavel.math;

namespace pellavel.unity
{
  public static class RandomExtension
  {
    public static Vector2 NextDir2( this pellavel.math.Random random )
    {
      return new Vector2( random.nextFloatSym, random.nextFloatSym ).normalized;
    }

    public static Vector3 NextDir3( this pellavel.math.Random random )
    {
      return new Vector3( random.nextFloatSym, random.nextFloatSym, random.nextFloatSym ).normalized;
    }
  }
}
