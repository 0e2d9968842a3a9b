/*
 * Holds one event value tagged with its type and turns it into text.
 */
using System.Globalization;

namespace pellavel.stat
{
  /// <summary>
  /// One typed event value; only the field of its valueType is set.
  /// </summary>
  public class EventProperty
  {
    public enum ValueType
    {
      String,
      Float,
      Int,
      Bool,
    }

    public ValueType valueType;
    public string stringValue;
    public float floatValue;
    public int intValue;
    public bool boolValue;

    public string GetValueAsString()
    {
      // Float and int use the invariant culture, so a decimal point never becomes a comma. Bool
      // gives lowercase true or false. String falls to default and returns stringValue, which may
      // be null.
      switch( valueType )
      {
        case ValueType.Float: return floatValue.ToString( CultureInfo.InvariantCulture );
        case ValueType.Int: return intValue.ToString( CultureInfo.InvariantCulture );
        case ValueType.Bool: return boolValue ? "true" : "false";
        default: return stringValue;
      }
    }
  }
}
