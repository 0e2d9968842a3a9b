/*
 * Sends custom events to Unity Analytics. A nested property collection is flattened into one
 * dictionary keyed by dotted paths. Top-level values keep their type, but values from
 * subcollections are converted to strings. Pause and quit notifications are accepted and do
 * nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Analytics;

namespace pellavel.stat
{
  public class UnityStat : IStatisticsSystem
  {
    #region OMPL
    
    public void OnPause( bool pause )
    {
    }

    public void OnQuit()
    {
    }

    #endregion

    #region Send events

    public void FlushEvents()
    {
      Analytics.FlushEvents();
    }

    public virtual void SendEvent( string eventName, EventPropertyCollection properties )
    {
      // Null properties send a bare event, and its result is not checked, so no warning is logged
      // on this path.
      if( properties == null )
      {
        Analytics.CustomEvent( eventName );
        return;
      }

      // An empty collection gives a null dictionary, so the event is sent with null parameters.
      var props = ToDictionary( properties );
      var result = Analytics.CustomEvent( eventName, props );
      if( result != AnalyticsResult.Ok )
      {
        LOG.Warning( "UnityAnalytics result=" + result );
      }
    }

    /// <summary>
    /// Returns the named property's string value, or "unknown" when the name is absent.
    /// </summary>
    string GetParam( string name, EventPropertyCollection properties )
    {
      string value = "unknown";
      EventProperty prop;
      if( properties.properties.TryGetValue( name, out prop ) )
      {
        value = prop.stringValue;
      }
      return value;
    }

    Dictionary<string, object> ToDictionary( EventPropertyCollection properties )
    {
      return ToDictionary( string.Empty, properties );
    }

    Dictionary<string, object> ToDictionary( string prefix, EventPropertyCollection properties )
    {
      if( properties == null )
      {
        return null;
      }

      // This count sizes the dictionary and makes a collection with no properties and no
      // subcollections return null.
      var count = properties.properties.Count + properties.subproperties.Count;
      if( count == 0 )
      {
        return null;
      }
      var dict = new Dictionary<string, object>( count );
      //props
      foreach( var kv in properties.properties )
      {
        switch( kv.Value.valueType )
        {
          case EventProperty.ValueType.String:
            dict.Add( prefix + kv.Key, kv.Value.stringValue );
            break;
          case EventProperty.ValueType.Float:
            dict.Add( prefix + kv.Key, kv.Value.floatValue );
            break;
          case EventProperty.ValueType.Int:
            dict.Add( prefix + kv.Key, kv.Value.intValue );
            break;
          case EventProperty.ValueType.Bool:
            dict.Add( prefix + kv.Key, kv.Value.boolValue );
            break;
          default:
            // Any other value type is stored in its string form.
            dict.Add( prefix + kv.Key, kv.Value.GetValueAsString() );
            break;
        }
      }
      //subprops
      foreach( var p in properties.subproperties )
      {
        // Example: prefix "" with key "player" gives "player."; one level down, "player." already
        // ends in a dot, so key "stats" gives "player.stats.", and property "hp" becomes
        // "player.stats.hp".
        var prefix2 = prefix;
        if( prefix2.Length > 0 && !prefix2.EndsWith( "." ) )
        {
          prefix2 += ".";
        }
        prefix2 += p.Key + ".";
        // An empty subcollection returns null and adds nothing. Flattened keys must be unique,
        // because Dictionary.Add throws ArgumentException on a repeated key.
        var dict2 = ToDictionary( prefix2, p.Value );
        if( dict2 != null )
        {
          foreach( var kv in dict2 )
          {
            // Nested values are turned into strings. Returned keys already carry the full prefix.
            dict.Add( kv.Key, kv.Value.ToString() );
          }
        }
      }

      return dict;
    }

    #endregion
  }
}
