/*
 * Thin wrappers over Resources. Load logs an error for a missing asset unless silent is set,
 * Create loads an asset and returns a new instance of it, and Unload releases an asset.
 */
using _Object = UnityEngine.Object;
using UnityEngine;

namespace pellavel.unity
{
  public static class ResourceHelper
  {
    public static T Create<T>( string path ) where T : _Object
    {
      // The load is never silent, so a missing path is logged before null is returned.
      T src = Load<T>( path, false );
      if( !src )
      {
        return null;
      }
      return _Object.Instantiate( src );
    }

    public static T Load<T>( string path, bool silent = false ) where T : _Object
    {
      T obj = Resources.Load<T>( path );
      if( !obj && !silent )
      {
        LOG.Error( "unable to load resource " + path );
      }
      return obj;
    }

    public static void Unload( _Object o )
    {
      Resources.UnloadAsset( o );
    }
  }
}
