/*
 * Empty PropertyAttribute subclass that holds no data and marks serialized fields.
 */
using UnityEngine;

namespace pellavel
{
  public class EnumFlagsAttribute : PropertyAttribute
  {

  }
}
