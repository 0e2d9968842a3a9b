/*
 * Looks up a component of the selected kind on a GameObject, the task's own when none is set, and
 * stores it in a shared variable. Only the NavMeshAgent kind is handled; any other kind fails the
 * task.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel.behaviordesigner.unity;

namespace pellavel.behaviordesigner.tasks.unity.behaviour
{
    [TaskCategory ("Nightowl/Unity/Behaviour")]
    public class GetBehaviour : Action
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _GameObject;
        [SerializeField]
        private SharedBehaviourType _BehaviourType;
        [SharedRequired]
        [SerializeField]
        private SharedObject _StoreResult;

        public override TaskStatus OnUpdate ()
        {
            // Without a bound variable there is nowhere to put the component, so the task fails
            // before touching the GameObject.
            if (_StoreResult.IsNone)
                return TaskStatus.Failure;

            var go = GetDefaultGameObject (_GameObject.Value);
            switch (_BehaviourType.Value)
            {
            case BehaviourType.NavMeshAgent:
                _StoreResult.Value = go.GetComponent<NavMeshAgent> ();
                break;
            default:
                return TaskStatus.Failure;
            }

            // Unity's object truth test turns a missing component into Failure.
            return _StoreResult.Value ? TaskStatus.Success : TaskStatus.Failure;
        }

        public override void OnReset ()
        {
            _GameObject = null;
            _BehaviourType = BehaviourType.None;
            _StoreResult = null;
        }
    }
}
