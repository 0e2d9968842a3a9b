/*
 * On Awake, including in edit mode, this component replaces a serialized prefab reference with an
 * instance of it. The instance is parented at the component's local origin with unit scale and no
 * rotation. Nested instances inside the clone are then baked recursively. Each new object is
 * reported through the static callback, nested ones before the outer one.
 */
using UnityEngine;

namespace pellavel
{
  [ExecuteInEditMode]
  public class RuntimePrefabInstance : MonoBehaviour
  {
    public static System.Action<GameObject> onInstantiate;

    void Awake()
    {
      BakeInstance( this );
    }

    static void BakeInstance( RuntimePrefabInstance pi )
    {
      if( !pi._Prefab || !pi.enabled )
      {
        return;
      }

      pi.enabled = false;
      var go = GameObject.Instantiate( pi._Prefab );
      go.transform.parent = pi.transform;
      go.transform.localPosition = Vector3.zero;
      go.transform.localScale = Vector3.one;
      go.transform.localRotation = Quaternion.identity;

      pi._Prefab = null;
      // Inactive children are included, so nested instances under disabled objects are baked too;
      // ones already baked fail the check above and are skipped.
      foreach( var rpi in go.GetComponentsInChildren<RuntimePrefabInstance>( true ) )
      {
        BakeInstance( rpi );
      }

      if( onInstantiate != null )
      {
        onInstantiate( go );
      }
    }

    [SerializeField]
    GameObject _Prefab;
  }
}
