/*
 * Relays Unity's trigger callbacks on this GameObject to C# event subscribers, passing the other
 * collider; entry also fires an inspector-configured UnityEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace pellavel
{
    public class TriggerActions : MonoBehaviour
    {
        public event Action<Collider> onEnterActions, onStayActions, onExitActions;

        [SerializeField]
        private UnityEvent _OnTriggerActions;

        protected virtual void OnTriggerEnter(Collider c)
        {
            if (onEnterActions != null) onEnterActions(c);
            // The inspector UnityEvent receives no collider and fires only on entry, not on stay
            // or exit.
            _OnTriggerActions.Invoke();
        }

        protected virtual void OnTriggerStay(Collider c)
        {
            if (onStayActions != null) onStayActions(c);
        }

        protected virtual void OnTriggerExit(Collider c)
        {
            if (onExitActions != null) onExitActions(c);
        }
    }
}
