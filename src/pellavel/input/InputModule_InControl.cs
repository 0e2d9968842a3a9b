/*
 * Adds InControl's input module to this GameObject and hands it the submit, cancel and move
 * actions, with a repeat delay of 0.2. Input_InControlProvider creates this component and calls
 * Init straight away.
 */
using UnityEngine;
using InControl;

namespace pellavel.input
{
    /// <summary>
    /// align InControlInputModule to the input layer, for creation by InControlProvider
    /// </summary>
    public class InputModule_InControl : MonoBehaviour
    {
        #region methods
        public void Init(PlayerAction submit, PlayerAction cancel, PlayerTwoAxisAction move)
        {
            InControlInputModule module = gameObject.AddComponent<InControlInputModule>();
            module.SubmitAction = submit;
            module.CancelAction = cancel;
            module.MoveAction = move;
            module.repeatDelay = 0.2f;
        }
        #endregion methods
    }
}
