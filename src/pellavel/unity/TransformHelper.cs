/*
 * Helpers that set one axis of a transform's world or local position, copy world position and
 * rotation between objects, and reparent. Only SetY, SetLocalY and Set(Transform, Transform) are
 * extension methods; the others must be called as static methods.
 */
using UnityEngine;

namespace pellavel.unity
{
  public static class TransformHelper
  {
    /// <summary>
    /// The position is read, changed and written back because Vector3 is a struct and the property
    /// returns a copy. There is no null check, so a missing t throws.
    /// </summary>
    public static void SetX( Transform t, float x )
    {
      var pos = t.position;
      pos.x = x;
      t.position = pos;
    }

    public static void SetY( this Transform t, float y )
    {
      var pos = t.position;
      pos.y = y;
      t.position = pos;
    }

    public static void SetZ( Transform t, float z )
    {
      var pos = t.position;
      pos.z = z;
      t.position = pos;
    }

    public static void SetLocalX( Transform t, float x )
    {
      var pos = t.localPosition;
      pos.x = x;
      t.localPosition = pos;
    }

    public static void SetLocalY( this Transform t, float y )
    {
      var pos = t.localPosition;
      pos.y = y;
      t.localPosition = pos;
    }

    public static void SetLocalZ( Transform t, float z )
    {
      var pos = t.localPosition;
      pos.z = z;
      t.localPosition = pos;
    }

    /// <summary>
    /// Scale is not copied, and nothing happens if either transform is missing.
    /// </summary>
    public static void Set( this Transform to, Transform from )
    {
      if( !to || !from )
      {
        return;
      }

      to.position = from.position;
      to.rotation = from.rotation;
    }

    public static void Set( MonoBehaviour to, Transform from )
    {
      if( to )
      {
        Set( to.transform, from );
      }
    }

    public static void Set( GameObject to, Transform from )
    {
      if( to )
      {
        Set( to.transform, from );
      }
    }

    /// <summary>
    /// Unity's single-argument SetParent keeps the world position, so local coordinates change to
    /// match the new parent.
    /// </summary>
    public static void SetParent<T,T2>( T obj, T2 parent ) where T : Component where T2 : Component
    {
      if( obj && parent )
      { 
        obj.transform.SetParent( parent.transform );
      }
    }

    /// <summary>
    /// Same as above for a bare GameObject; nothing happens if either side is missing.
    /// </summary>
    public static void SetParent<T2>( GameObject obj, T2 parent ) where T2 : Component
    {
      if( obj && parent )
      { 
        obj.transform.SetParent( parent.transform );
      }
    }
  }
}
