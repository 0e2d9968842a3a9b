/*
 * Static queries over Unity scenes: components on the active scene's root objects, the names of
 * all scenes in the build settings, and the root objects of every loaded scene. Scene names come
 * from asset paths with the folder and the .unity extension removed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace pellavel.unity
{
  public static class SceneHelper
  {
    public static T[] GetActiveSceneRootObjects<T>() where T : Behaviour
    {
      var res     = new List<T>();
      var roots   = SceneManager.GetActiveScene().GetRootGameObjects();
      foreach( GameObject go in roots )
      {
        // Only the root itself is checked, and GetComponent gives just the first T; children are
        // not searched.
        var comp = go.GetComponent<T>();
        if( comp )
        {
          res.Add( comp );
        }
      }
      return res.ToArray();
    }

    public static List<string> GetAllScenes()
    {
      var res = new List<string>( SceneManager.sceneCountInBuildSettings );

      for( int i = 0; i < SceneManager.sceneCountInBuildSettings; i++ )
      {
        var scenePath  = SceneUtility.GetScenePathByBuildIndex( i );
        var sceneName = GetSceneNameFromPath( scenePath );
        // Entries whose name comes out null or empty are left out.
        if( !string.IsNullOrEmpty( sceneName ) )
        {
          res.Add( sceneName );
        }
      }
      return res;
    }

    /// <summary>
    /// Example: "Assets/Scenes/Main.unity" loses its extension to give "Assets/Scenes/Main", then
    /// everything up to the last slash, giving "Main". A path with no slash is returned as is, and
    /// null or empty input is returned unchanged.
    /// </summary>
    public static string GetSceneNameFromPath( string scenePath )
    {
      if( string.IsNullOrEmpty( scenePath )  )
      {
        return scenePath;
      }
      // The check is case-sensitive, so an upper-case ".UNITY" extension is kept.
      if( scenePath.EndsWith( ".unity" ) )
      {
        scenePath = scenePath.Remove( scenePath.Length - 6 /*".unity".Length*/ );
      }
      int ind = scenePath.LastIndexOf('/');
      if( ind == -1 )
      {
        return scenePath;
      }
      return scenePath.Substring( ind + 1 );
    }

    /// <summary>
    /// Covers every loaded scene. The list overload of GetRootGameObjects clears the list it is given
    /// before filling it, so each scene's roots are appended from the array overload instead.
    /// </summary>
    public static List<GameObject> GetAllRootOjects()
    {
      var res = new List<GameObject>( 64 );
      for( int i = 0; i < SceneManager.sceneCount; i++ )
      {
        res.AddRange( SceneManager.GetSceneAt( i ).GetRootGameObjects() );
      }
      return res;
    }
  }
}
