/*
 * Gathers an event's values by name, each stored as a typed EventProperty, with named nested
 * collections kept in subproperties.
 */
using System.Collections.Generic;

namespace pellavel.stat
{
  /// <summary>
  /// An event's named values, with named groups of further values.
  /// </summary>
  public class EventPropertyCollection
  {
    public Dictionary<string, EventProperty> properties = new Dictionary<string, EventProperty>();
    public Dictionary<string, EventPropertyCollection> subproperties = new Dictionary<string, EventPropertyCollection>();

    /// <summary>
    /// Each overload assigns by key, so adding a name again replaces its earlier value, even one of
    /// another type. For example, AddProperty("n", 1) and then AddProperty("n", "a") leaves a
    /// single String property. No overload fills subproperties.
    /// </summary>
    public void AddProperty( string name, string value )
    {
      properties[name] = new EventProperty { valueType = EventProperty.ValueType.String, stringValue = value };
    }

    public void AddProperty( string name, int value )
    {
      properties[name] = new EventProperty { valueType = EventProperty.ValueType.Int, intValue = value };
    }

    public void AddProperty( string name, float value )
    {
      properties[name] = new EventProperty { valueType = EventProperty.ValueType.Float, floatValue = value };
    }

    public void AddProperty( string name, bool value )
    {
      properties[name] = new EventProperty { valueType = EventProperty.ValueType.Bool, boolValue = value };
    }
  }
}
