/*
 * On Awake, applies a serialized list of bool, int and float values to an Animator's parameters.
 * It uses the assigned Animator, or else the first one found on this object or its children.
 * Entries with an empty name are skipped.
 */
using UnityEngine;

namespace pellavel.unity
{
  public class AnimatorParameterOverride : MonoBehaviour
  {
    [SerializeField] Animator        _Animator;
    [SerializeField] UnityParameter[] _Parameters;

    void Awake()
    {
      if( _Parameters == null )
      {
        return;
      }

      Animator animator = (_Animator) ? _Animator : GetComponentInChildren<Animator>();
      foreach( var param in _Parameters )
      {
        if( !string.IsNullOrEmpty(param.name) )
        {
          // Any other parameter type matches no case and is ignored.
          switch( param.paramType )
          {
            case UnityParameter.Type.Bool:
              animator.SetBool( param.name, param.boolValue );
              break;
            case UnityParameter.Type.Int:
              animator.SetInteger( param.name, param.intValue );
              break;
            case UnityParameter.Type.Float:
              animator.SetFloat( param.name, param.floatValue );
              break;
          }
        }
      }
    }
  }
}
