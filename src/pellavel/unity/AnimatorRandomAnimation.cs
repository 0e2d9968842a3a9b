/*
 * Each time its animator state is entered, writes Random.Default.Next(0, _AnimationCount) into the
 * named integer parameter, so transitions can branch on a random index.
 */
using UnityEngine;

namespace pellavel.unity
{
  public class AnimatorRandomAnimation : StateMachineBehaviour
  {

    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
      animator.SetInteger( _AnimationIndexParamName, pellavel.math.Random.Default.Next( 0, _AnimationCount ) );
    }

    [SerializeField] int    _AnimationCount = 1;
    [SerializeField] string _AnimationIndexParamName = string.Empty;
  }
}
