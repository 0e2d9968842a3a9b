/*
 * Writes the unit direction from one GameObject to another into a shared vector, in full 3D or
 * flattened onto the horizontal plane. Both transforms are resolved at start, each falling back to
 * the task's own GameObject when unset.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
    [TaskCategory ("Nightowl/Unity/Helpers")]
    [TaskDescription ("Returns the direction vector from to object.")]
    public class GetDirection : Action
    {
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _FromObject;
        [Tooltip ("The GameObject that the task operates on. If null the task GameObject is used.")]
        [SerializeField]
        private SharedGameObject _ToObject;
        [SerializeField]
        private SharedBool _Horizontal;

        [SharedRequired]
        [SerializeField]
        private SharedVector3 _Result;

        private Transform m_from;
        private Transform m_to;

        public override void OnStart ()
        {
            m_from = GetDefaultGameObject (_FromObject.Value).transform;
            m_to = GetDefaultGameObject (_ToObject.Value).transform;
        }

        public override TaskStatus OnUpdate ()
        {
            // The same transform at both ends would give a zero vector, so that case fails.
            if (_Result.IsNone || m_to == m_from)
                return TaskStatus.Failure;

            var v = m_to.position - m_from.position;
            // Flattening before normalizing keeps the result a unit vector in the XZ plane: from
            // (0,0,0) to (3,4,0) gives (3,0,0), then (1,0,0). A target straight above yields a
            // zero vector, which Normalize leaves at zero.
            if (_Horizontal.Value) v.y = 0f;
            v.Normalize ();
            _Result.Value = v;
            return TaskStatus.Success;
        }

        public override void OnReset ()
        {
            _FromObject = null;
            _ToObject = null;
            _Horizontal = null;
            _Result = null;

            m_from = null;
            m_to = null;
        }
    }
}
