/*
 * Null-tolerant wrappers around Unity instantiation, destruction and hierarchy search. When given
 * a missing object, the entry points return null, return an empty array or do nothing. Unity's
 * overloaded null checks make destroyed objects count as missing. Single-component searches go
 * depth-first and stop at the first hit. The array versions gather matches from an object and all
 * its descendants into one list.
 */
using System.Collections.Generic;
using _Object = UnityEngine.Object;
using UnityEngine;

namespace pellavel.unity
{
  public static class ObjectHelper
  {
    public static T Instantiate<T>( T prefab, Transform place ) where T : _Object
    {
      if( prefab == null || place == null )
      {
        return null;
      }
      
      // The clone takes place's world position and rotation but is not parented to it.
      return _Object.Instantiate( prefab, place.position, place.rotation );
    }
    
    /// <summary>
    /// Destroys the whole GameObject the component is on, not just the component.
    /// </summary>
    public static void Destroy<T>( this T obj, float delay = 0.0f ) where T : Component
    {
      if( obj )
      {
        Destroy( obj.gameObject, delay );
      }
    }

    public static void Destroy( this GameObject obj, float delay = 0.0f )
    {
      if( !obj )
      {
        return;
      }

      // A zero or negative delay uses the undelayed Destroy, which still takes effect at the end
      // of the current frame.
      if( delay > 0.0f )
      {
        _Object.Destroy( obj, delay );
      }
      else
      {
        _Object.Destroy( obj );
      }
    }

    /// <summary>
    /// Destroys the component's whole GameObject at once instead of at frame end.
    /// </summary>
    public static void DestroyImmediate<T>( this T obj ) where T : Component
    {
      if( !obj )
      {
        return;
      }

      _Object.DestroyImmediate( obj.gameObject );
    }
    
    public static void DestroyImmediate( GameObject obj )
    {
      if( !obj )
      {
        return;
      }
      
      _Object.DestroyImmediate( obj );
    }

    public static T GetComponentInChildren<T>( GameObject go ) where T : Component
    {
      if( !go )
      {
        return null;
      }

      // The object itself is checked before its children. The walk goes over transforms directly,
      // so inactive children are searched, and the first child's whole subtree is searched before
      // the next sibling.
      T comp = go.GetComponent<T>();
      if( comp != null )
      {
        return comp;
      }

      foreach( Transform t in go.transform )
      {
        comp = GetComponentInChildren<T>( t.gameObject );
        if( comp != null )
        {
          return comp;
        }
      }

      return null;
    }

    public static T[] GetComponentsInChildren<T>( GameObject go ) where T : Component
    {
      if( !go )
      {
        return new T[0];
      }
      return GetComponentsInChildren<T>( go.transform );
    }

    public static T[] GetComponentsInChildren<T>( Transform t ) where T : Component
    {
      if( !t )
      {
        return new T[0];
      }
      var comps = new List<T>();
      GetComponentsInChildren<T>( t, comps );
      return comps.ToArray();
    }

    /// <summary>
    /// Gathers T from under every non-missing element of ta into one array; overlapping
    /// hierarchies, such as a parent and its child both in ta, give duplicates.
    /// </summary>
    public static T[] GetComponentsInChildren<T, U>( U[] ta ) where T : Component where U : Component
    {
      if( ta == null )
      {
        return new T[0];
      }

      var comps = new List<T>();
      foreach( var t in ta )
      {
        if( t )
        {
          GetComponentsInChildren<T>( t.transform, comps );
        }
      }
      return comps.ToArray();
    }

    /// <summary>
    /// Appends into one shared list so the recursion builds a single result. The order is the
    /// node's own components, then each child subtree in sibling order.
    /// </summary>
    static void GetComponentsInChildren<T>( Transform transform, List<T> components ) where T : Component
    {
      if( !transform )
      {
        return;
      }
      //add this
      components.AddRange( transform.GetComponents<T>() );
      //add children
      foreach( Transform child in transform )
      {
        GetComponentsInChildren<T>( child, components );
      }
    }

    public static GameObject GetChildByName( string name, GameObject go )
    {
      if( !go )
      {
        return null;
      }
      // This Unity call includes go itself and leaves out inactive descendants by default, so a
      // match can be the root and hidden children are never found.
      Transform[] transforms = go.transform.GetComponentsInChildren<Transform>();
      foreach( var t in transforms )
      {
        if( t.name == name )
        {
          return t.gameObject;
        }
      }

      return null;
    }

    /// <summary>
    /// Unlike the GameObject overload, this never matches the starting transform and does visit
    /// inactive children; each child is tested before its own subtree is searched.
    /// </summary>
    public static Transform GetChildByName( string name, Transform transform )
    {
      if( !transform )
      {
        return null;
      }
      foreach( Transform child in transform )
      {
        if( child.name == name )
        {
          return child;
        }

        var c = GetChildByName( name, child );
        if( c )
        {
          return c;
        }

      }
      return null;
    }

    /// <summary>
    /// The starting transform is checked first, then each parent upward; recursion ends when a T is
    /// found or the root's null parent is reached.
    /// </summary>
    public static T GetComponentInParent<T>( Transform transform ) where T : MonoBehaviour
    {
      if( transform == null )
      {
        return null;
      }

      var comp = transform.GetComponent<T>();
      if( comp )
      {
        return comp;
      }

      return GetComponentInParent<T>( transform.parent );
    }
  }
}
