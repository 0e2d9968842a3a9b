/*
 * Clones the prefab at the operated object's position and rotation, stores the clone in a shared
 * variable, and always succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
    [TaskCategory ("Nightowl/Unity/Helpers")]
    public class Instantiate : Action_OperatedObject
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject _Prefab;

        [SharedRequired]
        [Tooltip("The instantiated GameObject")]
        public SharedGameObject _StoreResult;

        public override TaskStatus OnUpdate ()
        {
            var transform = operatedObject.transform;
            // The clone is placed in world space with no parent.
            _StoreResult.Value = Object.Instantiate (
                _Prefab.Value, transform.position, transform.rotation);
            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            _Prefab = null;
        }
    }
}
